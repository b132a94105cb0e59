/*
 * The background run of MusicTracksProject.AddFiles: it carries the files to add and the root
 * they are placed relative to, and collects the requests that were added, failed or refused. The
 * work itself is the project's DoWork handler.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace MusicStudio.Classes.Worker
{
    public class AddFilesWorker : BackgroundWorker
    {
        public AddFilesWorker()
        {
            AddedFiles = new List<string>();
            FailedFiles = new List<string>();
            RefusedFiles = new List<string>();
        }

        /// <summary>
        /// The List&lt;AddFileInfo&gt; to add.
        /// </summary>
        public object UserData { get; set; }
        public string RootURI { get; set; }

        /// <summary>
        /// AddFileInfo.OriginalUri of each request.
        /// </summary>
        public List<string> AddedFiles { get; }
        public List<string> FailedFiles { get; }
        public List<string> RefusedFiles { get; }
    }
}
