// Stand-in for the maker's Peru.Media library: AudioInDevice, an audio input device producing a generated tone.
using System;
using System.Diagnostics;
using System.Threading;
using MusicStudio.Interop.Classes;
using Peru.Types;

namespace Peru.Media
{
    /// <summary>
    /// Once started the device produces a steady tone at -12 dBFS, scaled by Volume, at real-time pace; nothing while
    /// paused. Formats: 44.1 or 48 kHz, 1 or 2 channels, 16-bit.
    /// </summary>
    public class AudioInDevice : IDisposable
    {
        private static int lastInstance;
        private readonly double frequency;
        private readonly Stopwatch clock = new Stopwatch();
        private long delivered;

        internal AudioInDevice(string name, MediaAPI mediaAPI, bool isLoopBack, double frequency)
        {
            Name = name;
            MediaAPI = mediaAPI;
            IsLoopBack = isLoopBack;
            this.frequency = frequency;
            Instance = new IntPtr(Interlocked.Increment(ref lastInstance));
        }

        public string Name { get; }

        public MediaAPI MediaAPI { get; }

        public bool IsLoopBack { get; }

        public AudioDeviceState State { get; private set; } = AudioDeviceState.Active;

        /// <summary>
        /// Input gain 0…1.
        /// </summary>
        public double Volume { get; set; } = 1.0;

        public IntPtr Instance { get; private set; }

        internal AudioFormat OpenedFormat { get; private set; }

        public bool IsOpened
        {
            get { return OpenedFormat != null; }
        }

        /// <summary>
        /// The supported format nearest to the request.
        /// </summary>
        public AudioFormat FindBestFittingAudioFormat(int sampleRate, int channels, int bytesPerSample)
        {
            return new AudioFormat(sampleRate >= 48000 ? 48000 : 44100, channels >= 2 ? 2 : 1, 2);
        }

        public void Open(AudioFormat format)
        {
            Close();
            if (format == null || (format.SampleRate != 44100 && format.SampleRate != 48000) || format.Channels < 1 || format.Channels > 2)
                return;
            OpenedFormat = new AudioFormat(format.SampleRate, format.Channels, 2);
            delivered = 0;
            clock.Reset();
        }

        public void Close()
        {
            lock (clock)
            {
                clock.Stop();
                OpenedFormat = null;
                State = AudioDeviceState.Active;
            }
        }

        /// <summary>
        /// Starts or resumes the recording.
        /// </summary>
        public void StartRecording()
        {
            lock (clock)
            {
                if (!IsOpened)
                    return;
                clock.Start();
                State = AudioDeviceState.RECORDING;
            }
        }

        public void PauseRecording()
        {
            lock (clock)
            {
                if (State != AudioDeviceState.RECORDING)
                    return;
                clock.Stop();
                State = AudioDeviceState.PAUSED;
            }
        }

        /// <summary>
        /// The next 20 ms of the signal once they have been recorded; null when none arrive within the timeout or
        /// cancel says so.
        /// </summary>
        internal float[] ReadBlock(int timeoutMilliseconds, Func<bool> cancel)
        {
            Stopwatch waited = Stopwatch.StartNew();
            AudioFormat format;
            while (true)
            {
                lock (clock)
                {
                    format = OpenedFormat;
                    if (format != null && (long)(clock.Elapsed.TotalSeconds * format.SampleRate) - delivered >= format.SampleRate / 50)
                        break;
                }
                if (cancel() || waited.ElapsedMilliseconds >= timeoutMilliseconds)
                    return null;
                Thread.Sleep(5);
            }
            int rate = format.SampleRate;
            int channels = format.Channels;
            float[] block = new float[rate / 50 * channels];
            double amplitude = 0.25 * Math.Max(0.0, Math.Min(1.0, Volume));
            for (int i = 0; i < block.Length; i += channels)
            {
                float value = (float)(amplitude * Math.Sin(2 * Math.PI * frequency * (delivered + i / channels) / rate));
                for (int c = 0; c < channels; c++)
                    block[i + c] = value;
            }
            delivered += block.Length / channels;
            return block;
        }

        public void Dispose()
        {
            Close();
            Instance = IntPtr.Zero;
        }
    }
}
