/*
 * Converts each track of a ConvertAudioProject to the project's codec. The result goes into the
 * selected folder, or next to the source file when no folder is selected. Tags are then written,
 * and the original may be replaced. The constructor wraps AudioConvertCallbackFunc in one delegate
 * that every TrackConverter reports through. DoExecute updates currentTargetFile, trackIndex and
 * trackCount for each track, and the callback reads them to build its text and overall progress. A
 * failed file is recorded in FailedFiles and LastError and the user is asked whether to go on;
 * only a refusal rethrows.
 */
using System;

namespace MusicStudio.Classes.Worker
{
    /// <summary>
    /// The worker to convert the audio tracks of a project to a new audio format.
    /// </summary>
    public class ConvertAudioWorker : WorkerBase
    {
        /// <summary>
        /// The logging class instance.
        /// </summary>
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// The project object.
        /// </summary>
        private Projects.ConvertAudioProject project;
        /// <summary>
        /// The progress callback object.
        /// </summary>
        private Interop.Classes.AudioEncoder.AudioEncoderCallback progressCallback;
        /// <summary>
        /// The current target file.
        /// </summary>
        private string currentTargetFile = "";
        /// <summary>
        /// The number tracks to convert.
        /// </summary>
        private int trackCount;
        /// <summary>
        /// The current track index.
        /// </summary>
        private int trackIndex = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConvertAudioWorker"/> class.
        /// </summary>
        /// <param name="project">The project file.</param>
        public ConvertAudioWorker(Projects.ConvertAudioProject project)
        {
            this.DoThrowExceptionsOnExecute = false;

            this.project = project;
            // One delegate instance, kept in a field, serves every converter and is also called
            // directly on the error path.
            this.progressCallback = new Interop.Classes.AudioEncoder.AudioEncoderCallback(this.AudioConvertCallbackFunc);
            if (project != null)
            {
                // The track count is fixed here and used to scale progress; later changes to the
                // project's tracks do not affect it.
                this.trackCount = project.Tracks.Count;
            }
        }

        /// <summary>
        /// Executes &quot;convert audio&quot; action for this worker object.
        /// </summary>
        protected override void DoExecute()
        {
            if (this.project == null)
            {
                throw new ArgumentNullException("ConvertAudioWorker - project = null");
            }
            if (this.project.Codec == null)
            {
                throw new ArgumentNullException("ConvertAudioWorker - codec = null");
            }

            foreach (MusicTrack track in this.project.Tracks)
            {
                // Increased before the abort check, so the first track reports with index 0.
                ++this.trackIndex;

                if (this.Aborted)
                {
                    return;
                }

                TrackConverter trackConverter;
                // Stored in a field because the progress callback shows this name while the file
                // is being converted.
                this.currentTargetFile = FilenameGenerator.Generate(track, this.project.OutputFormat) + this.project.Codec.FileExtension[0];
                // A clone is used so that disposing folder below never disposes the project's own
                // SelectedFolder. A null or empty selection falls back to the source file's
                // folder.
                Peru.Uri folder = Utils.ClonePeruUri(this.project.SelectedFolder);
                if (folder == null || folder.IsEmpty)
                {
                    folder = track.SourceURI.ParentFolderURI;
                }
                Peru.Uri tempFile = FilenameGenerator.GenerateTargetUri(folder, this.currentTargetFile, true);
                if (folder != null)
                {
                    folder.Dispose();
                }
                folder = null;

                try
                {
                    // create tool object.
                    trackConverter = new TrackConverter(track, this.project.Codec, tempFile, false);

                    // set callback for progress.
                    trackConverter.ConvertCallback = this.progressCallback;

                    // do converting.
                    trackConverter.Execute();
                }
                catch (Interop.Exceptions.MusicStudioInteropException exc)
                {
                    log.Exception(exc);
                    this.LastError = exc;
                    this.LastErrorUserMessage = exc.Message;
                    this.FailedFiles.Add(track.SourceURI.ToString());
                    tempFile.Dispose();
                    continue;
                }
                catch (Exception exc)
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    log.Info("ConvertAudioWorker - Error while converting");
                    log.Exception(exc);
                    // A final progress of 1 is sent, so progress shown for the failed file ends as
                    // complete.
                    if (this.progressCallback != null)
                    {
                        // send completed for 100% to close all UI.
                        this.progressCallback(1D, 0);
                    }
                    this.FailedFiles.Add(track.SourceURI.ToString());
                    // remove failed temporary file to free-up needed space.
                    if (Peru.System.FileExists(tempFile))
                    {
                        // The partial output is deleted so a broken file is not left in the target
                        // folder.
                        Peru.System.DeleteFile(tempFile);
                    }

                    // save last error
                    this.LastError = exc;
                    // A general message replaces any earlier one; the detailed reason is put only
                    // into the question below.
                    this.LastErrorUserMessage = Ash_Lang2.Interop.Lang._("MusicStudio.Error.CouldNotProcessAllFiles.ConvertAudioWorker", "Could not convert all files. Please check the Log for details.");

                    // After an abort no question is asked; the file is skipped, and the next loop
                    // pass returns at the abort check.
                    if (!this.Aborted)
                    {
                        string question = "";
                        // The question depends on the exception type. For example, a
                        // FileNotFoundException gives the "because it is missing" text, and any
                        // other exception gets its message put in place of %ERROR%.
                        if (exc is UnauthorizedAccessException)
                        {
                            question = Ash_Lang2.Interop.Lang._("MusicStudio.ContinueOnErrorQuestion.ConvertAudioWorker.UnauthorizedAccessException", "Could not convert the file '%FILENAME%', because the access was denied.\nContinue with the remaining files?");
                        }
                        else if (exc is System.IO.FileNotFoundException)
                        {
                            question = Ash_Lang2.Interop.Lang._("MusicStudio.ContinueOnErrorQuestion.ConvertAudioWorker.FileNotFoundException", "Could not convert the file '%FILENAME%', because it is missing.\nContinue with the remaining files?");
                        }
                        else
                        {
                            question = Ash_Lang2.Interop.Lang._("MusicStudio.ContinueOnErrorQuestion.ConvertAudioWorker.GeneralException", "Could not convert the file '%FILENAME%', because the system reported the error:\n%ERROR%\nContinue with the remaining files?");
                            question = question.Replace("%ERROR%", exc.Message);
                        }
                        question = question.Replace("%FILENAME%", track.SourceURI.Filename);
                        // Log and Ask if we should continue.
                        if (!this.DoAskForContinue(question + "\n", 30, true))
                        {
                            throw;
                        }
                    }
                    tempFile.Dispose();
                    continue;
                }
                finally
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }

