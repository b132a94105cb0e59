// Stand-in for the maker's MusicStudio.Interop library: FileTagException, tags that cannot be read or written.
using System;

namespace MusicStudio.Interop.Exceptions
{
    public class FileTagException : Exception
    {
        public FileTagException(string message) : base(message)
        {
        }

        public FileTagException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
