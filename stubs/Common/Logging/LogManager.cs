// Stand-in for the maker's Common library: LogManager, the application log (one file in the temp folder).
using System;
using System.IO;

namespace Common.Logging.Classes
{
    public class LogManager : IDisposable
    {
        private StreamWriter writer;
        private bool disposed;

        public static LogManager Instance { get; } = new LogManager();

        /// <summary>
        /// The native log manager handed to native libraries; none exists here, and they accept none.
        /// </summary>
        public static IntPtr GetGlobalLogmanagerInstancePtr()
        {
            return IntPtr.Zero;
        }

        /// <summary>
        /// Appends "time LEVEL class: text"; never throws. Lines written after Dispose are dropped.
        /// </summary>
        internal void Write(string level, string className, string text)
        {
            lock (this)
            {
                try
                {
                    if (writer == null && !disposed)
                        writer = new StreamWriter(Path.Combine(Path.GetTempPath(), AppDomain.CurrentDomain.FriendlyName + ".log"), true) { AutoFlush = true };
                    writer?.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + className + ": " + text);
                }
                catch (Exception)
                {
                    // The log never stops the program.
                }
            }
        }

        public void Dispose()
        {
            lock (this)
            {
                disposed = true;
                writer?.Dispose();
                writer = null;
            }
        }
    }
}
