/*
 * Runs the CD-ripping wizard page. On entry it checks that the selected drive holds a disc, starts
 * a background disc-database lookup and shows a blocking progress window. The listener callbacks
 * then apply the result through the Dispatcher: they set the genre, hide the progress window,
 * select the first track and may offer a drag-and-drop cover search. Album text edits and the
 * cover are copied onto the project's tracks, and leaving forward stamps the album data onto
 * checked tracks. CanLeave blocks navigation while a lookup or the progress window is active, and
 * requires a valid year and at least one checked track.
 */
using Ash_Lang2.Interop;

using Common.Interfaces;
using Common.Logging.Interfaces;

using FreeDB.Interop;

using MusicStudio.Classes;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;

using Peru;
using static Peru.Log;
using Peru.ObjectModel;

using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

using static Common.Logging.Classes.LogfileManager;

using Uri = Peru.Uri;


namespace MusicStudio.Controls
{
    /// <summary>
    /// Interaktionslogik für RipAudioCDControl.xaml
    /// </summary>
    public partial class RipAudioCDControl : ShortcutUserControl, ICoverSearchDataProvider, IFreeDBBackgroundWorkerListener
   {
      private static readonly ILog log = Instance.GetCurrentClassLogger();

      // ----------------------------------------------------------------------------
      private FreeDBBackgroundWorker m_FreeDBInfoRetrieveWorker = null;
      // ----------------------------------------------------------------------------
      private long m_lastValidDiscChecksum = 0;
      // ----------------------------------------------------------------------------
      private ProgressWindow m_progressWindow = null;
      // ----------------------------------------------------------------------------

      public RipAudioCDControl()
      {
         InitializeComponent();

         // The XAML binds Artist, AlbumName, Genre and Tracks against the project object, not
         // against this control's own Artist and AlbumName properties.
         DataContext = AppInfo.Project;

         // Lets the player preview any track, whether it is checked for ripping or not.
         player.DoPlayCheckedTracksOnly = false;

         // Lets the track list react when the player switches to another project track.
         player.PlayerChangedProjectTrack += TrackListView.OnPlayerChangedTrack;

         Loaded += RipAudioCDControl_Loaded;
      }

      private void RipAudioCDControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
      {
         // Setup that depends on the project type runs on Loaded rather than in the constructor.
         GenreBox.ItemsSource = AppInfo.GenreList;

         // The cover control queries this page's Artist and AlbumName when it searches for cover
         // art.
         coverImage.CoverSearchDataProvider = this;

         IMusicTracks projectMusicTracksInfo = AppInfo.GetProjectAs<IMusicTracks>();
         // Only projects exposing IMusicTracks get a player project and selection-driven playback;
         // otherwise the list is emptied.
         if (projectMusicTracksInfo != null)
         {
            player.Project = projectMusicTracksInfo;

            TrackListView.SelectionChanged += this.TrackListView_SelectionChanged;
         }
         else
            TrackListView.ItemsSource = null;
      }

      private string sRipAlbumGenre;

      /// <summary>
      /// Set from OnFreeDBFinished with the genre found by the lookup worker.
      /// </summary>
      public string RipAlbumGenre
      {
         get { return sRipAlbumGenre; }
         set
         {
            // The comparison runs before trimming, so " Rock" and "Rock" count as different and
            // both pass; the stored value is the trimmed one.
            if (sRipAlbumGenre == value)
               return;

            sRipAlbumGenre = value;

            if (sRipAlbumGenre != null)
               sRipAlbumGenre = sRipAlbumGenre.Trim();

            // Invoke runs synchronously on the UI thread, so the setter returns only after the
            // genre list, the project genre and the combo box selection are updated. The trimmed
            // value goes in as an argument.
            Dispatcher.Invoke((Action<string>)((string _val) =>
            {
               GenreListHelper.AddGenreIfNotInList(_val);

               IAlbumInformation projectAlbumInformation = AppInfo.GetProjectAs<IAlbumInformation>();
               if (projectAlbumInformation != null)
                  projectAlbumInformation.Genre = _val;

               GenreBox.SelectedItem = _val;
            }),
            sRipAlbumGenre);
         }
      }

