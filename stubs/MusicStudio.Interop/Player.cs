// Stand-in for the maker's MusicStudio.Interop library: Player, the audio output of the program's player (real timing, no sound).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using MusicStudio.Interop.Audio;
using MusicStudio.Interop.Classes;

namespace MusicStudio.Interop
{
    /// <summary>
    /// An output thread reads the source's samples at play speed by the wall clock and discards them. PlayerEvent comes
    /// on every state change and about every 100 ms while playing, on the output thread; the end of the source stops.
    /// </summary>
    public class Player : IDisposable
    {
        public enum PlayerState
        {
            Stop,
            Play,
            Pause
        }

        public delegate void PlayerEventHandler(Player sender, PlayerState state, double position, double duration);

        public event PlayerEventHandler PlayerEvent;

        private static readonly List<Player> playing = new List<Player>();
        private readonly AutoResetEvent wake = new AutoResetEvent(false);
        private Thread thread;
        private volatile bool running;
        private AudioSource source;

        public PlayerState State { get; private set; } = PlayerState.Stop;

        public double Position { get; private set; }

        public double Duration
        {
            get { return source != null ? source.Duration : 0.0; }
        }

        /// <summary>
        /// The source to play; null detaches it. The player stops first and never disposes a source.
        /// </summary>
        public AudioSource Source
        {
            get { return source; }
            set
            {
                Stop();
                source = value;
                Position = 0.0;
            }
        }

        public void Play(double fromSeconds)
        {
            stopThread();
            if (source == null || !source.IsOk)
                return;
            Position = Math.Max(0.0, fromSeconds);
            source.Seek(Position);
            setState(PlayerState.Play);
            running = true;
            thread = new Thread(run) { IsBackground = true, Name = "Player output" };
            thread.Start();
        }

        public void Pause()
        {
            if (State != PlayerState.Play)
                return;
            stopThread();
            setState(PlayerState.Pause);
        }

        public void Stop()
        {
            stopThread();
            if (source != null)
                source.Close();
            if (State != PlayerState.Stop)
                setState(PlayerState.Stop);
        }

        private void run()
        {
            SampleReader reader = source.Reader;
            int rate = reader.SampleRate;
            float[] buffer = new float[Math.Max(1, rate / 10) * reader.Channels];
            Stopwatch clock = Stopwatch.StartNew();
            double start = Position;
            while (running)
            {
                long due = (long)((start + clock.Elapsed.TotalSeconds - Position) * rate);
                while (due > 0)
                {
                    int read;
                    try
                    {
                        read = reader.Read(buffer, 0, (int)Math.Min(due * reader.Channels, buffer.Length)) / reader.Channels;
                    }
                    catch (Exception)
                    {
                        // A source that fails while playing ends like one that has reached its end.
                        read = 0;
                    }
                    if (read == 0)
                    {
                        running = false;
                        source.Close();
                        setState(PlayerState.Stop);
                        return;
                    }
                    due -= read;
                    Position += read / (double)rate;
                }
                raise();
                wake.WaitOne(100);
            }
        }

        private void stopThread()
        {
            running = false;
            wake.Set();
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join();
            thread = null;
        }

        private void setState(PlayerState state)
        {
            State = state;
            lock (playing)
            {
                if (state == PlayerState.Play)
                    playing.Add(this);
                else
                    playing.Remove(this);
            }
            raise();
        }

        private void raise()
        {
            PlayerEvent?.Invoke(this, State, Position, Duration);
        }

        /// <summary>
        /// Stops every player still playing (engine shut-down).
        /// </summary>
        internal static void StopAll()
        {
            Player[] players;
            lock (playing)
                players = playing.ToArray();
            foreach (Player player in players)
                player.Stop();
        }

        /// <summary>
        /// Stops the output thread.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }
    }
}
