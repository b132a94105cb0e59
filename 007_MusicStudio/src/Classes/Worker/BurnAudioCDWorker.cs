/*
 * Burns the checked tracks of a project to an audio CD. The constructor keeps the project and, for
 * a BurnAudioCDProject, takes its track pause. DoExecute requires the project to supply both a
 * target drive and a track list. It registers writer_ProgressCallback in the shared
 * AdavHelper.BurnProgressCallback slot, erases the disc if asked, builds an AudioCDDiscProject
 * from the tracks and burns it. The eraseDisc flag is true only around the erase call, so the
 * callback and the error handler can tell erasing from writing. The finally block always disposes
 * the disc project and clears the callback slot.
 */
using System;

namespace MusicStudio.Classes.Worker
{
    /// <summary>
    /// Implements the worker to burn an audio CD.
    /// </summary>
    public class BurnAudioCDWorker : WorkerBase
    {
        /// <summary>
        /// The logging class instance.
        /// </summary>
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// The internal audio CD project object.
        /// </summary>
        private MusicStudio.Interop.Classes.AudioCDDiscProject audioProject;
        /// <summary>
        /// The project to burn.
        /// </summary>
        private MusicStudio.Interfaces.IProject project;
        /// <summary>
        /// Flag, if the volume should be erased.
        /// </summary>
        private bool eraseDisc;
        /// <summary>
        /// The number of seconds to pause between the tracks.
        /// </summary>
        private double trackPauseSeconds = 2;

        /// <summary>
        /// Initializes a new instance of the <see cref="BurnAudioCDWorker"/> class.
        /// </summary>
        /// <param name="project">The burn project object.</param>
        public BurnAudioCDWorker(Interfaces.IProject project)
        {
            this.project = project;

            // Only a BurnAudioCDProject supplies a pause; any other project type keeps the 2
            // second default, and DoExecute can still override it for TAO mode.
            if (project != null && project is Projects.BurnAudioCDProject)
            {
                this.trackPauseSeconds = (project as Projects.BurnAudioCDProject).TrackPauseSeconds;
            }
        }

        /// <summary>
        /// The progress callback from the worker.
        /// </summary>
        /// <param name="action">The current action.</param>
        /// <param name="progress">The percent of the progress.</param>
        /// <returns>Returns true to proceed, and false to abort the converting.</returns>
        private bool writer_ProgressCallback(Adav2.Interop.Types.Actions action, double progress)
        {
            // With no progress listener nothing is reported, but the abort state is still returned
            // below.
            if (this.HasProgressListener())
            {
                Types.ProgressType progressType = Types.ProgressType.UNKNOWN;
                string progressText = Ash_Lang2.Interop.Lang._("MusicStudio.burnaudiocdworker.progresstext.please_wait", "Please wait...");

                // The burn library reports erasing with the PROJECTWRITE action, so eraseDisc decides
                // whether PROJECTWRITE is shown as erasing or as writing. Any other action keeps
                // UNKNOWN and the please-wait text.
                if (action == Adav2.Interop.Types.Actions.PROJECTPREBUFFERING)
                {
                    progressType = Types.ProgressType.BUFFERING;
                    progressText = Ash_Lang2.Interop.Lang._("MusicStudio.burnaudiocdworker.progresstext.buffering", "Buffering...");
                }
                else if (action == Adav2.Interop.Types.Actions.PROJECTWRITE && this.eraseDisc)
                {
                    progressType = Types.ProgressType.ERASEDISC;
                    progressText = Ash_Lang2.Interop.Lang._("MusicStudio.burnaudiocdworker.progresstext.erasedisc", "Erasing Disc...");
                }
                else if (action == Adav2.Interop.Types.Actions.PROJECTWRITE && !this.eraseDisc)
                {
                    progressType = Types.ProgressType.BURNAUDIOCD;
                    progressText = Ash_Lang2.Interop.Lang._("MusicStudio.burnaudiocdworker.progresstext.burnaudiocd", "Burning Audio CD...");
                }

                // A NaN progress is reported as 0, so listeners always receive a number.
                if (!double.IsNaN(progress))
                {
                    this.fireProgress(progressType, progressText, progress);
                }
                else
                {
                    log.Warning("writer_ProgressCallback: parameter 'progress' of type double is 'NaN'");
                    this.fireProgress(progressType, progressText, 0);
                }
            }
            // Returning false once Aborted is set asks the library to stop. An ABORTED error code
            // that reaches DoExecute is then logged as a user abort and not rethrown.
            return !this.Aborted;
        }

