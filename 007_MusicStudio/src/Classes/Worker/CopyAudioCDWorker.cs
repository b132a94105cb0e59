/*
 * Copies an audio CD in two separate runs chosen by ExecutionStep. RipTracks buffers the project's
 * tracks to local files through a RipAudioCDWorker, and BurnCd burns them through a
 * BurnAudioCDWorker. The child worker is held in currentWorker while it runs. Its progress is
 * passed on through internalProgressCallback, and setting Aborted on this object also sets it on
 * the child. A clean rip marks the project's tracks as buffered. An abort or error in the rip step
 * calls RevertProjectTrackList, which deletes buffered files and points the tracks back at the
 * source drive.
 */
using System;

using Ash_Lang2.Interop;
using MusicStudio.Classes.Projects;

namespace MusicStudio.Classes.Worker
{
    /// <summary>
    /// Implements the worker to copy an audio CD.
    /// </summary>
    public class CopyAudioCDWorker : WorkerBase
    {
        /// <summary>
        /// The logging class instance.
        /// </summary>
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// The worker object currently doing the job.
        /// </summary>
        private WorkerBase currentWorker;
        /// <summary>
        /// The project to copy.
        /// </summary>
        private CopyAudioCDProject project;
        /// <summary>
        /// Copy worker action
        /// </summary>
        public enum CopyWorkerAction
        {
            RipTracks,
            BurnCd
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CopyAudioCDWorker"/> class.
        /// </summary>
        /// <param name="project">The project to be used.</param>
        /// <param name="executionStep">The execution step to be done (critical for handling without progress listener/calculating progress percentage within doExecute()).</param>
        public CopyAudioCDWorker(CopyAudioCDProject project, CopyWorkerAction executionStep)
        {
            // One worker object does one step, so the caller creates a RipTracks worker and later
            // a BurnCd worker for the same project.
            this.ExecutionStep = executionStep;
            this.project = project;
        }

        /// <summary>
        /// Gets the execution step.
        /// </summary>
        public CopyWorkerAction ExecutionStep { get; protected set; }
        

