// Stand-in for the maker's native audio engine: the encoders behind AudioFormat (RIFF/WAVE PCM, Ogg Vorbis; MP3, AAC,
// WMA and FLAC through the ffmpeg program; APE, which ffmpeg cannot encode, stays RIFF/WAVE PCM under its name).
using System;
using System.IO;
using Encoding = System.Text.Encoding;
using OggVorbisEncoder;

namespace MusicStudio.Interop.Audio
{
    /// <summary>
    /// Takes interleaved float samples in the output's rate and channels; Dispose finishes the file.
    /// </summary>
    internal abstract class SampleWriter : IDisposable
    {
        private bool finished;

        public abstract void Write(float[] buffer, int count);

        protected abstract void Finish();

        public void Dispose()
        {
            if (finished)
                return;
            finished = true;
            Finish();
        }
    }

    /// <summary>
    /// RIFF/WAVE PCM, 1 to 4 bytes per sample (8-bit unsigned, the rest signed).
    /// </summary>
    internal class WavWriter : SampleWriter
    {
        private readonly Stream stream;
        private readonly int bytesPerSample;
        private byte[] raw = new byte[0];
        private long dataBytes;

        public WavWriter(Stream stream, int sampleRate, int channels, int bytesPerSample)
        {
            this.stream = stream;
            this.bytesPerSample = bytesPerSample;
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            writer.Write(0);
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)channels);
            writer.Write(sampleRate);
            writer.Write(sampleRate * channels * bytesPerSample);
            writer.Write((short)(channels * bytesPerSample));
            writer.Write((short)(bytesPerSample * 8));
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write(0);
            writer.Flush();
        }

        public override void Write(float[] buffer, int count)
        {
            int bytes = count * bytesPerSample;
            if (raw.Length < bytes)
                raw = new byte[bytes];
            for (int i = 0; i < count; i++)
            {
                double v = Math.Max(-1.0, Math.Min(1.0, buffer[i]));
                int p = i * bytesPerSample;
                if (bytesPerSample == 1)
                {
                    raw[p] = (byte)Math.Round(v * 127 + 128);
                    continue;
                }
                long s = (long)Math.Round(v * ((1L << (bytesPerSample * 8 - 1)) - 1));
                for (int b = 0; b < bytesPerSample; b++)
                    raw[p + b] = (byte)(s >> (8 * b));
            }
            stream.Write(raw, 0, bytes);
            dataBytes += bytes;
        }

        protected override void Finish()
        {
            if ((dataBytes & 1) != 0)
                stream.WriteByte(0);
            BinaryWriter writer = new BinaryWriter(stream);
            stream.Position = 4;
            writer.Write((uint)(36 + dataBytes + (dataBytes & 1)));
            stream.Position = 40;
            writer.Write((uint)dataBytes);
            stream.Dispose();
        }
    }

    /// <summary>
    /// MP3, AAC, WMA or FLAC, by the file's extension: the PCM is written as RIFF/WAVE, which ffmpeg encodes into that
    /// format (the lossy ones at the given bit rate) when the file is finished.
    /// </summary>
    internal class FfmpegWriter : WavWriter
    {
        private readonly string path;
        private readonly int bitRate;

        public FfmpegWriter(Stream stream, string path, int sampleRate, int channels, int bytesPerSample, int bitRate)
            : base(stream, sampleRate, channels, bytesPerSample)
        {
            this.path = path;
            this.bitRate = bitRate;
        }

        protected override void Finish()
        {
            base.Finish();
            string encoded = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + Path.GetExtension(path));
            try
            {
                AudioFile.Ffmpeg("-i", path, "-b:a", bitRate.ToString(), encoded);
                File.Copy(encoded, path, true);
            }
            finally
            {
                File.Delete(encoded);
            }
        }
    }

    /// <summary>
    /// Ogg Vorbis through OggVorbisEncoder (variable bit rate).
    /// </summary>
    internal class VorbisWriter : SampleWriter
    {
        private readonly Stream stream;
        private readonly int channels;
        private readonly OggStream ogg = new OggStream(new Random().Next());
        private readonly ProcessingState state;

        /// <summary>
        /// The Vorbis quality (0…1) that gives about the nominal bit rate (kbit/s of quality 0, 0.1, … 1.0).
        /// </summary>
        public static float QualityForBitRate(int bitRate)
        {
            int[] kbits = { 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 500 };
            double k = bitRate / 1000.0;
            if (k <= kbits[0])
                return 0f;
            for (int i = 1; i < kbits.Length; i++)
                if (k <= kbits[i])
                    return (float)((i - 1 + (k - kbits[i - 1]) / (kbits[i] - kbits[i - 1])) / 10);
            return 1f;
        }

        /// <summary>
        /// The quality is kept where OggVorbisEncoder writes a faithful stream. For one channel it is raised to the next
        /// such quality: below 0.05 (22.05 kHz), from 0.2 to 0.5 and from 0.6 to 0.8 (32 kHz and above) its stream is
        /// unreadable or noise. For two channels it is capped at 0.5: above it the stream is noise.
        /// </summary>
        public VorbisWriter(Stream stream, int sampleRate, int channels, float quality)
        {
            this.stream = stream;
            this.channels = channels;
            if (channels == 1)
                quality = quality < 0.05f ? 0.05f : quality >= 0.2f && quality < 0.5f ? 0.5f
                    : quality >= 0.6f && quality < 0.8f ? 0.8f : quality;
            else
                quality = Math.Min(quality, 0.5f);
            VorbisInfo info = VorbisInfo.InitVariableBitRate(channels, sampleRate, quality);
            ogg.PacketIn(HeaderPacketBuilder.BuildInfoPacket(info));
            ogg.PacketIn(HeaderPacketBuilder.BuildCommentsPacket(new Comments()));
            ogg.PacketIn(HeaderPacketBuilder.BuildBooksPacket(info));
            writePages(true);
            state = ProcessingState.Create(info);
        }

        private void writePages(bool force)
        {
            OggPage page;
            while (ogg.PageOut(out page, force))
            {
                stream.Write(page.Header, 0, page.Header.Length);
                stream.Write(page.Body, 0, page.Body.Length);
            }
        }

        private void drain(bool force)
        {
            OggPacket packet;
            while (!ogg.Finished && state.PacketOut(out packet))
            {
                ogg.PacketIn(packet);
                writePages(force);
            }
        }

        public override void Write(float[] buffer, int count)
        {
            int frames = count / channels;
            float[][] planar = new float[channels][];
            for (int c = 0; c < channels; c++)
            {
                planar[c] = new float[frames];
                for (int i = 0; i < frames; i++)
                    planar[c][i] = buffer[i * channels + c];
            }
            state.WriteData(planar, frames);
            drain(false);
        }

        protected override void Finish()
        {
            state.WriteEndOfStream();
            drain(true);
            writePages(true);
            stream.Dispose();
        }
    }
}
