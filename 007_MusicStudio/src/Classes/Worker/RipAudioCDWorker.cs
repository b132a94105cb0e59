/*
 * Rips the checked tracks of a project that reads a disc (ISelectedSourceDrive and IMusicTracks).
 * With a codec (a rip project) each track is encoded into the output folder under the project's
 * name pattern and tagged; without one (a copy) it is buffered into a temp WAV file, and the
 * track's SourceURI then points at that file. A failed track is logged and recorded, and the user
 * is asked whether to go on; an abort deletes the unfinished file and stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;

namespace MusicStudio.Classes.Worker
{
    /// <summary>
    /// Implements the worker to rip an audio CD.
    /// </summary>
    public class RipAudioCDWorker : WorkerBase
    {
        /// <summary>
        /// The logging class instance.
        /// </summary>
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// The project to rip.
        /// </summary>
        private Interfaces.IProject project;
        /// <summary>
        /// The position of the current track among the checked ones, and their number.
        /// </summary>
        private int trackIndex;
        private int trackCount;
        /// <summary>
        /// The title of the current track, for the progress text.
        /// </summary>
        private string currentTrackName;

        /// <summary>
        /// Initializes a new instance of the <see cref="RipAudioCDWorker"/> class.
        /// </summary>
        /// <param name="project">The rip or copy project.</param>
        public RipAudioCDWorker(Interfaces.IProject project)
        {
            this.project = project;
        }

        /// <summary>
        /// Executes &quot;rip audio cd&quot; action for this worker object.
        /// </summary>
        protected override void DoExecute()
        {
            IMusicTracks trackProject = this.project as IMusicTracks;
            ISelectedSourceDrive drive = this.project as ISelectedSourceDrive;
            if (trackProject == null)
            {
                throw new ArgumentNullException("RipAudioCDWorker - trackProject = null");
            }
            if (drive == null || drive.SelectedSourceDrive == null)
            {
                throw new ArgumentNullException("RipAudioCDWorker - selected drive = null");
            }
            if (drive.SelectedSourceDrive.Disc == null)
            {
                throw new ArgumentNullException("RipAudioCDWorker - source disc = null");
            }

            // Without a codec the tracks are only buffered for a burn.
            ICodec codec = (this.project as ISelectedCodec)?.Codec;
            IOutputFormat output = this.project as IOutputFormat;
            bool buffer = codec == null || output == null;
            if (buffer)
            {
                codec = new Codecs.WAVCodec();
            }

            List<MusicTrack> tracks = trackProject.Tracks.Where(track => track.IsChecked).ToList();
            this.trackCount = tracks.Count;
            for (this.trackIndex = 0; this.trackIndex < this.trackCount && !this.Aborted; this.trackIndex++)
            {
                MusicTrack track = tracks[this.trackIndex];
                this.currentTrackName = track.Title;
                string name = null;
                Peru.Uri target;
                if (buffer)
                {
                    target = Peru.System.CreateTempFile("ms", ".wav");
                }
                else
                {
                    name = FilenameGenerator.Generate(track, output.OutputFormat) + codec.FileExtension[0];
                    target = FilenameGenerator.GenerateTargetUri(output.SelectedFolder, name, true);
                }

                try
                {
                    TrackConverter trackConverter = new TrackConverter(track, codec, target, false);
                    trackConverter.ConvertCallback = this.progressCallback;
                    trackConverter.Execute();
                }
                catch (Exception exc)
                {
                    log.Info("RipAudioCDWorker - Error while ripping");
                    log.Exception(exc);
                    deleteFile(target);
                    if (this.Aborted)
                    {
                        break;
                    }

                    this.FailedFiles.Add(track.SourceURI.ToString());
                    this.LastError = exc;
                    this.LastErrorUserMessage = Ash_Lang2.Interop.Lang._("MusicStudio.Error.CouldNotProcessAllFiles.RipAudioCDWorker", "Could not rip all tracks. Please check the Log for details.");
                    string question = Ash_Lang2.Interop.Lang._("MusicStudio.ContinueOnErrorQuestion.RipAudioCDWorker", "Could not rip the track '%TRACKNAME%', because the system reported the error:\n%ERROR%\nContinue with the remaining tracks?");
                    question = question.Replace("%TRACKNAME%", this.currentTrackName).Replace("%ERROR%", exc.Message);
                    if (!this.DoAskForContinue(question + "\n", 30, true))
                    {
                        this.Aborted = true;
                    }
                    continue;
                }

                // Stopped in the middle of the track: what was written is not a whole track.
                if (this.Aborted)
                {
                    deleteFile(target);
                    break;
                }

                if (buffer)
                {
                    track.SourceURI = target;
                    target.Dispose();
                    continue;
                }

                if (FileTag.AreSupported(name))
                {
                    try
                    {
                        using (TrackFileTag tag = new TrackFileTag(track, target))
                        {
                            tag.Store(true);
                        }
                    }
                    catch (Exception exc)
                    {
                        log.Info("RipAudioCDWorker - Error while writing file tags");
                        log.Exception(exc);
                        this.LogFileContent += "Could not write file tags: " + exc.Message + System.Environment.NewLine;
                    }
                }
                this.DoneFiles.Add(target.ToString());
                target.Dispose();
            }
        }

        private static void deleteFile(Peru.Uri file)
        {
            if (Peru.System.FileExists(file))
            {
                Peru.System.DeleteFile(file);
            }
        }

        /// <summary>
        /// Called for progress information about the current track.
        /// </summary>
        /// <param name="progress">The progress of the track (0.0 - 1.0).</param>
        /// <param name="streamIndex">The index of the stream (only MultiWrite).</param>
        /// <returns>Returns true to proceed, and false to abort the ripping.</returns>
        private bool progressCallback(double progress, int streamIndex)
        {
            if (this.HasProgressListener())
            {
                string message = Ash_Lang2.Interop.Lang._("MusicStudio.ripaudiocdworker.progresstext.ripping", "Ripping: %TRACKNAME%");
                message = message.Replace("%TRACKNAME%", this.currentTrackName);
                this.fireProgress(Types.ProgressType.RIPAUDIOCD, message, Utils.calculateAllProgress(double.IsNaN(progress) ? 0 : progress, this.trackIndex, this.trackCount));
            }
            return !this.Aborted;
        }
    }
}
