/*
 * The work of a job, run by the progress page. Execute blocks until the work is done; Progress and
 * OnAskForContinue are raised on the executing thread; Aborted may be set from another thread.
 */
using System;
using System.Collections.Generic;

namespace MusicStudio.Interfaces
{
    public interface IWorker
    {
        void Execute();
        bool Aborted { get; set; }

        /// <summary>
        /// Progress of the whole job, 0 to 1.
        /// </summary>
        event Types.ProgressHandler Progress;
        event Types.WorkerContinueWarningHandler OnAskForContinue;

        Exception LastError { get; }
        string LastErrorUserMessage { get; }
        string LogFileContent { get; }
        List<string> DoneFiles { get; }
        List<string> FailedFiles { get; }
    }
}
