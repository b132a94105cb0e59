/*
 * Supplies fixed IMusicTracks data for the visual designer: three sample MusicTrack entries plus
 * constant values for every flag, size and duration the interface exposes. The add-file, estimate
 * and message-dialog members do nothing or return fixed answers, and the events are never raised
 * here. Bindings therefore have content to show without any files being loaded.
 */
using System.Collections.ObjectModel;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes.DesignTimeClasses
{
    class MusicTracksSampleData: BaseBindingItem, IMusicTracks
    {
        /// <summary>
        /// Backing list for Tracks. Outside design mode it stays empty, because only the
        /// constructor fills it and only in that mode.
        /// </summary>
        protected ObservableCollection<MusicTrack> tracks = new ObservableCollection<MusicTrack>();
        public bool IsAddingFiles { get { return false; } }
        /// <summary>
        /// File requests are accepted and discarded, so IsAddingFiles stays false and
        /// AddFilesFinished never fires.
        /// </summary>
        public void AddFiles(string rootURI, System.Collections.Generic.List<AddFileInfo> aFiles) { }
        public void CancelAddFilesProgress() { }
        public ObservableCollection<MusicTrack> Tracks
        {
            get
            {
                return tracks;
            }
            set
            {
                tracks = value;
            }
        }
        public bool AllowShuffleTracks { get { return true; } }

        public event Types.TrackLoaded TrackLoaded;
        public bool CanEditFileTags { get { return true; } }
        /// <summary>
        /// These totals are constants, not computed from the sample tracks; their lengths add up to
        /// 5160, not 1234.
        /// </summary>
        public double CompleteDuration { get { return 1234d; } }
        public long EstimatedSize { get { return 23456789L; } }
        public EstimateType EstimateType { get { return EstimateType.FILE; } }

        public bool CanReorderTracks { get { return true; } }

        public System.Windows.Style TrackListViewItemStyle { get { return null; } }

        public event System.EventHandler<AddFilesFinishedEventArgs> AddFilesFinished;

        public object TracklistDescription { get { return "This is a TracklistDescription."; } }

        public void updateEstimatedSize()
        {
        }

        public bool CanChangeTrackList { get { return true; } }
        public bool DoAddAllFiles { get { return false; } }
        public bool HasExtendedSettings  { get { return true; } }
        public PlaylistHandling HandlePlaylists  { get { return PlaylistHandling.LoadTracks; } }

        /// <summary>
        /// Always reports that the dialog should be shown; the setter below stores nothing, so this
        /// answer never changes.
        /// </summary>
        public bool ShowMessageDialogForProject(string sMessageTypRegistryName)
        {
            return true;
        }

        public void SetShowMessageDialogForProject(string sMessageTypRegistryName, bool bValue)
        {
        }

        public MusicTracksSampleData()
        {
            // Sample tracks are added only in design mode, so constructing this at runtime gives
            // an empty Tracks list.
            if (BaseBindingItem.IsInDesignMode)
            {
                MusicTrack musicTrack = new MusicTrack();
                musicTrack.Title = "Track Title 1";
                musicTrack.Album = "Album 1";
                musicTrack.AlbumArtist = "AlbumArtist 1";
                musicTrack.Artist = "Artist 1";
                musicTrack.Filename = "Filename 1";
                musicTrack.Year = "1999";
                musicTrack.FileSize = 123456789;
                musicTrack.TrackNumber = "23";
                musicTrack.Genre = "Genre 1";
                musicTrack.IsChecked = true;
                musicTrack.Length = 4470;

                this.tracks.Add(musicTrack);

                // The variable is pointed at a new MusicTrack for each entry, so the entries
                // already added keep their own values.
                musicTrack = new MusicTrack();
                musicTrack.Title = "Track Title 2";
                musicTrack.Album = "long Album 2 abc xyz 123";
                musicTrack.AlbumArtist = "AlbumArtist 2";
                musicTrack.Artist = "Artist 2";
                musicTrack.Filename = "Filename 2";
                musicTrack.Year = "2013";
                musicTrack.FileSize = 23456789;
                musicTrack.TrackNumber = "14";
                musicTrack.Genre = "Genre 2";
                musicTrack.IsChecked = false;
                musicTrack.Length = 234;

                this.tracks.Add(musicTrack);

                musicTrack = new MusicTrack();
                musicTrack.Title = "Track Title 3";
                musicTrack.Album = "Album 3";
                musicTrack.AlbumArtist = "AlbumArtist 3";
                musicTrack.Artist = "Artist 3";
                musicTrack.Filename = "Filename 3";
                musicTrack.Year = "1987";
                musicTrack.FileSize = 34567890;
                musicTrack.TrackNumber = "06";
                musicTrack.Genre = "Genre 3";
                musicTrack.IsChecked = false;
                musicTrack.Length = 456;

                this.tracks.Add(musicTrack);
            }
        }
    }
}