      /// <summary>
      /// Opens the tag dialog for title and artist of one project track, chaining to the next track
      /// when the user asks for it.
      /// </summary>
      private void TrackListView_OnItemEdit(TrackListView list, int itemIndex)
      {
         IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();

         // Guards against a missing project and an out-of-range index, such as -1 for no
         // selection.
         if ((project == null) || (itemIndex < 0) || (itemIndex >= project.Tracks.Count))
            return;

         var track = project.Tracks[itemIndex];

         if (track == null)
            return;

         EditFileTagsDialog.EditableTagsEnum fieldsToEdit = EditFileTagsDialog.EditableTagsEnum.FLAG_TrackTitle | EditFileTagsDialog.EditableTagsEnum.FLAG_TrackArtist;

         // Starts true unless this is the last track; the dialog may change it through ref.
         // Example: with 10 tracks, index 8 starts true and index 9 starts false.
         bool bOpenNext = itemIndex < (project.Tracks.Count - 1);

         bool bSaveChanges = EditFileTagsDialog.UpdateTrack(AppInfo.MainWindow, ref track, ref bOpenNext, fieldsToEdit, EditFileTagsDialog.EditableTagsEnum.FLAG_TrackNumber);

         // Only when the user saved and asked for the next track is index+1 edited. BeginInvoke
         // queues it, so the current dialog call unwinds before the next one opens.
         if (bOpenNext && bSaveChanges)
         {
            Dispatcher.BeginInvoke((Action<int>)((_index) =>
            {
               TrackListView_OnItemEdit(TrackListView, _index);
            }), ++itemIndex);
         }
      }

      private void TrackListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         int nTrackIndex = TrackListView.SelectedIndex;

         // SelectedIndex is -1 when nothing is selected; that case leaves the player's track
         // unchanged.
         if (nTrackIndex >= 0 && player != null)
            player.SetProjectTrack(nTrackIndex);
      }

      private void TrackListView_OnItemChecked(int trackListCount)
      {
         updateCheckedTrackOption(trackListCount);
      }

      /// <summary>
      /// Counts checked project tracks and compares the count with the list size the caller passes,
      /// to set the Select All and Deselect All buttons. Example: with 10 items, 3 checked enables
      /// both, 0 checked enables only Select All and 10 checked enables only Deselect All.
      /// </summary>
      private void updateCheckedTrackOption(int trackListCount)
      {
         int trackCheckedCount = 0;

         IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();

         if (project != null)
         {
            foreach (MusicTrack titleMedia in project.Tracks)
            {
               if (titleMedia.IsChecked)
                  trackCheckedCount++;
            }
         }

         // determine whether SelectAll / DeselectAll buttons are enabled or not.
         if (trackCheckedCount > 0 && trackCheckedCount < trackListCount)
         {
            // enable both.
            DeselectAllButton.IsEnabled = true;
            SelectAllButton.IsEnabled = true;
         }
         else if (trackCheckedCount == 0)
         {  // disable DeselectAllButton
            DeselectAllButton.IsEnabled = false;
            SelectAllButton.IsEnabled = true;
         }

         // This check runs after the if/else, so it overrides it when both apply. Example: with an
         // empty list and 0 checked, the result is Deselect All enabled and Select All disabled.
         if (trackCheckedCount == trackListCount)
         {  // disable SelectAllButton
            DeselectAllButton.IsEnabled = true;
            SelectAllButton.IsEnabled = false;
         }
      }

      private void TrackListView_OnItemDoubleClick(TrackListView list, int itemIndex)
      {
         // Plays whatever track the player already holds; the selection change has already loaded
         // the clicked track.
         if (player != null && itemIndex >= 0 && itemIndex < list.Items.Count)
            player.Play();
      }