        /// <summary>
        /// The progress callback from the worker.
        /// </summary>
        /// <param name="progressType">The type of progerss.</param>
        /// <param name="progressText">The progress information a user should read</param>
        /// <param name="progress">The percent of the progress.</param>
        /// <returns>Returns true to proceed, and false to abort the converting.</returns>
        private bool internalProgressCallback(
            Types.ProgressType progressType,
            string progressText,
            double progress)
        {
            if (this.HasProgressListener())
            {
                Types.ProgressType t = progressType;
                string text = progressText;

                // The child's rip progress is shown as buffering, since in a copy the ripped files
                // only serve as a buffer for the burn.
                if (t == Types.ProgressType.RIPAUDIOCD)
                {
                    t = Types.ProgressType.BUFFERING;
                    text = Lang._("MusicStudio.copyaudiocdworker.progresstext.bufferingSelectedTracks", "Buffering selected tracks...");
                }

                if (!double.IsNaN(progress))
                {
                    this.fireProgress(t, text, progress);
                }
                else
                {
                    log.Warning("internalProgressCallback: parameter 'progress' of type double is 'NaN'");
                    this.fireProgress(t, text, 0);
                }
            }

            // The abort is also passed down here, in addition to the Aborted setter; returning
            // false then tells the child worker to stop.
            if (this.Aborted)
            {
                if (this.currentWorker != null)
                {
                    this.currentWorker.Aborted = true;
                }
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Executes &quot;copy audio cd&quot; action for this worker object.
        /// </summary>
        protected override void DoExecute()
        {
            // Start the process of copying the audio cd.
            try
            {
                // There has to be at least one track checked on the list and a maximum of 99 tracks. 
                if (this.project.Tracks.Count < 1 || this.project.Tracks.Count > 99)
                {
                    throw new ArgumentOutOfRangeException("The tracklist exceeds the limits of 0 to 99 tracks.");
                }

                // Rip the selected tracks to the local drive (track1.cda -> track*.wav).
                if (this.ExecutionStep == CopyWorkerAction.RipTracks)
                {
                    this.currentWorker = new RipAudioCDWorker(this.project);
                    // Set the operation complete and track complete event listeners.
                    this.currentWorker.Progress += new Types.ProgressHandler(this.internalProgressCallback);
                    // Start the ripping process.
                    this.currentWorker.Execute();
                    // The child's error state is copied only when it recorded an error; its
                    // LogFileContent then replaces this worker's.
                    if (this.currentWorker.LastError != null)
                    {
                        this.LastError = this.currentWorker.LastError;
                        this.LastErrorUserMessage = this.currentWorker.LastErrorUserMessage;
                        this.LogFileContent = this.currentWorker.LogFileContent;
                        this.NumLoggedErrors = this.currentWorker.NumLoggedErrors;
                    }
                    // RevertProjectTrackList treats every track whose source is not a .cda file as
                    // a buffered copy, deletes it and points the track back at the source drive.
                    if (this.Aborted || this.LastError != null)
                    {
                        ////Revert needed copy source and destination
                        RevertProjectTrackList();
                    }
                    else
                    {
                        // Set only after a clean rip.
                        this.project.AreTracksBuffered = true;
                    }
                }
                else  // (this.ExecutionStep == CopyWorkerAction.BurnCd)
                {
                    // Burn the ripped tracks to the target Audio CD.
                    this.currentWorker = new BurnAudioCDWorker(this.project);
                    // After a burn error the tracks are not reverted, so the buffered files stay
                    // for another burn attempt.
                    this.currentWorker.Progress += new Types.ProgressHandler(this.internalProgressCallback);
                    this.currentWorker.Execute();
                    if (this.currentWorker.LastError != null)
                    {
                        this.LastError = this.currentWorker.LastError;
                        this.LastErrorUserMessage = this.currentWorker.LastErrorUserMessage;
                        this.LogFileContent = this.currentWorker.LogFileContent;
                        this.NumLoggedErrors = this.currentWorker.NumLoggedErrors;
                    }
                }

                // End of the process has been reached, so operation was done without any errors.
            }
            catch (Exception exc)
            {
                // Remember that there was an error.
                this.LastError = exc;
                if (this.currentWorker != null)
                {
                    // Takes the child's message first; for the rip step it is replaced by the
                    // general buffering message below.
                    this.LastErrorUserMessage = this.currentWorker.LastErrorUserMessage;
                }
                this.currentWorker = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();

                //Revert needed copy source and destination; a burn failure keeps the buffered files
                if (this.ExecutionStep == CopyWorkerAction.RipTracks)
                {
                    this.RevertProjectTrackList();
                }
                
                // A rip failure becomes an abort with a user message and no exception. A burn
                // failure is rethrown to the caller.
                if (this.ExecutionStep == CopyWorkerAction.RipTracks)
                {
                    this.LastErrorUserMessage = Lang._("MusicStudio.Error.NotAllFilesBuffered", "Could not buffer all tracks. Please try again.");
                    this.Aborted = true;
                }
                else
                {
                    // Rethrow to WorkerBase.Execute()
                    throw;
                }
            }
            finally
            {
                // Cleared in every case, so the Aborted setter stops forwarding to a finished
                // child.
                this.currentWorker = null;
            }
        }

        /// <summary>
        /// Revert tracs to source drive
        /// </summary>
        protected void RevertProjectTrackList()
        {
            if(this.project == null ||
                this.project.SelectedSourceDrive == null ||
                this.project.SelectedSourceDrive.BaseDrive == null)
            {
                // Without a source drive there is no way to rebuild the CD track URIs, so the
                // tracks are left unchanged.
                return;
            }

            System.Collections.ObjectModel.ObservableCollection<Classes.MusicTrack> tracks = this.project.Tracks;
            Peru.Uri sourceDrive = this.project.SelectedSourceDrive.BaseDrive.URI;
            
            foreach (MusicTrack track in tracks)
            {
                // Set each tracks followed through two places (the sanity check just for being sure)
                if (track != null 
                    && track.SourceURI != null                  // to be sure to avoid runtime errors.
                    && !track.SourceURI.FileExtension.ToLower().Equals(".cda"))
                {
                    // Revert the source destination for each track.
                    Peru.System.DeleteFile(track.SourceURI);
                    // TrackNumber must hold an integer; int.Parse throws on anything else. For
                    // example, "3" becomes 3, and the track is pointed at track 3 of the source
                    // drive.
                    int index = int.Parse(track.TrackNumber);
                    track.SourceURI = Utils.makeTrackURI(sourceDrive, index);
                }
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="CopyAudioCDWorker"/> is aborted.
        /// </summary>
        /// <value><c>true</c> if aborted; otherwise, <c>false</c>.</value>
        public override bool Aborted
        {
            get
            {
                return base.Aborted;
            }
            // The value is stored on this worker and, while a child is running, also set on that
            // child, so an abort from the UI reaches the rip or burn in progress.
            set
            {
                // Set the value on this worker object.
                base.Aborted = value;

                // Now pass the value to the current executing worker.
                if (this.currentWorker != null)
                {
                    this.currentWorker.Aborted = value;
                }
            }
        }
    }
}
