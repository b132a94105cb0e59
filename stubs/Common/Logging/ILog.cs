// Stand-in for the maker's Common library: ILog, a logger of one class.
using System;

namespace Common.Logging.Interfaces
{
    public interface ILog
    {
        void Debug(string text);
        void Info(string text);
        void Warning(string text);
        void Error(string text);
        void Exception(Exception exception);
    }
}
