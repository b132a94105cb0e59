/*
 * The page that fills the project's track list: files and folders from dialogs or dropped on the
 * list are passed to IMusicTracks.AddFiles, which loads them in the background. Folders are
 * searched for audio files and playlists (every file when the project adds all files); a
 * playlist's entries are added as tracks of their own, or each file once when the project handles
 * playlists as unique files. The page accepts every loaded track into the list (TrackLoaded) and
 * names the files that could not be added when a run ends. Tracks can be checked, removed,
 * reordered and their tags edited, as the project and the constructor allow; below the list stand
 * the total length, the estimated size and (for a tempo list) the list's tempo. Next needs a
 * checked track and no run in progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes;
using MusicStudio.Controls;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;
using Playlist.Interop;

namespace MusicStudio.Pages
{
    public partial class SelectFilesPage : WizardPage
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Fetched once in the constructor and dereferenced at once, so the current project must
        /// implement IMusicTracks when the page is built.
        /// </summary>
        private readonly IMusicTracks m_project;
        /// <summary>
        /// The handler delegates are kept in fields so that OnLeave removes the same instances that
        /// OnEnter added.
        /// </summary>
        private readonly Types.TrackLoaded m_trackLoadedHandler;
        private readonly EventHandler<AddFilesFinishedEventArgs> m_addFilesFinishedHandler;

        /// <summary>
        /// The switches narrow what the project allows: adding files, removing them and reordering
        /// them.
        /// </summary>
        public SelectFilesPage(bool bAllowAddFiles = true, bool bAllowRemoveFiles = true, bool bAllowReorderTracks = true, string pageTitle = null)
        {
            InitializeComponent();
            // A caller-given title replaces the default one.
            PageTitle = pageTitle ?? Lang._("MusicStudio.Pages.SelectFilesPage.Title", "Choose the files");
            HelpTopic = Constants.HelpTopic_SelectFilesPage;
            m_project = AppInfo.GetProjectAs<IMusicTracks>();
            m_trackLoadedHandler = project_TrackLoaded;
            m_addFilesFinishedHandler = project_AddFilesFinished;

            // Adding and removing need both the caller's switch and the project's
            // CanChangeTrackList; reordering needs the switch and CanReorderTracks.
            bool bAllowAdd = bAllowAddFiles && m_project.CanChangeTrackList;
            TrackListView.ItemsSource = m_project.Tracks;
            TrackListView.AllowFileDrop = bAllowAdd;
            TrackListView.AllowDeleteTracks = bAllowRemoveFiles && m_project.CanChangeTrackList;
            TrackListView.AllowReorder = bAllowReorderTracks && m_project.CanReorderTracks;
            // Editing tags depends only on the project; the constructor has no switch for it.
            TrackListView.AllowEditTracks = m_project.CanEditFileTags;
            if (m_project.TrackListViewItemStyle != null)
                TrackListView.ItemContainerStyle = m_project.TrackListViewItemStyle;

            AddFilesButton.Content = Lang._("MusicStudio.Pages.SelectFilesPage.AddFiles", "Add files...");
            AddFolderButton.Content = Lang._("MusicStudio.Pages.SelectFilesPage.AddFolder", "Add folder...");
            EditTagsButton.Content = Lang._("MusicStudio.Pages.SelectFilesPage.EditTags", "Edit tags...");
            ShuffleButton.Content = Lang._("MusicStudio.Pages.SelectFilesPage.Shuffle", "Shuffle");
            ExtendedSettingsButton.Content = Lang._("MusicStudio.Pages.SelectFilesPage.ExtendedSettings", "Settings...");
            CancelAddButton.Content = Lang._("MusicStudio.Pages.SelectFilesPage.CancelAdd", "Cancel");
            // The visibility of the Add buttons records whether adding is allowed; setAdding reads
            // it later to decide whether drops may be re-enabled.
            AddFilesButton.Visibility = AddFolderButton.Visibility = bAllowAdd ? Visibility.Visible : Visibility.Collapsed;
            EditTagsButton.Visibility = m_project.CanEditFileTags ? Visibility.Visible : Visibility.Collapsed;
            // Shuffle appears only when the project allows shuffling and reordering is allowed for
            // this page.
            ShuffleButton.Visibility = m_project.AllowShuffleTracks && TrackListView.AllowReorder ? Visibility.Visible : Visibility.Collapsed;
            IExtendedProjectSettings extendedSettings = m_project as IExtendedProjectSettings;
            ExtendedSettingsButton.Visibility = extendedSettings != null && extendedSettings.HasExtendedSettings ? Visibility.Visible : Visibility.Collapsed;
            SizeControl.Visibility = m_project.EstimateType != EstimateType.NONE ? Visibility.Visible : Visibility.Collapsed;
            BpmControl.Visibility = m_project is IBpmTrackList ? Visibility.Visible : Visibility.Collapsed;
            DescriptionBox.Content = m_project.TracklistDescription;
            // Every change to the track list updates the description box, which shows only while
            // the list is empty; this handler is never removed.
            m_project.Tracks.CollectionChanged += (sender, e) => updateDescription();
            updateDescription();
        }

        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);
            // Adds on every enter and removes on every leave; an enter without a matching leave
            // would make each event reach the page twice.
            m_project.TrackLoaded += m_trackLoadedHandler;
            m_project.AddFilesFinished += m_addFilesFinishedHandler;
        }

        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);
            m_project.TrackLoaded -= m_trackLoadedHandler;
            m_project.AddFilesFinished -= m_addFilesFinishedHandler;
        }

        public override bool CanLeavePage(bool nextPage)
        {
            // This check comes first and blocks both directions, because tracks still arriving
            // would be added to the list after the page is left.
            if (m_project.IsAddingFiles)
            {
                showMessage(Lang._("MusicStudio.Pages.SelectFilesPage.Message.StillAdding", "Please wait until the files are added, or cancel adding them."));
                return false;
            }
            // Only going forward needs a checked track; going back is allowed with an empty list.
            if (nextPage && !m_project.Tracks.Any(track => track.IsChecked))
            {
                showMessage(Lang._("MusicStudio.Pages.SelectFilesPage.Message.NoTracks", "Please add at least one file and check it."));
                return false;
            }
            return base.CanLeavePage(nextPage);
        }

        private void updateDescription()
        {
            DescriptionBox.Visibility = m_project.Tracks.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private static void showMessage(string text)
        {
            MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), text);
        }

        /// <summary>
        /// Every loaded track is taken; it joins the list on the UI thread.
        /// </summary>
        private bool project_TrackLoaded(MusicTrack track)
        {
            // Invoke waits until the track is in the list, so the loading thread adds tracks one
            // at a time, in the order it reports them; returning true accepts every track.
            Dispatcher.Invoke(new Action(() => m_project.Tracks.Add(track)));
            return true;
        }

        private void project_AddFilesFinished(object sender, AddFilesFinishedEventArgs e)
        {
            // The loading panel is hidden and the buttons are re-enabled first; failed and refused
            // files can then appear together in one box, and nothing is shown when both lists are
            // empty.
            setAdding(false);
            string text = "";
            if (e.FailedFiles.Count > 0)
                text += Lang._("MusicStudio.Pages.SelectFilesPage.Message.FailedFiles", "These files could not be added:") + Environment.NewLine + listFiles(e.FailedFiles);
            if (e.RefusedFiles.Count > 0)
                text += Lang._("MusicStudio.Pages.SelectFilesPage.Message.RefusedFiles", "These files are already in the list:") + Environment.NewLine + listFiles(e.RefusedFiles);
            if (text.Length > 0)
                showMessage(text);
        }

        /// <summary>
        /// One file a line, at most ten, then "...".
        /// </summary>
        private static string listFiles(List<string> uris)
        {
            // With 12 entries, the first ten display paths are joined, followed by a line with
            // "..."; the trailing newline makes the next heading start on its own line.
            IEnumerable<string> names = uris.Take(10).Select(uri => Utils.PeruUriToDisplayPath(new Peru.Uri(uri), true, true));
            return string.Join(Environment.NewLine, names) + (uris.Count > 10 ? Environment.NewLine + "..." : "") + Environment.NewLine;
        }

        private void setAdding(bool bAdding)
        {
            LoadingPanel.Visibility = bAdding ? Visibility.Visible : Visibility.Collapsed;
            AddFilesButton.IsEnabled = AddFolderButton.IsEnabled = !bAdding;
            // Dropping comes back after a run only when the Add buttons are visible, that is, when
            // adding was allowed at construction.
            TrackListView.AllowFileDrop = !bAdding && AddFilesButton.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// Adds files and folders (of one folder); the output keeps their places below that folder,
        /// so an added folder's name is kept.
        /// </summary>
        private void addPaths(string[] paths)
        {
            // paths must not be empty. The root is the parent of the first path; the trailing
            // separator is trimmed first, so a dropped folder "D:\Music\Album\" gives "D:\Music"
            // and the name "Album" stays part of each file's place. When GetDirectoryName returns
            // null, paths[0] itself is used.
            string rootPath = Path.GetDirectoryName(paths[0].TrimEnd(Path.DirectorySeparatorChar)) ?? paths[0];
            List<AddFileInfo> files = new List<AddFileInfo>();
            foreach (string path in paths)
            {
                if (Directory.Exists(path))
                {
                    // Folders are searched through all subfolders, and the files are sorted by
                    // full path so that they are added in a predictable order.
                    foreach (string file in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories).OrderBy(file => file))
                    {
                        // Only files that are tagged audio or supported playlists are kept, unless
                        // the project adds all files.
                        if (m_project.DoAddAllFiles || FileTag.AreSupported(file) || PlaylistFactory.IsPlaylistSupported(file))
                            addFile(file, files);
                    }
                }
                else
                {
                    addFile(path, files);
                }
            }
            // When nothing matched, no run starts and the loading panel never appears.
            if (files.Count == 0)
                return;
            // The panel and the locked buttons are set before AddFiles starts; AddFilesFinished
            // undoes them through setAdding(false).
            setAdding(true);
            // The root always ends in exactly one separator, whether or not it had one before.
            m_project.AddFiles(rootPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, files);
        }

        /// <summary>
        /// A playlist adds its entries: as tracks of their own (with their part of the file and
        /// their titles) or, for a project loading unique files, each file once.
        /// </summary>
        private void addFile(string path, List<AddFileInfo> files)
        {
            Peru.Uri uri = Utils.PeruUriFromString(path);
            // A file that is not a supported playlist, or whose playlist fails to load, is added
            // as a plain file.
            PlaylistFile playlist = PlaylistFactory.IsPlaylistSupported(path) ? PlaylistFactory.LoadPlaylist(uri) : null;
            if (playlist == null)
            {
                files.Add(new AddFileInfo(uri));
                return;
            }
            // The playlist and each of its items are disposed as soon as their entries have been
            // read.
            using (playlist)
            {
                for (int i = 0; i < playlist.ItemCount; i++)
                {
                    using (PlaylistItem item = playlist.GetItem(i))
                    {
                        // Entries without a URI are skipped.
                        Peru.Uri itemUri = item?.Uri;
                        if (itemUri == null)
                            continue;
                        if (m_project.HandlePlaylists == PlaylistHandling.LoadUniqueFiles)
                        {
                            // Uniqueness is checked against every file gathered so far in this
                            // call, including plain files and entries from other playlists of the
                            // same batch, by comparing URI strings.
                            if (!files.Any(file => file.OriginalUri == itemUri.ToString()))
                                files.Add(new AddFileInfo(itemUri));
                            continue;
                        }
                        // Otherwise every entry becomes its own track, even when several entries
                        // point to the same file; an entry without album or artist takes the
                        // playlist's album or album artist.
                        files.Add(new AddFileInfo(itemUri)
                        {
                            Title = item.Title,
                            Album = item.Album ?? playlist.Album,
                            Artist = item.Artist ?? playlist.AlbumArtist,
                            SourceStartOffset = item.SourceStartOffset,
                            Duration = item.Duration
                        });
                    }
                }
            }
            log.Info("playlist " + path + " read");
        }

        private void AddFilesButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
            {
                Multiselect = true,
                InitialDirectory = AppInfo.ValueStore?.LoadString(Constants.Registry_Pages_SelectFilesPage_OpenFilePath, "") ?? ""
            };
            if (dialog.ShowDialog(AppInfo.MainWindow) != true)
                return;
            // The folder of the first chosen file is remembered under the same key that the folder
            // dialog uses, so both dialogs open where the user last was.
            AppInfo.ValueStore?.StoreString(Constants.Registry_Pages_SelectFilesPage_OpenFilePath, Path.GetDirectoryName(dialog.FileNames[0]));
            addPaths(dialog.FileNames);
        }

        private void AddFolderButton_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.SelectedPath = AppInfo.ValueStore?.LoadString(Constants.Registry_Pages_SelectFilesPage_OpenFilePath, "") ?? "";
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                AppInfo.ValueStore?.StoreString(Constants.Registry_Pages_SelectFilesPage_OpenFilePath, dialog.SelectedPath);
                addPaths(new[] { dialog.SelectedPath });
            }
        }

        private void TrackListView_OnFileDrop(object sender, TrackListView.FileDropRoutedEventArgs e)
        {
            addPaths(e.DroppedPaths);
        }

        private void CancelAddButton_Click(object sender, RoutedEventArgs e)
        {
            m_project.CancelAddFilesProgress();
        }

        private void TrackListView_OnItemDelete(TrackListViewItem item)
        {
            // Maps the list item back to its track; anything that is not a MusicTrack is ignored.
            MusicTrack track = TrackListView.ItemContainerGenerator.ItemFromContainer(item) as MusicTrack;
            if (track != null)
                m_project.Tracks.Remove(track);
        }

        private void TrackListView_OnItemEdit(TrackListView list, int itemIndex)
        {
            // itemIndex is used directly on the project's Tracks, which works because the list
            // view's ItemsSource is that same collection.
            MusicTrack track = m_project.Tracks[itemIndex];
            EditFileTagsDialog.UpdateTrack(AppInfo.MainWindow, ref track);
        }

        /// <summary>
        /// One selected track gets all its tags edited, several their album-wide tags.
        /// </summary>
        private void EditTagsButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty selection does not open the dialog; it shows a hint instead.
            List<MusicTrack> tracks = TrackListView.SelectedItems.Cast<MusicTrack>().ToList();
            if (tracks.Count == 1)
            {
                MusicTrack track = tracks[0];
                EditFileTagsDialog.UpdateTrack(AppInfo.MainWindow, ref track);
            }
            else if (tracks.Count > 1)
            {
                EditFileTagsDialog.UpdateMultipleTracks(AppInfo.MainWindow, ref tracks);
            }
            else
            {
                showMessage(Lang._("MusicStudio.Pages.SelectFilesPage.Message.NoSelection", "Please select the tracks whose tags you want to edit."));
            }
        }

        private void ShuffleButton_Click(object sender, RoutedEventArgs e)
        {
            Random random = new Random();
            // Each step moves a random track from positions 0..i to position i, and positions
            // above i stay fixed. With three tracks, step 2 picks any of the three to go last, and
            // step 1 picks one of the remaining two to go second. With fewer than two tracks
            // nothing moves.
            for (int i = m_project.Tracks.Count - 1; i > 0; i--)
                m_project.Tracks.Move(random.Next(i + 1), i);
        }

        private void ExtendedSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            ((IExtendedProjectSettings)m_project).ShowExtendedSettingsDialog();
        }
    }
}
