// Stand-in for the maker's MusicStudio.Interop library: MusicStudioInteropException, an error of the audio engine.
using System;

namespace MusicStudio.Interop.Exceptions
{
    public class MusicStudioInteropException : Exception
    {
        public MusicStudioInteropException(string message) : base(message)
        {
        }

        public MusicStudioInteropException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
