// Stand-in for the maker's Peru library: Log, the handle of a native log manager (none exists here).
using System;

namespace Peru
{
    public class Log
    {
        public enum LogLevel
        {
            LOGLEVEL_DEBUG = 0,
            LOGLEVEL_INFO = 1,
            LOGLEVEL_WARNING = 2,
            LOGLEVEL_ERROR = 3
        }

        public IntPtr Instance
        {
            get { return IntPtr.Zero; }
        }
    }
}
