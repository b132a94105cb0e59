/*
 * Writes the tags of a project's tracks into their files: the tracks whose tags were edited, or,
 * with auto-repair, every track after the control characters were taken out of its texts (line
 * breaks stay in the lyrics). Covers are written as the track holds them, so a cover repaired
 * when the tags were loaded is stored repaired. A track whose file takes no tags, or whose tags
 * cannot be written, is a failed file; after a write error the user is asked whether to go on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes.Worker
{
    public class EditFileTagsWorker : WorkerBase
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private readonly IMusicTracks project;
        private readonly bool bDoAutoRepair;

        public EditFileTagsWorker(IMusicTracks project, bool bDoAutoRepair)
        {
            this.project = project;
            this.bDoAutoRepair = bDoAutoRepair;
        }

        protected override void DoExecute()
        {
            if (project == null)
            {
                throw new ArgumentNullException("EditFileTagsWorker - project = null");
            }

            string progressText = Lang._("MusicStudio.EditFileTagsWorker.Progress.Writing", "Writing file tags: %FILE%");
            List<MusicTrack> tracks = project.Tracks.ToList();
            for (int i = 0; i < tracks.Count && !Aborted; i++)
            {
                MusicTrack track = tracks[i];
                if (!bDoAutoRepair && !track.FileTagsChanged)
                {
                    continue;
                }
                if (!track.SupportsFileTags)
                {
                    log.Info("EditFileTagsWorker: the file takes no tags: " + track.SourceURI);
                    FailedFiles.Add(track.SourceURI.ToString());
                    continue;
                }
                if (bDoAutoRepair)
                {
                    removeControlCharacters(track);
                }

                fireProgress(Types.ProgressType.WRITEFILETAG, progressText.Replace("%FILE%", track.Filename), Utils.calculateAllProgress(0, i, tracks.Count));
                try
                {
                    using (TrackFileTag tag = new TrackFileTag(track, track.SourceURI))
                    {
                        tag.Store(true);
                    }
                    track.FileTagsChanged = false;
                    DoneFiles.Add(track.SourceURI.ToString());
                }
                catch (Exception ex)
                {
                    log.Info("EditFileTagsWorker - Error while writing file tags");
                    log.Exception(ex);
                    FailedFiles.Add(track.SourceURI.ToString());
                    LastError = ex;
                    LastErrorUserMessage = Lang._("MusicStudio.Error.CouldNotProcessAllFiles.EditFileTagsWorker", "Could not write the tags of all files. Please check the Log for details.");
                    string question = Lang._("MusicStudio.ContinueOnErrorQuestion.EditFileTagsWorker", "Could not write the tags of the file '%FILENAME%', because the system reported the error:\n%ERROR%\nContinue with the remaining files?");
                    if (!DoAskForContinue(question.Replace("%FILENAME%", track.SourceURI.Filename).Replace("%ERROR%", ex.Message) + "\n", 30, true))
                    {
                        Aborted = true;
                    }
                }
            }
        }

        /// <summary>
        /// The fields AnalyzeAudioFilesWorker checks for control characters.
        /// </summary>
        private static void removeControlCharacters(MusicTrack track)
        {
            track.Title = withoutControlCharacters(track.Title, false);
            track.Artist = withoutControlCharacters(track.Artist, false);
            track.AlbumArtist = withoutControlCharacters(track.AlbumArtist, false);
            track.Album = withoutControlCharacters(track.Album, false);
            track.Genre = withoutControlCharacters(track.Genre, false);
            track.TrackNumber = withoutControlCharacters(track.TrackNumber, false);
            track.DiscNumber = withoutControlCharacters(track.DiscNumber, false);
            track.Composer = withoutControlCharacters(track.Composer, false);
            track.Conductor = withoutControlCharacters(track.Conductor, false);
            track.Lyricist = withoutControlCharacters(track.Lyricist, false);
            track.Lyrics = withoutControlCharacters(track.Lyrics, true);
        }

        private static string withoutControlCharacters(string text, bool bAllowLineBreaks)
        {
            if (!Utils.StringContainsControlCharacters(text, bAllowLineBreaks))
            {
                return text;
            }
            return new string(text.Where(c => !Utils.StringContainsControlCharacters(c.ToString(), bAllowLineBreaks)).ToArray());
        }
    }
}
