/*
 * Writes project tracks as files onto a data disc. Tracks are first converted with the project's
 * codec unless the project is mixed mode or has no codec. DoExecute checks the project, its tracks
 * and the target disc, then walks the tracks. Each track is either converted into a temp file,
 * with tags written where the format allows, or kept as it is; it is then added to a
 * DataDiscProject under its generated target filename. Conversion progress goes through
 * trackConverter_Progress, scaled by trackIndex and trackCount. Burn progress goes through
 * writer_ProgressCallback, which is registered with AdavHelper only for the erase and burn phase.
 */
using System;
using Peru;
using PeruUri = Peru.Uri;
using Ash_Lang2.Interop;
using MusicStudio.Interop.Classes;

using MusicStudio.Interfaces;
using MusicStudio.Classes.Projects;

namespace MusicStudio.Classes.Worker
{
    /// <summary>
    /// The worker to burn audio files in a format.
    /// </summary>
    internal class BurnFormatWorker : WorkerBase
    {
        /// <summary>
        /// The logging class instance.
        /// </summary>
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// The used data project object.
        /// </summary>
        private DataDiscProject dataProject;
        /// <summary>
        /// The project to burn.
        /// </summary>
        private BurnFormatProject project;
        /// <summary>
        /// The number files to convert (if needed).
        /// </summary>
        private int trackCount;
        /// <summary>
        /// Flag, if the volume should be erased.
        /// </summary>
        private bool eraseDisc;
        /// <summary>
        /// The current track index.
        /// </summary>
        private int trackIndex = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="BurnFormatWorker"/> class.
        /// </summary>
        /// <param name="project">The burn format project object.</param>
        public BurnFormatWorker(BurnFormatProject project)
        {
            this.project = project;

            if (project != null)
            {
                // The count is taken once, here. Tracks added to or removed from the project later
                // do not change the scale of the overall progress.
                this.trackCount = project.Tracks.Count;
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
            // Unlike trackConverter_Progress, the burn progress is passed on unscaled, because the
            // burn covers all files in one step.
            if (this.HasProgressListener())
            {
                Types.ProgressType progressType = Types.ProgressType.UNKNOWN;
                string progressText = Ash_Lang2.Interop.Lang._("MusicStudio.burnaudiocdworker.progresstext.please_wait", "Please wait...");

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
                    progressText = Ash_Lang2.Interop.Lang._("MusicStudio.burnaudiocdworker.progresstext.burnaudiofiles", "Burning Audio Files...");
                }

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
            return !this.Aborted;
        }

        /// <summary>
        /// Executes &quot;burn audio format cd&quot; action for this worker object.
        /// </summary>
        protected override void DoExecute()
        {
            // These checks run before any conversion, so a missing drive or disc fails before time
            // is spent on encoding.
            if (this.project == null)
            {
                throw new ArgumentNullException("BurnFormatWorker - project = null");
            }
            if (this.project.Tracks.Count < 1)
            {
                throw new ArgumentException("BurnFormatWorker - No files to burn");
            }
            if (this.project.SelectedTargetDrive == null)
            {
                throw new ArgumentNullException("BurnFormatWorker - target drive = null");
            }
            if (this.project.SelectedTargetDrive.Disc == null)
            {
                throw new ArgumentNullException("BurnFormatWorker - target disc = null");
            }

            this.dataProject = new DataDiscProject();
            if (this.dataProject == null)
            {
                throw new ArgumentNullException("BurnFormatWorker - data project = null");
            }

            ICodec codec = this.project.Codec;
            // Mixed mode or a missing codec means the source files are burned in their own format,
            // with no temp files.
            bool needsConversion = !this.project.IsMixedMode && codec != null;
            string progressText = Ash_Lang2.Interop.Lang._("MusicStudio.burnaudiocdworker.progresstext.please_wait", "Please wait...");

            // Reports 0 percent at once, so a listener shows the buffering phase before the first
            // track is added.
            if (!needsConversion)
            {
                this.trackConverter_Progress(Types.ProgressType.BUFFERING, progressText, 0);
            }

            // convert in memory streams
            foreach (MusicTrack track in this.project.Tracks)
            {
                // trackIndex is increased before the abort check, so it always equals the position
                // of the current track, starting at 0. With 4 tracks, the third track reports with
                // trackIndex 2 and trackCount 4.
                ++this.trackIndex;

                // An abort between tracks returns at once; nothing is burned, and the temp files
                // converted so far are removed.
                if (this.Aborted)
                {
                    this.CleanUpTempTrackFiles();
                    return;
                }

                // track needs to be converted
                PeruUri tempFileUri;
                if (needsConversion)
                {
                    // Convert the source media to temp uri.
                    string extension = codec.FileExtension[0];
                    tempFileUri = Peru.System.CreateTempFile("ms", extension);
                    // create the new wave output filename
                    track.TargetFilename = FilenameGenerator.Generate(track, "%FILENAME%") + codec.FileExtension[0];

                    try
                    {
                        // track converter object
                        TrackConverter trackConverter = new TrackConverter(track, codec, tempFileUri, true);

                        // setup events
                        trackConverter.Progress += new Types.ProgressHandler(this.trackConverter_Progress);

                        // do the conversion
                        trackConverter.Execute();
                    }
                    catch (Exception exc)
                    {
                        GC.Collect();
                        GC.WaitForPendingFinalizers();

                        log.Info("BurnFormatWorker - Error while converting");
                        log.Exception(exc);
                        // The failed track is recorded, and TempSourceURI is cleared so the track
                        // no longer points at the temp file that is deleted next.
                        this.FailedFiles.Add(track.SourceURI.ToString());
                        // remove failed temporary file to free-up needed space.
                        if (Peru.System.FileExists(tempFileUri))
                        {
                            Peru.System.DeleteFile(tempFileUri);
                        }
                        track.TempSourceURI = null;

                        // The plain English line goes into LogFileContent; the translated text
                        // below is the question shown to the user.
                        string message = "Could not convert the file '%FILENAME%' to '%FORMAT%'.";
                        message = message.Replace("%FILENAME%", track.SourceURI.Filename);
                        message = message.Replace("%FORMAT%", codec.Name);
                        this.LogFileContent += message;

                        message = Ash_Lang2.Interop.Lang._("MusicStudio.Error.AskForContinue.FileNotConverted.Burn", "Could not convert the file '%FILENAME%' to '%FORMAT%'.\nDo you want to continue without this file?");
                        message = message.Replace("%FILENAME%", track.SourceURI.Filename);
                        message = message.Replace("%FORMAT%", codec.Name);
                        // If the user continues, the loop moves to the next track and this one is
                        // never added to the disc. If the user refuses, Aborted is set and the
                        // loop ends, so the abort check after the loop returns without burning.
                        if (this.DoAskForContinue(message, 30, true))
                        {
                            tempFileUri.Dispose();
                            continue;
                        }
                        else
                        {
                            this.Aborted = true;
                            tempFileUri.Dispose();
                            break;
                        }
                    }
                    finally
                    {
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }

                    // write file tags
                    if (FileTag.AreSupported(track.TargetFilename))
                    {
                        TrackFileTag tag = null;
                        try
                        {
                            tag = new TrackFileTag(track, tempFileUri);
                            tag.Store(true);
                            tag.Dispose(); tag = null;
                        }
                        catch (Exception exc)
                        {
                            log.Info("BurnFormatWorker - Error while writing file tags");
                            log.Exception(exc);

                            this.LogFileContent += "Could not write file tags: " + exc.Message + System.Environment.NewLine;
                        }
                        finally
                        {
                            if (tag != null)
                            {
                                tag.Dispose();
                            }
                            tag = null;
                            tempFileUri.Dispose();

                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                        }
                    }
                }
                else
                {
                    // Without conversion the file keeps its own name. Each track reports 1, which
                    // trackConverter_Progress scales by the track's index into the overall
                    // progress.
                    track.TargetFilename = FilenameGenerator.Generate(track, track.Filename);
                    this.trackConverter_Progress(Types.ProgressType.BUFFERING, progressText, 1);
                }

                // A track reaches this line only if it was converted or needed no conversion;
                // tracks the user chose to skip never get here.
                this.DoneFiles.Add(track.SourceURI.ToString());
                PeruUri source = track.SourceURI;
                // A converted track is burned from its temp file, if one was recorded; otherwise
                // the original file is burned.
                if (track.TempSourceURI != null)
                {
                    source = track.TempSourceURI;
                }
                this.dataProject.AddFileFromAudioSource(source, track.FullTargetFilename);
            }
            MusicStudio.Interop.MusicStudio.ClearTempDataMemoryManager();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // This catches an abort the user chose in the continue question; the disc project is
            // dropped without burning.
            if (this.Aborted)
            {
                this.dataProject = null;
                this.CleanUpTempTrackFiles();
                return;
            }
            // If every file failed or was skipped, the worker ends with a user message but no
            // exception, and nothing is burned.
            if (this.DoneFiles.Count < 1)
            {
                this.LastErrorUserMessage = Ash_Lang2.Interop.Lang._("MusicStudio.BurnFormatWorker.NoFilesToBurn", "There are no files to burn. Please check the Log for Details.");
                this.dataProject = null;
                this.CleanUpTempTrackFiles();
                return;
            }

            BurnProjectBase burnProject = this.project as BurnProjectBase;
            if (burnProject != null)
            {
                // The write mode is copied only when the project derives from BurnProjectBase;
                // otherwise the data project keeps its own default.
                this.dataProject.WriteMode = burnProject.ProjectWriteMode;
            }
            this.dataProject.VirtualDisc.Title = this.project.DiscTitle;

            // Registered only now, so conversion progress above never goes through the burn
            // callback.
            AdavHelper.BurnProgressCallback = new Adav2.Interop.Types.ProgressCallbackHandler(writer_ProgressCallback);

            // Burn the Data CD-R/W.
            try
            {
                // Erase the borrowed target drive, if neccessary.
                if (this.project.Erase)
                {
                    log.Info("BurnFormatWorker - Erasing: start");
                    // While eraseDisc is true, burn progress is shown as erasing, and errors are
                    // logged as erase errors.
                    this.eraseDisc = true;
                    AdavHelper.EraseAndReloadDisc(this.project.SelectedTargetDrive.BaseDrive);
                    this.eraseDisc = false;

                    // Checked again because the disc was reloaded after erasing.
                    if (this.project.SelectedTargetDrive == null)
                    {
                        throw new ArgumentNullException("BurnFormatWorker - Writing: selected drive = null");
                    }
                    if (this.project.SelectedTargetDrive.Disc == null)
                    {
                        throw new ArgumentNullException("BurnFormatWorker - Writing: disc = null");
                    }
                }

                log.Info("BurnFormatWorker - Writing: start");
                AdavHelper.BurnProjectToTargetDisc(this.dataProject, this.project);
            }
            catch (Adav2.Interop.ADAVException exc)
            {
                // Check for a user abort.
                if (exc.ErrorCode == Adav2.Interop.Types.Results.ABORTED)
                {
                    // abort by the user, so do not write error log.
                    if (this.eraseDisc)
                    {
                        log.Info("BurnFormatWorker - Erasing: aborted by user");
                    }
                    else
                    {
                        log.Info("BurnFormatWorker - Writing: aborted by user");
                    }
                }
                else
                {
                    if (this.eraseDisc)
                    {
                        log.Info("BurnFormatWorker - Erasing exception");
                    }
                    else
                    {
                        log.Info("BurnFormatWorker - Writing exception");
                    }
                    log.Exception(exc);
                    log.Info(Adav2.Interop.ADAV.LogText);
                    // The user message is built from the exception and the library log, then the
                    // exception is rethrown to the caller.
                    this.LastErrorUserMessage = AdavHelper.GetUserErrorMessageForAdavException(exc, Adav2.Interop.ADAV.LogText);
                    throw;
                }
            }
            finally
            {
                // Runs in every outcome; clearing the slot stops later burns from calling back
                // into this worker.
                this.dataProject = null;
                this.eraseDisc = false;

                // deactivate burn progress events.
                AdavHelper.BurnProgressCallback = null;

                this.CleanUpTempTrackFiles();
            }
        }

        /// <summary>
        /// Cleans up all the temporary files created while encoding the list of files.
        /// Will only remove temporary files, because the source files will be used for
        /// encoding by default.
        /// </summary>
        private void CleanUpTempTrackFiles()
        {
            // No inmemory streams, so no cleanup.
            if (this.project.IsMixedMode || this.project.Codec == null)
            {
                return;
            }

            // Remove the temp file URI(s) for all tracks.
            foreach (MusicTrack track in this.project.Tracks)
            {
                // The temp URIs are cleared before deleting, so no track points at a file that no
                // longer exists.
                track.TempSourceURI = null;
            }

            // Delete all created temp files.
            Peru.System.DeleteAllCreatedTempFiles();
        }

        /// <summary>
        /// Called when the track converter has progress information.
        /// </summary>
        /// <param name="progressType">The progress action type.</param>
        /// <param name="progressText">The progress information a user should read.</param>
        /// <param name="progress">The progress value (0.0 - 1.0).</param>
        /// <returns>A value for cancel the current action.</returns>
        private bool trackConverter_Progress(
            Types.ProgressType progressType,
            string progressText,
            double progress)
        {
            // Scales one track's 0 to 1 progress into overall progress using the current
            // trackIndex and the trackCount taken at construction.
            if (this.HasProgressListener())
            {
                this.fireProgress(progressType, progressText, Utils.calculateAllProgress(progress, this.trackIndex, this.trackCount));
            }
            // Returning false lets the converter stop once Aborted is set.
            return !this.Aborted;
        }
    }
}
