// Stand-in for the maker's MusicStudio.Interop library: Player, the audio output of the program's player.
using System;

namespace MusicStudio.Interop
{
    public class Player : IDisposable
    {
        public enum PlayerState
        {
            Stop,
            Play,
            Pause
        }

        public PlayerState State { get; private set; } = PlayerState.Stop;

        /// <summary>
        /// Stops the output.
        /// </summary>
        public void Dispose()
        {
            State = PlayerState.Stop;
        }
    }
}