                // An abort during conversion leaves an unfinished file, so it is deleted and the
                // tag and delete steps are skipped.
                if (this.Aborted)
                {
                    if (Peru.System.FileExists(tempFile))
                    {
                        Peru.System.DeleteFile(tempFile);
                    }
                    if (tempFile != null)
                    {
                        tempFile.Dispose();
                    }
                    tempFile = null;
                    continue;
                }

                // write file tags
                if (Interop.Classes.FileTag.AreSupported(this.currentTargetFile))
                {
                    TrackFileTag tag = null;
                    try
                    {
                        tag = new TrackFileTag(track, tempFile);
                        tag.Store(true);
                        tag.Dispose(); tag = null;
                    }
                    catch (Exception exc)
                    {
                        log.Info("ConvertAudioWorker - Error while writing file tags");
                        log.Exception(exc);
                        this.FailedFiles.Add(track.SourceURI.ToString());

                        this.LogFileContent += "Could not write file tags: " + exc.Message + System.Environment.NewLine;
                        tempFile.Dispose();
                        continue;
                    }
                    finally
                    {
                        if (tag != null)
                        {
                            tag.Dispose();
                        }
                        tag = null;
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }
                }

                // Do we need to delete the source track?
                if (this.project.DeleteOriginalFiles && track.SourceURI.ToString() != tempFile.ToString())
                {
                    // delete the original track.
                    if (Peru.System.FileExists(track.SourceURI))
                    {
                        Peru.System.DeleteFileToRecycleBin(track.SourceURI);
                    }

                    // set new source URI.
                    track.SourceURI = tempFile;
                }
                if (tempFile != null)
                {
                    tempFile.Dispose();
                }
                tempFile = null;
                // Records the original path, or the converted path if the original was replaced.
                this.DoneFiles.Add(track.SourceURI.ToString());

            }   // next track

        }   // DoExecute()

        /// <summary>
        /// Called for progress information about the current conversion job.
        /// </summary>
        /// <param name="progress">The progress of the conversion.</param>
        /// <param name="streamIndex">The index of the stream (only MultiWrite).</param>
        /// <returns>Returns true to proceed, and false to abort the converting.</returns>
        private bool AudioConvertCallbackFunc(double progress, int streamIndex)
        {
            if (this.HasProgressListener())
            {
                string message = Ash_Lang2.Interop.Lang._("MusicStudio.trackconverting.progresstext.converting", "Converting: %TRACKNAME%");
                message = message.Replace("%TRACKNAME%", this.currentTargetFile);
                // A NaN value is counted as 0 for the current track, so the overall progress still
                // moves forward by whole tracks.
                if (double.IsNaN(progress))
                {
                    log.Warning("AudioConvertCallbackFunc: parameter 'progress' of type double is 'NaN'");
                    this.fireProgress(Types.ProgressType.CONVERTING, message, Utils.calculateAllProgress(0, this.trackIndex, this.trackCount));
                }
                else
                {
                    this.fireProgress(Types.ProgressType.CONVERTING, message, Utils.calculateAllProgress(progress, this.trackIndex, this.trackCount));
                }
            }
            // Returning false asks the encoder to stop the current file once Aborted is set.
            return !this.Aborted;
        }
    }
}
