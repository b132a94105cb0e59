// Stand-in for the maker's Common library: LogfileManager, which hands out the loggers of the application log.
using System;
using System.Diagnostics;
using Common.Logging.Interfaces;

namespace Common.Logging.Classes
{
    public class LogfileManager
    {
        private class ClassLogger : ILog
        {
            private readonly string className;

            public ClassLogger(string className)
            {
                this.className = className;
            }

            public void Debug(string text) { LogManager.Instance.Write("DEBUG", className, text); }
            public void Info(string text) { LogManager.Instance.Write("INFO", className, text); }
            public void Warning(string text) { LogManager.Instance.Write("WARNING", className, text); }
            public void Error(string text) { LogManager.Instance.Write("ERROR", className, text); }
            public void Exception(Exception exception) { LogManager.Instance.Write("EXCEPTION", className, exception.ToString()); }
        }

        public static LogfileManager Instance { get; } = new LogfileManager();

        /// <summary>
        /// A logger named after the class whose code calls this (static field initialisers do).
        /// </summary>
        public ILog GetCurrentClassLogger()
        {
            Type caller = new StackFrame(1, false).GetMethod()?.DeclaringType;
            return new ClassLogger(caller?.FullName ?? "?");
        }
    }
}
