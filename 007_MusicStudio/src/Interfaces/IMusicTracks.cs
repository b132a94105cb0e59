/*
 * A job working on a list of tracks. AddFiles loads files in the background: each loaded track is
 * offered through TrackLoaded (from the loading thread), whose subscriber adds it to Tracks on the
 * UI thread and returns true; without a subscriber every file is refused. AddFilesFinished ends
 * the run. The totals are raised as "CompleteDuration" and "EstimatedFileSize".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MusicStudio.Classes;

namespace MusicStudio.Interfaces
{
    public interface IMusicTracks
    {
        ObservableCollection<MusicTrack> Tracks { get; }

        void AddFiles(string rootURI, List<AddFileInfo> aFiles);
        bool IsAddingFiles { get; }
        void CancelAddFilesProgress();
        event Types.TrackLoaded TrackLoaded;
        event EventHandler<AddFilesFinishedEventArgs> AddFilesFinished;

        /// <summary>
        /// Seconds.
        /// </summary>
        double CompleteDuration { get; }
        /// <summary>
        /// Bytes.
        /// </summary>
        long EstimatedSize { get; }
        EstimateType EstimateType { get; }
        void updateEstimatedSize();

        bool AllowShuffleTracks { get; }
        bool CanEditFileTags { get; }
        bool CanReorderTracks { get; }
        bool CanChangeTrackList { get; }
        bool DoAddAllFiles { get; }
        PlaylistHandling HandlePlaylists { get; }
        System.Windows.Style TrackListViewItemStyle { get; }
        /// <summary>
        /// Shown while the list is empty.
        /// </summary>
        object TracklistDescription { get; }

        bool ShowMessageDialogForProject(string sMessageTypRegistryName);
        void SetShowMessageDialogForProject(string sMessageTypRegistryName, bool bValue);
    }
}
