// Stand-in for the maker's native audio engine: the decoded sample stream behind AudioSource (interleaved floats).
using System;

namespace MusicStudio.Interop.Audio
{
    /// <summary>
    /// A stream of interleaved float samples (-1…1) at a fixed rate and channel count.
    /// </summary>
    internal abstract class SampleReader : IDisposable
    {
        public int SampleRate { get; protected set; }
        public int Channels { get; protected set; }
        /// <summary>
        /// Length in frames, -1 when unknown (a device).
        /// </summary>
        public long Length { get; protected set; } = -1;

        /// <summary>
        /// Reads up to count samples (a multiple of Channels); 0 at the end.
        /// </summary>
        public abstract int Read(float[] buffer, int offset, int count);

        /// <summary>
        /// Moves forward by the given number of frames; readers that can seek override it.
        /// </summary>
        public virtual void Skip(long frames)
        {
            float[] buffer = new float[4096 * Channels];
            while (frames > 0)
            {
                int read = Read(buffer, 0, (int)Math.Min(frames, 4096) * Channels);
                if (read == 0)
                    return;
                frames -= read / Channels;
            }
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Reads until the buffer is full or the stream ends.
        /// </summary>
        public int ReadFully(float[] buffer, int offset, int count)
        {
            int total = 0;
            while (total < count)
            {
                int read = Read(buffer, offset + total, count - total);
                if (read == 0)
                    break;
                total += read;
            }
            return total;
        }

        /// <summary>
        /// The reader converted to the given rate and channels (itself when nothing changes). speed &gt; 1 plays faster
        /// (linear-interpolation resampling, so the pitch follows).
        /// </summary>
        public SampleReader ConvertTo(int sampleRate, int channels, double speed = 1.0)
        {
            if (sampleRate == SampleRate && channels == Channels && speed == 1.0)
                return this;
            return new ConvertReader(this, sampleRate, channels, speed);
        }
    }

    /// <summary>
    /// Linear-interpolation resampling and channel duplication/averaging.
    /// </summary>
    internal class ConvertReader : SampleReader
    {
        private readonly SampleReader source;
        private readonly double step;
        private readonly float[] input;
        private int inputFrames;
        private int inputIndex;
        private readonly float[] previous;
        private readonly float[] next;
        private double fraction;
        private bool started;
        private bool exhausted;
        private long produced;
        private bool ended;

        public ConvertReader(SampleReader source, int sampleRate, int channels, double speed)
        {
            this.source = source;
            SampleRate = sampleRate;
            Channels = channels;
            step = (double)source.SampleRate / sampleRate * speed;
            if (source.Length >= 0)
                Length = (long)Math.Ceiling(source.Length / step - 1e-6);
            input = new float[4096 * source.Channels];
            previous = new float[source.Channels];
            next = new float[source.Channels];
        }

        private bool nextFrame(float[] frame)
        {
            if (inputIndex >= inputFrames)
            {
                inputFrames = source.Read(input, 0, input.Length) / source.Channels;
                inputIndex = 0;
                if (inputFrames == 0)
                    return false;
            }
            Array.Copy(input, inputIndex * source.Channels, frame, 0, source.Channels);
            inputIndex++;
            return true;
        }

        public override int Read(float[] buffer, int offset, int count)
        {
            if (!started)
            {
                started = true;
                ended = !nextFrame(previous);
                if (!ended && !nextFrame(next))
                {
                    Array.Copy(previous, next, source.Channels);
                    exhausted = true;
                }
            }
            int frames = count / Channels;
            if (Length >= 0)
                frames = (int)Math.Min(frames, Length - produced);
            int done = 0;
            int sourceChannels = source.Channels;
            while (done < frames && !ended)
            {
                while (fraction >= 1.0)
                {
                    // After the last input frame it is held for the rest of its interval.
                    if (exhausted)
                    {
                        ended = true;
                        break;
                    }
                    Array.Copy(next, previous, sourceChannels);
                    exhausted = !nextFrame(next);
                    fraction -= 1.0;
                }
                if (ended)
                    break;
                int o = offset + done * Channels;
                float f = (float)fraction;
                if (Channels == 1 && sourceChannels > 1)
                {
                    float sum = 0;
                    for (int c = 0; c < sourceChannels; c++)
                        sum += previous[c] + (next[c] - previous[c]) * f;
                    buffer[o] = sum / sourceChannels;
                }
                else
                {
                    for (int c = 0; c < Channels; c++)
                    {
                        int s = c % sourceChannels;
                        buffer[o + c] = previous[s] + (next[s] - previous[s]) * f;
                    }
                }
                fraction += step;
                done++;
            }
            produced += done;
            return done * Channels;
        }

        public override void Skip(long frames)
        {
            if (!started)
            {
                source.Skip((long)(frames * step));
                fraction = frames * step - (long)(frames * step);
                produced = frames;
                return;
            }
            base.Skip(frames);
        }

        public override void Dispose()
        {
            source.Dispose();
        }
    }
}
