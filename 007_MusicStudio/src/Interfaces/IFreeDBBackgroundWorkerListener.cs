/*
 * What a CD lookup (FreeDBBackgroundWorker) reports to the page that started it. The log entries
 * and the disc choice come from the lookup thread; OnFreeDBFinished comes on the page's thread.
 */
using System;
using System.Collections.Generic;
using FreeDB.Interop;

namespace MusicStudio.Interfaces
{
    public interface IFreeDBBackgroundWorkerListener
    {
        void OnFreeDBLogEntry(Peru.Log.LogLevel nLogLevel, string sComponent, string sText);

        /// <summary>
        /// error is null when the lookup filled the project; otherwise why it did not (also a cancel).
        /// </summary>
        void OnFreeDBFinished(Exception error);

        /// <summary>
        /// Several entries match the disc: returns the one to read, or null for none.
        /// </summary>
        FreeDBDiscDesc OnFreeDBFoundSeveralDiscs(List<FreeDBDiscDesc> discs);
    }
}
