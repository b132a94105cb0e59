/*
 * Reads the table of contents of the audio CD in a drive, fills the current project's track list
 * from it (one checked track per CD track, pointing at the drive's CD-track URI), and looks the
 * disc up on the CDDB server in the background. A found entry is applied on the UI thread: album
 * artist, name and year go to the project's album information, title and artist to each track,
 * and the genre is kept in RipAlbumGenre. The listener hears the lookup's log lines, chooses
 * among several matching entries, and learns the end on the thread that called Start.
 * Cancel(blocking: true) is called on the UI thread while the lookup may wait there in a
 * Dispatcher.Invoke (the disc choice, the found entry, the page's genre update), and the end is
 * also reported there: so the blocking wait keeps the dispatcher running instead of waiting
 * plainly.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Adav2.Interop;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using FreeDB.Interop;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes
{
    public class FreeDBBackgroundWorker : BackgroundWorker
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private readonly AdavDrive drive;
        private readonly IFreeDBBackgroundWorkerListener listener;
        private FreeDBDiscInfo discInfo;
        /// <summary>
        /// The running lookup, for Cancel from the UI thread; guarded by retrieverLock.
        /// </summary>
        private FreeDBInfoRetriever retriever;
        private readonly object retrieverLock = new object();

        public FreeDBBackgroundWorker(AdavDrive drive, IFreeDBBackgroundWorkerListener listener)
        {
            this.drive = drive;
            this.listener = listener;
            WorkerSupportsCancellation = true;
            DoWork += doWork;
            RunWorkerCompleted += (sender, e) => listener.OnFreeDBFinished(e.Cancelled ? new OperationCanceledException("CD lookup cancelled") : e.Error);
        }

        /// <summary>
        /// The genre of the found entry; null until one is found.
        /// </summary>
        public string RipAlbumGenre { get; private set; }

        /// <summary>
        /// The CDDB disc id of the disc in the drive; 0 when it holds no audio CD.
        /// </summary>
        public long GetDiscChecksum()
        {
            AudioCDDisc disc = drive.Disc as AudioCDDisc;
            if (disc == null || disc.TrackCount == 0)
                return 0;

            discInfo = new FreeDBDiscInfo();
            for (int i = 0; i < disc.TrackCount; i++)
                discInfo.AddTrack(disc.GetStartBlock(i), disc.GetPregap(i), disc.GetLengthBlocks(i));
            discInfo.UpdateDiscID();
            return discInfo.DiscID;
        }

        /// <summary>
        /// On the UI thread: replaces the project's tracks with the disc's and starts the lookup.
        /// False when the drive holds no audio CD.
        /// </summary>
        public bool Start()
        {
            AudioCDDisc disc = drive.Disc as AudioCDDisc;
            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            if (disc == null || disc.TrackCount == 0 || project == null)
                return false;
            if (discInfo == null)
                GetDiscChecksum();

            project.Tracks.Clear();
            for (int n = 1; n <= disc.TrackCount; n++)
            {
                MusicTrack track = new MusicTrack();
                track.SourceURI = Utils.makeTrackURI(drive.BaseDrive.URI, n);
                track.SetTrackNumber(n);
                track.Title = Lang._("MusicStudio.RipAudioCDPage.Title", "Title %TRACKNUMBER%").Replace("%TRACKNUMBER%", track.TrackNumber);
                track.Length = disc.GetLengthBlocks(n - 1) / 75.0;
                track.IsPlayable = true;
                project.Tracks.Add(track);
            }

            RunWorkerAsync();
            return true;
        }

        public bool HasFinished()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Stops the lookup; blocking returns once it has ended and the listener has heard so.
        /// </summary>
        public void Cancel(bool blocking)
        {
            if (IsBusy)
                CancelAsync();
            lock (retrieverLock)
            {
                retriever?.Cancel();
            }

            while (blocking && IsBusy)
            {
                // Runs what waits for the dispatcher (the lookup's Invoke, the posted end), then
                // looks again.
                DispatcherFrame frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                if (IsBusy)
                    Thread.Sleep(10);
            }
        }

        private void doWork(object sender, DoWorkEventArgs e)
        {
            FreeDBInfoRetriever lookup = new FreeDBInfoRetriever(discInfo, Codeman.ApplicationNameNoSpace, Codeman.VersionShort);
            try
            {
                lookup.OnLogEntry += listener.OnFreeDBLogEntry;
                lookup.OnFoundSeveralDiscs += listener.OnFreeDBFoundSeveralDiscs;
                lock (retrieverLock)
                {
                    retriever = lookup;
                }

                while (!CancellationPending && !lookup.Work())
                {
                }

                if (CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                if (lookup.HasError)
                    throw new Exception(lookup.ErrorDescription);

                using (AudioCDInfo info = lookup.GetAudioCDInfo())
                {
                    log.Info("CD found: " + info.Artist + " / " + info.Title);
                    RipAlbumGenre = info.Genre;
                    Application.Current.Dispatcher.Invoke(new Action(() => apply(info)));
                }
            }
            finally
            {
                lock (retrieverLock)
                {
                    retriever = null;
                }
                lookup.Dispose();
            }
        }

        /// <summary>
        /// On the UI thread: the found entry into the project, unless the lookup was cancelled
        /// meanwhile.
        /// </summary>
        private void apply(AudioCDInfo info)
        {
            if (CancellationPending)
                return;

            IAlbumInformation album = AppInfo.GetProjectAs<IAlbumInformation>();
            if (album != null)
            {
                album.Artist = info.Artist;
                album.AlbumName = info.Title;
                album.Year = info.Date;
            }

            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            if (project == null)
                return;
            for (int i = 0; i < info.TrackCount && i < project.Tracks.Count; i++)
            {
                AudioTrackInfo trackInfo = info.GetTrack(i);
                project.Tracks[i].Title = trackInfo.Title;
                project.Tracks[i].Artist = trackInfo.Artist;
            }
        }
    }
}
