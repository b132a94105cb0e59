/*
 * Writes the checked tracks of a PlaylistGeneratorProject, in list order, into one playlist file
 * named Filename plus the chosen format's extension in the selected folder. The playlist library
 * picks the format from that extension. Each entry carries the track's title ("Artist - Title"),
 * artist, album, its length and, for a part of a file, where the part starts; formats with
 * relative paths store the files relative to the playlist's folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ash_Lang2.Interop;
using MusicStudio.Classes.Projects;
using Playlist.Interop;

namespace MusicStudio.Classes.Worker
{
    public class PlaylistGeneratorWorker : WorkerBase
    {
        private readonly PlaylistGeneratorProject project;

        public PlaylistGeneratorWorker(PlaylistGeneratorProject project)
        {
            this.project = project;
        }

        protected override void DoExecute()
        {
            if (project == null || string.IsNullOrEmpty(project.Filename) || project.PlaylistExtension == null
                || project.SelectedFolder == null || project.SelectedFolder.IsEmpty)
            {
                throw new ArgumentNullException("PlaylistGeneratorWorker - project, file name, playlist format or folder = null");
            }

            string progressText = Lang._("MusicStudio.PlaylistGeneratorWorker.Progress.Adding", "Adding to the playlist: %FILE%");
            List<MusicTrack> tracks = project.Tracks.Where(t => t.IsChecked).ToList();
            using (Peru.Uri target = FilenameGenerator.GenerateTargetUri(project.SelectedFolder, project.Filename + project.PlaylistExtension.FileExtension, true))
            using (Peru.Uri folder = target.ParentFolderURI)
            using (PlaylistFile playlist = PlaylistFactory.GetEmptyPlaylist())
            {
                for (int i = 0; i < tracks.Count && !Aborted; i++)
                {
                    MusicTrack track = tracks[i];
                    using (Peru.Uri uri = Utils.ClonePeruUri(track.SourceURI))
                    {
                        if (project.PlaylistExtension.IsRelativePath)
                        {
                            uri.MakeRelative(folder);
                        }
                        if (!playlist.AddItem(uri, entryTitle(track)))
                        {
                            throw new Exception("Could not add '" + track.SourceURI + "' to the playlist.");
                        }
                    }
                    using (PlaylistItem item = playlist.GetItem(playlist.ItemCount - 1))
                    {
                        item.Artist = track.Artist ?? "";
                        item.Album = track.Album ?? "";
                        item.SourceStartOffset = track.SourceStartTime;
                        item.Duration = track.SourceDuration > 0 ? track.SourceDuration : track.Length;
                    }
                    fireProgress(Types.ProgressType.UNKNOWN, progressText.Replace("%FILE%", track.Filename), Utils.calculateAllProgress(1, i, tracks.Count));
                }
                if (Aborted)
                {
                    return;
                }

                if (!Peru.System.FolderExists(folder))
                {
                    Peru.System.CreateFolder(folder, false);
                }
                if (!PlaylistFactory.SavePlaylist(playlist, target))
                {
                    throw new Exception(Lang._("MusicStudio.Error.PlaylistGeneratorWorker.NotSaved", "Could not write the playlist '%FILENAME%'.").Replace("%FILENAME%", Peru.Pathes.UriToNativePath(target)));
                }
                DoneFiles.Add(target.ToString());
            }
        }

        /// <summary>
        /// "Artist - Title", the title alone without an artist, the file name without a title.
        /// </summary>
        private static string entryTitle(MusicTrack track)
        {
            if (string.IsNullOrEmpty(track.Title))
            {
                return track.Filename;
            }
            return string.IsNullOrEmpty(track.Artist) ? track.Title : track.Artist + " - " + track.Title;
        }
    }
}
