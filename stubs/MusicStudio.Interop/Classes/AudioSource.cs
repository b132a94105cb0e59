// Stand-in for the maker's MusicStudio.Interop library: AudioSource, a decoded audio stream (file, track XML or input device).
using System;
using System.Collections.Generic;
using MusicStudio.Interop.Audio;

namespace MusicStudio.Interop.Classes
{
    /// <summary>
    /// A decoded stream in the PCM format given to the constructor. Constructors never throw for unusable input:
    /// IsOk is false then.
    /// </summary>
    public class AudioSource : IDisposable
    {
        public delegate bool RecordingCallbackHandler(double fPositionSeconds);
        public delegate bool RecordingReadTimeoutCallbackHandler();
        public delegate void RecordingVolumeCallbackHandler(double fLeft, double fRight);
        public delegate bool FetchStreamSamplesCallbackHandler(AudioSource source, double fProgress, float[] aSamples);

        private readonly Func<SampleReader> open;
        private readonly DeviceCapture capture;
        private SampleReader reader;
        private double duration;

        private AudioSource(int sampleRate, int channels, int bytesPerSample)
        {
            SampleRate = sampleRate;
            Channels = channels;
            BytesPerSample = bytesPerSample;
        }

        /// <summary>
        /// A file, its format taken from the content; a drive's <c>TrackNN.cda</c> is read from its <c>TrackNN.wav</c>.
        /// </summary>
        public AudioSource(Peru.Uri file, int sampleRate, int channels, int bytesPerSample, bool fetchStreamSamples)
            : this(sampleRate, channels, bytesPerSample)
        {
            string path = Peru.Pathes.UriToNativePath(file);
            open = () => AudioFile.Open(path).ConvertTo(sampleRate, channels);
            probe();
        }

        /// <summary>
        /// The timeline of a track XML document (TrackXmlWriter) rendered into one stream.
        /// </summary>
        public AudioSource(string trackXml, int sampleRate, int channels, int bytesPerSample)
            : this(sampleRate, channels, bytesPerSample)
        {
            try
            {
                List<TrackXmlRenderer.Item> items = TrackXmlRenderer.Parse(trackXml);
                open = () => new TrackXmlRenderer(items, sampleRate, channels);
                probe();
            }
            catch (Exception)
            {
                IsOk = false;
            }
        }

        /// <summary>
        /// Live capture from an opened input device; the capture runs until Dispose.
        /// </summary>
        public AudioSource(Peru.Media.AudioInDevice device, int sampleRate, int channels, int bytesPerSample)
            : this(sampleRate, channels, bytesPerSample)
        {
            if (device == null || !device.IsOpened || sampleRate <= 0 || channels <= 0)
                return;
            capture = new DeviceCapture(device);
            open = () => capture.ConvertTo(sampleRate, channels);
            IsOk = true;
        }

        private void probe()
        {
            if (SampleRate <= 0 || Channels <= 0)
                return;
            try
            {
                using (SampleReader first = open())
                    duration = first.Length / (double)SampleRate;
                IsOk = true;
            }
            catch (Exception)
            {
                IsOk = false;
            }
        }

        public bool IsOk { get; private set; }

        internal int SampleRate { get; }

        internal int Channels { get; }

        internal int BytesPerSample { get; }

        /// <summary>
        /// Seconds: the file's length, the end of the last track, or what a device has captured so far.
        /// </summary>
        public double Duration
        {
            get { return capture != null ? capture.CapturedFrames / (double)capture.SampleRate : duration; }
        }

        /// <summary>
        /// Length in frames of this format, -1 when unknown (a device).
        /// </summary>
        internal long LengthFrames
        {
            get { return capture != null ? -1 : (long)Math.Round(duration * SampleRate); }
        }

        public bool IsOpened
        {
            get { return reader != null; }
        }

        /// <summary>
        /// The open stream in this source's rate and channels; opened on first use.
        /// </summary>
        internal SampleReader Reader
        {
            get
            {
                if (reader == null)
                    reader = open();
                return reader;
            }
        }

        /// <summary>
        /// Reopens the stream at the given position.
        /// </summary>
        internal void Seek(double seconds)
        {
            Close();
            Reader.Skip((long)Math.Round(seconds * SampleRate));
        }

        /// <summary>
        /// Releases the decoder; a later read starts from the beginning.
        /// </summary>
        public void Close()
        {
            if (reader != null)
                reader.Dispose();
            reader = null;
        }

        public void SetRecordingCallback(RecordingCallbackHandler callback)
        {
            if (capture != null)
                capture.RecordingCallback = callback;
        }

        public void SetRecordingReadTimeoutCallback(RecordingReadTimeoutCallbackHandler callback)
        {
            if (capture != null)
                capture.ReadTimeoutCallback = callback;
        }

        public void SetRecordingVolumeCallback(RecordingVolumeCallbackHandler callback)
        {
            if (capture != null)
                capture.VolumeCallback = callback;
        }

        /// <summary>
        /// Reads the whole source on the caller's thread and hands over, block by block, one pair per interval: the
        /// peak |sample| of left and right (mono: the value twice), with the progress 0…1. false from the callback stops.
        /// </summary>
        public void FetchStreamSamples(FetchStreamSamplesCallbackHandler callback, double fIntervalSeconds)
        {
            if (!IsOk || callback == null || capture != null)
                return;
            Close();
            try
            {
                SampleReader samples = Reader;
                int frames = Math.Max(1, (int)Math.Round(fIntervalSeconds * SampleRate));
                float[] interval = new float[frames * Channels];
                List<float> block = new List<float>();
                long done = 0;
                long total = LengthFrames;
                while (true)
                {
                    int read = samples.ReadFully(interval, 0, interval.Length);
                    if (read > 0)
                    {
                        float left = 0, right = 0;
                        for (int i = 0; i < read; i += Channels)
                        {
                            left = Math.Max(left, Math.Abs(interval[i]));
                            right = Math.Max(right, Math.Abs(interval[i + Channels - 1]));
                        }
                        block.Add(Math.Min(1f, left));
                        block.Add(Math.Min(1f, right));
                        done += read / Channels;
                    }
                    bool end = read < interval.Length;
                    if (block.Count >= 200 || (end && block.Count > 0))
                    {
                        double progress = end || total <= 0 ? 1.0 : Math.Min(1.0, done / (double)total);
                        if (!callback(this, progress, block.ToArray()))
                            break;
                        block.Clear();
                    }
                    if (end)
                        break;
                }
            }
            finally
            {
                Close();
            }
        }

        public void Dispose()
        {
            Close();
            if (capture != null)
                capture.Stop();
        }
    }
}
