/*
 * The end of one AddFiles run: the files that were added, could not be loaded, or were refused
 * (duplicates, or turned down by the list).
 */
using System;
using System.Collections.Generic;
using MusicStudio.Classes.Worker;

namespace MusicStudio.Interfaces
{
    public class AddFilesFinishedEventArgs : EventArgs
    {
        public AddFilesFinishedEventArgs(AddFilesWorker worker)
        {
            AddedFiles = new List<string>(worker.AddedFiles);
            FailedFiles = new List<string>(worker.FailedFiles);
            RefusedFiles = new List<string>(worker.RefusedFiles);
        }

        public List<string> AddedFiles { get; }
        public List<string> FailedFiles { get; }
        public List<string> RefusedFiles { get; }
    }
}