        /// <summary>
        /// Executes &quot;burn audio cd&quot; action for this worker object.
        /// </summary>
        protected override void DoExecute()
        {
            // Cleared first so the finally block cannot dispose a disc project left over from an
            // earlier run.
            this.audioProject = null;

            // Get the necessary project objects.
            Interfaces.ISelectedTargetDrive drive = this.project as Interfaces.ISelectedTargetDrive;
            Interfaces.IMusicTracks trackProject = this.project as Interfaces.IMusicTracks;

            // The project must implement both ISelectedTargetDrive and IMusicTracks; any other
            // project fails here, before any drive is touched.
            if (drive == null)
            {
                throw new ArgumentNullException("BurnAudioCDWorker - driveProject = null");
            }
            if (trackProject == null)
            {
                throw new ArgumentNullException("BurnAudioCDWorker - trackProject = null");
            }
            if (drive.SelectedTargetDrive == null)
            {
                throw new ArgumentNullException("BurnAudioCDWorker - selected drive = null");
            }

            // activate burn progress events.
            AdavHelper.BurnProgressCallback = new Adav2.Interop.Types.ProgressCallbackHandler(this.writer_ProgressCallback);

            try
            {
                // Erase the borrowed target drive, if neccessary.
                if (drive.Erase)
                {
                    log.Info("BurnAudioCDWorker - Erasing: start");
                    // eraseDisc is true only while EraseAndReloadDisc runs. If that call throws,
                    // the flag stays true until the finally, so the catch logs the failure as an
                    // erase error.
                    this.eraseDisc = true;
                    AdavHelper.EraseAndReloadDisc(drive.SelectedTargetDrive.BaseDrive);
                    this.eraseDisc = false;

                    // The drive and disc are checked again because the disc was reloaded after
                    // erasing.
                    if (drive.SelectedTargetDrive == null)
                    {
                        throw new ArgumentNullException("BurnAudioCDWorker - Writing: selected drive = null");
                    }
                    if (drive.SelectedTargetDrive.Disc == null)
                    {
                        throw new ArgumentNullException("BurnAudioCDWorker - Writing: disc = null");
                    }
                }

                this.audioProject = new MusicStudio.Interop.Classes.AudioCDDiscProject();
                Projects.BurnProjectBase burnProject = this.project as Projects.BurnProjectBase;
                if (burnProject != null)
                {
                    this.audioProject.WriteMode = burnProject.ProjectWriteMode;
                    // Track-at-once mode always burns with no pause, whatever pause the
                    // constructor took from the project.
                    if (burnProject.ProjectWriteMode == Adav2.Interop.Types.WriteModes.ADAV_WRITEMODE_TAO)
                    {
                        // set it to zero for TAO mode.
                        this.trackPauseSeconds = 0.0;
                    }
                }

                // Add all the tracks.
                int count = 0;
                foreach (MusicTrack track in trackProject.Tracks)
                {
                    // Unchecked tracks are left off the disc. Checked tracks whose source is not
                    // IsOk are also skipped without any error, so the disc can hold fewer tracks
                    // than were checked.
                    if (track.IsChecked)
                    {
                        Interop.Classes.AudioSource source = Utils.CreateAudioSourceFromMusicTrack(track, 44100, 2, 2, false);
                        if (source.IsOk)
                        {
                            this.audioProject.AddTrack(source, this.trackPauseSeconds);
                            count++;
                        }
                        else
                        {
                            source.Dispose();
                        }
                    }
                }

                // Burn the audio CD.
                log.Info("BurnAudioCDWorker - Writing: start");
                // Progress from this call arrives through writer_ProgressCallback as PROJECTWRITE with
                // eraseDisc false.
                AdavHelper.BurnProjectToTargetDisc(this.audioProject, drive);
            }
            catch (Adav2.Interop.ADAVException exc)
            {
                // Check for a user abort.
                if (exc.ErrorCode == Adav2.Interop.Types.Results.ABORTED)
                {
                    // abort by the user, so do not write error log.
                    if (this.eraseDisc)
                    {
                        log.Info("BurnAudioCDWorker - Erasing: aborted by user");
                    }
                    else
                    {
                        log.Info("BurnAudioCDWorker - Writing: aborted by user");
                    }
                }
                else
                {
                    if (this.eraseDisc)
                    {
                        log.Info("BurnAudioCDWorker - Erasing exception");
                    }
                    else
                    {
                        log.Info("BurnAudioCDWorker - Writing exception");
                    }
                    log.Exception(exc);
                    log.Info(Adav2.Interop.ADAV.LogText);
                    // The user message is built from both the exception and the library's log
                    // text. The exception is then rethrown to the caller.
                    this.LastErrorUserMessage = AdavHelper.GetUserErrorMessageForAdavException(exc, Adav2.Interop.ADAV.LogText);
                    throw;
                }
            }
            finally
            {
                // Runs on success, abort and error, so the native disc project is released before
                // the callback slot is cleared.
                if (this.audioProject != null)
                {
                    this.audioProject.Dispose();
                }
                this.audioProject = null;
                this.eraseDisc = false;

                // deactivate burn progress events.
                AdavHelper.BurnProgressCallback = null;
            }
        }
    }
}