      /// <summary>
      /// The checks run in a fixed order: an invisible page always allows leaving, and an open
      /// progress window silently refuses. A running lookup refuses with a message. Going back is
      /// then always allowed, while going forward also needs a valid year and a checked track.
      /// </summary>
      public bool CanLeave(bool next)
      {
         if (!IsVisible)
         {
            // Ignore if the page is not visible.
            return true;
         }

         if (m_progressWindow != null)
         {
            // Ignore any action while the progress window is visible, e.g. the user might press the help button on the same screen
            // to show a help screen about the progress action.
            return false;
         }

         if ((m_FreeDBInfoRetrieveWorker != null) && !m_FreeDBInfoRetrieveWorker.HasFinished())
         {
            MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                                              Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                                              Lang._("MusicStudio.Message.WaitUntilProcessFinished.Text", "A background process needs to be completed first. Please wait a few seconds and try again."));
            return false;
         }

         if (!next)
         {
            // back button is pressed. So we dont check anything else.
            return true;
         }

         // user presses next, so we check the year field.
         IAlbumInformation projectAlbumInformation = AppInfo.GetProjectAs<IAlbumInformation>();
         if (projectAlbumInformation != null)
         {
            // An empty year is allowed. A non-empty one must parse as a positive int, so "abc" and
            // "0" are refused and "1999" passes.
            if (!string.IsNullOrEmpty(projectAlbumInformation.Year))
            {
               int year = 0;
               if (!int.TryParse(projectAlbumInformation.Year, out year) || (year <= 0))
               {
                  MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                                                    Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                                                    Lang._("MusicStudio.Message.InvalidTags.Year.Text", "The year contains invalid characters."));
                  return false;
               }
            }
         }

         // and then we check if any track is checked.
         IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
         if (project != null)
         {
            // Returns on the first checked track; the message below shows only when none is
            // checked or the project has no tracks.
            foreach (MusicTrack titleMedia in project.Tracks)
            {
               // if any track is checked, we can proceed to the next page.
               if (titleMedia.IsChecked == true)
                  return true;
            }
         }
         // otherwise inform user that no track is selected.
         MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                                           Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                                           Lang._("MusicStudio.Pages.RipAudioCDPage.Message.NoTrackSelected.Text", "There are no tracks selected."));
         return false;
      }

      /// <summary>
      /// Requires the project's selected source drive to exist and hold a disc, and throws
      /// otherwise.
      /// </summary>
      public void OnEnter()
      {
         AdavDrive drive = (AppInfo.Project as ISelectedSourceDrive).SelectedSourceDrive;

         if (drive == null)
            throw new Exception("Missing source drive");

         if (!drive.HasDisc)
            throw new Exception("Missing source disc");

         InitShortCuts();

         // Blocks until any earlier lookup has stopped, so two workers never report to this
         // listener at once.
         m_FreeDBInfoRetrieveWorker?.Cancel(blocking: true);

         // The new worker gets this page as its listener, so its log entries, disc choice and
         // completion come back through the IFreeDBBackgroundWorkerListener methods below.
         m_FreeDBInfoRetrieveWorker = (new FreeDBBackgroundWorker(drive, this));

         long checksum = m_FreeDBInfoRetrieveWorker.GetDiscChecksum();
         if (m_lastValidDiscChecksum == checksum)
         {
            log.Info("Skip loading CD information");
            return;
         }

         // Remembered so later calls can compare it; the abort handler sets it back to 0.
         m_lastValidDiscChecksum = checksum;

         // Drops the previous disc's cover before loading new information.
         coverImage.CoverArt = null;

         // On a project with a cue sheet we need to close the app without showing a close request message.
         IProject project = AppInfo.GetProjectAs<IProject>();
         if (project != null && project.CloseAppWithoutMessage)
            project.CloseAppWithoutMessage = false;

         // Must be done before reseting the project, because some project dynamically set default values that should be available on FreeDB lookup for example.
         if (AppInfo.Project is IAlbumInformation)
            (AppInfo.Project as IAlbumInformation).Reset();

         // The progress window appears only when Start reports that the lookup began.
         if (m_FreeDBInfoRetrieveWorker.Start())
         {
            ShowProgress(Lang._("MusicStudio.Pages.RipAudioCDPage.ProgressText.LoadDiscInfo", "Loading CD information..."));
         }
      }

      /// <summary>
      /// Going back discards the tracks and cover, so the page starts empty on re-entry. Going
      /// forward keeps them and writes the album fields onto the checked tracks.
      /// </summary>
      public void OnLeave(bool nextPage)
      {
         player.ReleasePlayer();

         RemoveShortCuts();

         // Blocking, so no worker callback can touch the project after the page is left.
         m_FreeDBInfoRetrieveWorker?.Cancel(blocking: true);

         IMusicTracks projectMusicTracksInfo = AppInfo.GetProjectAs<IMusicTracks>();

         if (!nextPage)
         {
            // back was pressed.
            if (projectMusicTracksInfo != null)
            {
               projectMusicTracksInfo.Tracks.Clear();
            }
            coverImage.CoverArt = null;
            // The disc is read again on re-entry.
            m_lastValidDiscChecksum = 0;
         }

         if (nextPage)
         {
            IAlbumInformation projectAlbumInformation = AppInfo.GetProjectAs<IAlbumInformation>();
            if (projectMusicTracksInfo != null && projectAlbumInformation != null)
            {
               // Unchecked tracks keep their own values. The comment text is built from the
               // application name.
               foreach (MusicTrack t in projectMusicTracksInfo.Tracks)
               {
                  if (t.IsChecked)
                  {
                     t.Year = projectAlbumInformation.Year;
                     t.Album = projectAlbumInformation.AlbumName;
                     t.AlbumArtist = projectAlbumInformation.Artist;
                     t.Genre = projectAlbumInformation.Genre;
                     t.Comment = "Ripped by " + Codeman.ApplicationName;
                  }
               }
            }
         }
      }

      #region shortcut service implementation
      protected override void doInitShortCuts()
      {
         // Each gesture is mapped to a command string that doExecuteShortCut handles.
         AddShortCut(new KeyGesture(Key.F2), "EditCurrent", Lang._("MusicStudio.Shortcut.EditCurrentTrack", "Edit the currently selected track."));
         AddShortCut(new KeyGesture(Key.A, ModifierKeys.Control, Lang._("MusicStudio.Shortcut.Key.Ctrl+A", "Ctrl+A")), "SelectAll", Lang._("MusicStudio.Shortcut.SelectAll", "Select all."));
      }

      /// <summary>
      /// Returns true when the command is handled. "EditCurrent" breaks out of the switch to reach
      /// the edit code below, "SelectAll" is handled at once and unknown commands return false.
      /// </summary>
      protected override bool doExecuteShortCut(string sCommand)
      {
         switch (sCommand)
         {
            case "EditCurrent":
               break;

            case "SelectAll":
               // The handler ignores its arguments, so null sender and args are fine here.
               SelectAllButton_Click(null, null);
               return true;

            default:
               return false;
         }

         var idxTrack = TrackListView.SelectedIndex;
         // When SelectedIndex is -1 but SelectedItems is not empty, the index of the first
         // selected item is used instead.
         if (idxTrack < 0 && TrackListView.SelectedItems.Count > 0)
         {
            idxTrack = TrackListView.Items.IndexOf(TrackListView.SelectedItems[0]);
         }

         if (idxTrack >= 0)
         {
            // Deferred so the key event finishes before the modal edit dialog opens.
            Dispatcher.BeginInvoke((Action<int>)((idx) =>
            {
               TrackListView_OnItemEdit(TrackListView, idx);
            }), idxTrack);
         }

         // Reports the key as handled even when no track was selected to edit.
         return true;
      }

      #endregion

      #region FreeDB interface implementation

      /// <summary>
      /// Maps worker log levels onto this class's logger. Example: a null component, the text "x"
      /// and warning level give the warning "FreeDBInfoRetriever: x"; levels not listed are logged
      /// as errors.
      /// </summary>
      void IFreeDBBackgroundWorkerListener.OnFreeDBLogEntry(LogLevel nLogLevel, string sComponent, string sText)
      {
         string message = sComponent;
         if (message == null || message.Length == 0)
            message = "FreeDBInfoRetriever";

         message += ": " + sText;

         switch (nLogLevel)
         {
            case LogLevel.LOGLEVEL_DEBUG: log.Debug(message); break;
            case LogLevel.LOGLEVEL_INFO: log.Info(message); break;
            case LogLevel.LOGLEVEL_WARNING: log.Warning(message); break;
            default:
               log.Error(message);
               break;
         }
      }

      /// <summary>
      /// A genre is taken only when the lookup succeeded and produced at least one track. The
      /// progress window is hidden in every case.
      /// </summary>
      void IFreeDBBackgroundWorkerListener.OnFreeDBFinished(Exception error)
      {
         if (m_FreeDBInfoRetrieveWorker != null && error == null)
         {
            IMusicTracks projectMusicTracksInfo = AppInfo.Project as IMusicTracks;

            if (projectMusicTracksInfo != null
               && projectMusicTracksInfo.Tracks != null
               && projectMusicTracksInfo.Tracks.Count > 0)
            {
               RipAlbumGenre = m_FreeDBInfoRetrieveWorker.RipAlbumGenre;
            }
         }

         // Hide the progress
         HideProgress();

         // The success flag goes in as an argument because the worker field is set to null below,
         // before this queued action runs.
         Dispatcher.BeginInvoke((Action<bool>)((bool bSucceeded) =>
         {
            if (bSucceeded)
            {
               startDragDropCoverSearch();
            }

            updateCheckedTrackOption(TrackListView.Items.Count);

            // Selects and loads the first track only when the list has items and nothing is
            // selected yet.
            if (TrackListView.Items.Count > 0 && TrackListView.SelectedIndex < 0)
            {
               TrackListView.SelectedIndex = 0; //Select the first item

               var idx = TrackListView.SelectedIndex;

               if (idx >= 0 && player != null)
                  player.SetProjectTrack(idx);
            }
         }), error == null);

         // Cleared so CanLeave and the abort handler no longer see a running lookup.
         m_FreeDBInfoRetrieveWorker = null;
      }

      /// <summary>
      /// Called when several discs match. The selection dialog runs synchronously on the UI thread
      /// and the chosen disc goes back to the worker, or null when the dialog is not confirmed.
      /// </summary>
      FreeDBDiscDesc IFreeDBBackgroundWorkerListener.OnFreeDBFoundSeveralDiscs(List<FreeDBDiscDesc> foundDiscs)
      {
         return (FreeDBDiscDesc)Dispatcher.Invoke((Func<List<FreeDBDiscDesc>, FreeDBDiscDesc>)((List<FreeDBDiscDesc> _foundDiscs) =>
         {
            FreeDBDiscDesc selectedFreeDBDiscDesc = null;
            DiscSelectionDialog dialog = (new DiscSelectionDialog(AppInfo.MainWindow, _foundDiscs));
            if (dialog.HandleShowModal())
               selectedFreeDBDiscDesc = _foundDiscs[dialog.SelectedAlbumId];
            dialog = null;
            return selectedFreeDBDiscDesc;
         }), foundDiscs);
      }

      #endregion

      /// <summary>
      /// Starts a drag-drop cover search.
      /// </summary>
      private void startDragDropCoverSearch()
      {
         // First check if dragdropcover search is enabled.
         if (!AppInfo.Features.HasDragAndDropCoverSearch)
            return;

         // The search needs both album information and tracks; either missing ends it silently.
         IAlbumInformation projectAlbumInformation = AppInfo.GetProjectAs<IAlbumInformation>();
         IMusicTracks projectMusicTracksInfo = AppInfo.Project as IMusicTracks;
         if (projectAlbumInformation == null || projectMusicTracksInfo == null)
            return;

         // Brings the main window forward before the modal search dialog opens.
         AppInfo.MainWindow.Activate();
         AppInfo.MainWindow.Focus();

         // Set search parameters.
         var searchParameters = "";
         // The query is "Artist AlbumName", trimmed. Example: a null artist and album "X" give "
         // X", which trims to "X".
         if (projectAlbumInformation.Artist != null)
            searchParameters = searchParameters + projectAlbumInformation.Artist;
         if (projectAlbumInformation.AlbumName != null)
            searchParameters = searchParameters + " " + projectAlbumInformation.AlbumName;
         searchParameters = searchParameters.Trim();

         var dialog = new DragDropCoverSearchDialog(AppInfo.MainWindow, searchParameters);
         // Cancelling does nothing. Confirming without a chosen image shows a message, and any
         // other confirmed result loads the cover.
         if (dialog.HandleShowModal())
         {
            string selectedUriString = dialog.CoverUriString;
            if (selectedUriString == null)
            {
               MusicStudioMessagebox.ShowMessage(MusicStudio.Classes.Utils.FindAnchestor<System.Windows.Window>(this, bUseVisualTreeHelper: false),
                                                 Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                                                 Lang._("MusicStudio.Controls.CoverImageControl.Message.ErrorLoadingCoverImage.NoFileSelected",
                                                 "Could not set cover artwork. Please try again and select a valid image file."));
               return;
            }
            updateTrackCoverArtwork(selectedUriString);
            return;
         }
      }

      /// <summary>
      /// Turns the chosen URI string into a cover object and shows it only if it loaded OK. Any
      /// exception is logged and swallowed, so a bad URI leaves the current cover unchanged.
      /// </summary>
      private void updateTrackCoverArtwork(string coverUri)
      {
         Uri coverPeruUri = null;
         try
         {
            coverPeruUri = MusicStudio.Classes.Utils.PeruUriFromString(coverUri);
            if (!BaseObject.IsNullOrNull(coverPeruUri))
            {
               var coverCoverArtWork = new TrackCoverArtWork(coverPeruUri);
               coverPeruUri.Dispose();
               if (coverCoverArtWork != null && coverCoverArtWork.IsOk)
               {
                  // Assigns directly on the UI thread; otherwise it queues the assignment through
                  // the Dispatcher.
                  if (Dispatcher.CheckAccess())
                     coverImage.CoverArt = coverCoverArtWork;
                  else
                  {
                     Dispatcher.BeginInvoke((Action<TrackCoverArtWork>)((cover) =>
                     {
                        coverImage.CoverArt = cover;
                     }), coverCoverArtWork);
                  }
               }
            }
         }
         catch (Exception e)
         {
            log.Info("Error on setting cover image from album info:");
            log.Exception(e);
         }
         finally
         {
            // Runs on every path, including after an exception thrown before the local dispose
            // above.
            if (!BaseObject.IsNullOrNull(coverPeruUri))
               coverPeruUri.Dispose();
            coverPeruUri = null;
         }
      }

      /// <summary>
      /// Handles the Click event of the SelectAllButton control.
      /// This method set CheckTrack option of each track to true.
      /// </summary>
      private void SelectAllButton_Click(object sender, EventArgs e)
      {
         // Every item is cast to MusicTrack with as. The button states are set directly rather
         // than recounted.
         for (int i = 0; i < TrackListView.Items.Count; i++)
         {
            (TrackListView.Items[i] as MusicTrack).IsChecked = true;
         }
         this.DeselectAllButton.IsEnabled = true;
         this.SelectAllButton.IsEnabled = false;
      }

      /// <summary>
      /// Handles the Click event of the DeselectAllButton control.
      /// This method cause CheckTrack option of each track to false.
      /// </summary>
      private void DeselectAllButton_Click(object sender, EventArgs e)
      {
         // Mirror of SelectAllButton_Click.
         for (int i = 0; i < TrackListView.Items.Count; i++)
         {
            (TrackListView.Items[i] as MusicTrack).IsChecked = false;
         }
         this.DeselectAllButton.IsEnabled = false;
         this.SelectAllButton.IsEnabled = true;
      }

      #region FreeDB helper functions and implementation

      /// <summary>
      /// Only one progress window can exist. While m_progressWindow is set, CanLeave refuses
      /// navigation, and next, previous, help and home stay disabled until HideProgress restores
      /// them.
      /// </summary>
      private void ShowProgress(string text)
      {
         if (m_progressWindow != null)
            return;

         AppInfo.Wizard.NavigationControl.NextButtonEnabled = false;
         AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = false;
         AppInfo.IsHelpButtonEnabled = false;
         AppInfo.IsHomeButtonEnabled = false;

         m_progressWindow = new ProgressWindow(AppInfo.MainWindow);
         m_progressWindow.IsIndeterminate = true;
         m_progressWindow.Text = text;
         // Lets the user cancel the lookup from the progress window.
         m_progressWindow.AbortClick += m_progressWindow_AbortClick;

         m_progressWindow.CenterOnParent(AppInfo.MainWindow);
         m_progressWindow.ShowWindow();
         AppInfo.MainWindow.BlurBackground();
      }

      private void m_progressWindow_AbortClick(object sender, EventArgs e)
      {
         // Ignored when no lookup exists or a cancel is already pending, so repeated clicks don't
         // cancel twice.
         if (m_FreeDBInfoRetrieveWorker == null || m_FreeDBInfoRetrieveWorker.CancellationPending)
            return;

         if (m_progressWindow != null)
         {
            // disable clicking the button multiple time.
            m_progressWindow.HasHoverEffect = false;

            m_progressWindow.Text = Lang._("MusicStudio.Pages.RipAudioCDPage.ProgressText.AbortingPleaseWait", "Aborting. Please wait...");
         }

         // Non-blocking, so the UI thread isn't held while the worker stops.
         m_FreeDBInfoRetrieveWorker.Cancel(blocking: false);
         // Clears the remembered disc checksum after an abort.
         m_lastValidDiscChecksum = 0;
      }

      /// <summary>
      /// Runs synchronously on the UI thread. It undoes everything ShowProgress changed and clears
      /// the field, so CanLeave allows leaving and ShowProgress can open a new window.
      /// </summary>
      private void HideProgress()
      {
         if (m_progressWindow == null)
            return;

         Dispatcher.Invoke(() =>
         {
            m_progressWindow.HideWindow();
            AppInfo.MainWindow.RevertBackground();
            AppInfo.Wizard.NavigationControl.NextButtonEnabled = true;
            AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = true;
            AppInfo.IsHelpButtonEnabled = true;
            AppInfo.IsHomeButtonEnabled = true;

            m_progressWindow = null;
         });
      }
      #endregion

      /// <summary>
      /// Copies the control's current cover to every project track, checked or not. A cover that
      /// isn't OK is stored as null.
      /// </summary>
      private void coverImage_CoverChanged(object sender, EventArgs e)
      {
         CoverImageControl coverImageControl = sender as CoverImageControl;
         if (coverImageControl == null)
            return;

         TrackCoverArtWork coverArtWork = coverImageControl.CoverArt;
         if (coverArtWork != null && !coverArtWork.IsOk)
            coverArtWork = null;

         IMusicTracks projectMusicTracksInfo = AppInfo.GetProjectAs<IMusicTracks>();
         if (projectMusicTracksInfo == null)
            return;

         foreach (MusicTrack t in projectMusicTracksInfo.Tracks)
            t.FrontCover = coverArtWork;
      }

      /// <summary>
      /// Returns "" when the project has no album information; otherwise it returns the project's
      /// value, which may be null.
      /// </summary>
      public string Artist
      {
         get
         {
            IAlbumInformation albumInfo = AppInfo.GetProjectAs<IAlbumInformation>();
            if (albumInfo == null)
               return "";

            return albumInfo.Artist;
         }
      }

      public string AlbumName
      {
         get
         {
            IAlbumInformation albumInfo = AppInfo.GetProjectAs<IAlbumInformation>();
            if (albumInfo == null)
               return "";

            return albumInfo.AlbumName;
         }
      }

      /// <summary>
      /// Copies the album artist onto every project track and raises each track's change
      /// notification.
      /// </summary>
      private void ArtistTextBox_TextChanged(object sender, TextChangedEventArgs e)
      {
         IMusicTracks projectMusicTracksInfo = AppInfo.GetProjectAs<IMusicTracks>();
         if (projectMusicTracksInfo == null)
            return;

         string value = this.Artist;

         foreach (MusicTrack track in projectMusicTracksInfo.Tracks)
         {
            track.AlbumArtist = value;
            track.FireItSelfChanged();
         }
      }

      /// <summary>
      /// Copies the album name onto every project track and raises each track's change
      /// notification.
      /// </summary>
      private void AlbumNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
      {
         IMusicTracks projectMusicTracksInfo = AppInfo.GetProjectAs<IMusicTracks>();
         if (projectMusicTracksInfo == null)
            return;

         string value = this.AlbumName;

         foreach (MusicTrack track in projectMusicTracksInfo.Tracks)
         {
            track.Album = value;
            track.FireItSelfChanged();
         }
      }

      private void GenreBox_PreviewKeyDown(object sender, KeyEventArgs e)
      {
         // Only Delete is acted on, and only for items whose container is highlighted; other keys
         // pass through unchanged.
         if (e.Key == Key.Delete)
         {
            foreach (var item in GenreBox.Items)
            {
               var comboBoxItem = GenreBox.ItemContainerGenerator.ContainerFromItem(item) as ComboBoxItem;
               if (comboBoxItem != null && comboBoxItem.IsHighlighted)
               {
                  GenreListHelper.DeleteGenreIfUserDefined(item as string);
                  // Deleting changed the list, so the loop ends; handling the key keeps the text.
                  e.Handled = true;
                  return;
               }
            }
         }
      }

      private void ExtendedSettingsButton_Click(object sender, EventArgs e)
      {
         IExtendedProjectSettings projectExtendedSettings = AppInfo.GetProjectAs<IExtendedProjectSettings>();
         // Opens the dialog only for projects that support extended settings and report having
         // them.
         if (projectExtendedSettings != null && projectExtendedSettings.HasExtendedSettings)
            projectExtendedSettings.ShowExtendedSettingsDialog();
      }

      /// <summary>
      /// Applies the three reset options from the dialog independently. A project of the wrong type
      /// logs a warning and returns early, which also skips the options after it.
      /// </summary>
      private void ResetInformationButton_Click(object sender, System.Windows.RoutedEventArgs e)
      {
         RipAudioCdResetInfoDialog dialog = new RipAudioCdResetInfoDialog(AppInfo.MainWindow);
         if (dialog.HandleShowModal())
         {
            if (dialog.ResetCdInformation)
            {
               IAlbumInformation albumInformation = AppInfo.GetProjectAs<IAlbumInformation>();
               if (albumInformation == null)
               {
                  log.Warning("Cannot reset disc information, because of an invalid project type.");
                  return;
               }

               albumInformation.Artist = "";
               albumInformation.AlbumName = "";
               albumInformation.Genre = "";
               albumInformation.Year = "";
            }

            if (dialog.ResetCoverImage)
            {
               coverImage.CoverArt = null;
            }

            if (dialog.ResetSelectedTracks)
            {
               IMusicTracks musicTracks = AppInfo.GetProjectAs<IMusicTracks>();
               if (musicTracks == null)
               {
                  log.Warning("Cannot reset track information, because of an invalid project type.");
                  return;
               }

               // Only checked tracks are reset. Each gets its list position plus one as its number
               // and a title built from the localized template, with %TRACKNUMBER% replaced by
               // TrackNumber or by nothing when that is null.
               for (int nIndex = 0; nIndex < musicTracks.Tracks.Count; nIndex++)
               {
                  MusicTrack track = musicTracks.Tracks[nIndex];
                  if (track != null && track.IsChecked)
                  {
                     track.SetTrackNumber(nIndex + 1);
                     track.Title = Lang._("MusicStudio.RipAudioCDPage.Title", "Title %TRACKNUMBER%").Replace("%TRACKNUMBER%", track.TrackNumber ?? "");
                     track.Album = "";
                     track.Artist = "";
                     track.FireItSelfChanged();
                  }
               }
            }
         }
      }
   }
}
