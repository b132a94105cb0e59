// Stand-in for the maker's native audio engine: live capture from an input device into a bounded buffer.
using System;
using System.Collections.Generic;
using System.Threading;
using MusicStudio.Interop.Classes;
using Peru.Media;
using Peru.Types;

namespace MusicStudio.Interop.Audio
{
    /// <summary>
    /// A capture thread takes the device's blocks (about 20 ms each), reports levels and position (while paused, once
    /// per read timeout), and queues the blocks for the reader; with no reader the oldest are dropped. The stream ends
    /// when a callback returns false.
    /// </summary>
    internal class DeviceCapture : SampleReader
    {
        private const int MaxBlocks = 500;
        private readonly AudioInDevice device;
        private readonly Queue<float[]> blocks = new Queue<float[]>();
        private readonly Thread thread;
        private float[] current = new float[0];
        private int currentIndex;
        private volatile bool stopping;
        private bool ended;

        public volatile AudioSource.RecordingCallbackHandler RecordingCallback;
        public volatile AudioSource.RecordingReadTimeoutCallbackHandler ReadTimeoutCallback;
        public volatile AudioSource.RecordingVolumeCallbackHandler VolumeCallback;

        public long CapturedFrames { get; private set; }

        public DeviceCapture(AudioInDevice device)
        {
            this.device = device;
            SampleRate = device.OpenedFormat.SampleRate;
            Channels = device.OpenedFormat.Channels;
            thread = new Thread(run) { IsBackground = true, Name = "AudioSource capture" };
            thread.Start();
        }

        private void run()
        {
            while (!stopping)
            {
                float[] block = device.ReadBlock(1000, () => stopping);
                if (block == null)
                {
                    AudioSource.RecordingReadTimeoutCallbackHandler timeout = ReadTimeoutCallback;
                    if (stopping || (timeout != null && !timeout()))
                        break;
                    // A paused device still reports its (unchanged) position, so a recording can be ended while paused.
                    AudioSource.RecordingCallbackHandler paused = RecordingCallback;
                    if (device.State == AudioDeviceState.PAUSED && paused != null && !paused(CapturedFrames / (double)SampleRate))
                        break;
                    continue;
                }
                float left = 0, right = 0;
                for (int i = 0; i < block.Length; i += Channels)
                {
                    left = Math.Max(left, Math.Abs(block[i]));
                    right = Math.Max(right, Math.Abs(block[i + Channels - 1]));
                }
                VolumeCallback?.Invoke(left, right);
                lock (blocks)
                {
                    blocks.Enqueue(block);
                    if (blocks.Count > MaxBlocks)
                        blocks.Dequeue();
                    Monitor.PulseAll(blocks);
                }
                CapturedFrames += block.Length / Channels;
                AudioSource.RecordingCallbackHandler recording = RecordingCallback;
                if (recording != null && !recording(CapturedFrames / (double)SampleRate))
                    break;
            }
            lock (blocks)
            {
                ended = true;
                Monitor.PulseAll(blocks);
            }
        }

        /// <summary>
        /// Waits for captured blocks; 0 once the capture has ended and the buffer is empty.
        /// </summary>
        public override int Read(float[] buffer, int offset, int count)
        {
            int done = 0;
            count -= count % Channels;
            while (done < count)
            {
                if (currentIndex >= current.Length)
                {
                    lock (blocks)
                    {
                        while (blocks.Count == 0 && !ended && done == 0)
                            Monitor.Wait(blocks);
                        if (blocks.Count == 0)
                            return done;
                        current = blocks.Dequeue();
                        currentIndex = 0;
                    }
                }
                int n = Math.Min(count - done, current.Length - currentIndex);
                Array.Copy(current, currentIndex, buffer, offset + done, n);
                currentIndex += n;
                done += n;
            }
            return done;
        }

        /// <summary>
        /// Ends the capture thread.
        /// </summary>
        public void Stop()
        {
            stopping = true;
            if (thread != Thread.CurrentThread)
                thread.Join(2000);
        }

        /// <summary>
        /// Closing the reader leaves the capture running; Stop ends it.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
