/*
 * Code-behind for a wizard page that hosts a multi-row track editor, its toolbar, a player and a
 * fading description box. Files reach the editor in three ways: the open dialog, drag and drop, or
 * a saved project. Each path shows a modal progress window and loads on a background worker. Its
 * completion handler then adds the tracks on the UI thread, records an undo point and calls
 * updateEditTracksPageMenuItemDataContext. Every edit ends in that method: it recomputes which
 * commands are enabled and rebuilds the player's audio source from the current tracks. One worker
 * field and the abort and shutdown flags link a running load to the progress window and to main
 * window closing.
 */
using MusicStudio.Classes;
using MusicStudio.Classes.Editor;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;

namespace MusicStudio.Pages.Editor
{
    public partial class EditTracksPage : WizardPage
    {
        /// <summary>
        /// One logger shared by all instances of the page; it records file names on load, worker
        /// completion and caught exceptions.
        /// </summary>
        private static readonly Common.Logging.Interfaces.ILog log =
    Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Set when the main window tried to close during a background load; both completion
        /// handlers then shut the application down once the worker has finished.
        /// </summary>
        private bool shutDown = false;

        /// <summary>
        /// Chosen once in the constructor. NormalEditorMode allows several rows and project files.
        /// Any other value switches to single-row extraction mode and hides the project and insert
        /// buttons.
        /// </summary>
        public enum DialogModeEnum
        {
            Undefined, NormalEditorMode, Video2AudioMode
        }
        /// <summary>
        /// Single instance created in the constructor and shared as DataContext by the toolbar
        /// buttons and the cursor text box. Their IsEnabled and Text bindings follow its
        /// properties.
        /// </summary>
        private EditTracksPage.EditTracksPageMenuItemDataContext m_menuItemDataContext;

        /// <summary>
        /// Binding source for the toolbar's enabled states. Each setter raises PropertyChanged
        /// through the inherited OnPropertyChanged, so a bound button re-enables at once, even when
        /// the value is unchanged. Undo, redo and the cursor timestamp come from the base class and
        /// are set in the same update pass.
        /// </summary>
        private class EditTracksPageMenuItemDataContext : MusicStudio.Classes.Editor.EditTracksPageContextBase
        {
            private bool m_bSelectionRangeEnabled = false;
            private bool m_bSinglePointRangeEnabled = false;
            private bool m_bPasteEnabled = false;

            public bool IsSelectionRangeEnabled
            {
                get
                {
                    return this.m_bSelectionRangeEnabled;
                }
                set
                {
                    this.m_bSelectionRangeEnabled = value;
                    this.OnPropertyChanged("IsSelectionRangeEnabled");
                }
            }

            public bool IsSinglePointRangeEnabled
            {
                get
                {
                    return this.m_bSinglePointRangeEnabled;
                }
                set
                {
                    this.m_bSinglePointRangeEnabled = value;
                    this.OnPropertyChanged("IsSinglePointRangeEnabled");
                }
            }

            public bool IsPasteEnabled
            {
                get
                {
                    return this.m_bPasteEnabled;
                }
                set
                {
                    this.m_bPasteEnabled = value;
                    this.OnPropertyChanged("IsPasteEnabled");
                }
            }
        }
        /// <summary>
        /// Holds the running loader while a file or project load is in progress and is reset to
        /// null in both completion handlers. MainWindow_Closing uses a non-null value to decide
        /// that a close must wait.
        /// </summary>
        private Common.AshBackgroundWorker m_loadItemsBackgroundWorker=null;
        /// <summary>
        /// Polled by the workers, through the progress callback or directly in DoWork, to stop a
        /// load after the user clicks the progress window. showProgress resets it to false for
        /// every new load.
        /// </summary>
        private bool m_bAborted = false;
        /// <summary>
        /// Project file passed to the constructor. OnEntered opens it the first time the page is
        /// shown and then clears it, so it loads only once.
        /// </summary>
        private string m_sAutoOpenPrj = null;
        private DialogModeEnum m_dialogMode;
        /// <summary>
        /// Kept as a field so that OnLeave removes the same delegate instance that OnEntered added
        /// to MainWindowClosing.
        /// </summary>
        private CancelEventHandler mainWindowClosing;

        public EditTracksPage(DialogModeEnum dialogMode, string sAutoLoadProjectFile)
        {
            this.InitializeComponent();
            // Links the editor to the tool control in row 2; TrackTools raises
            // TrackToolFunctionPerformed back to this page after each tool action.
            this.TracksEditor.Control.SetExternalTrackToolControl(this.TrackTools);
            this.HelpTopic = Constants.HelpTopic_EditTracksPage;

            // Only NormalEditorMode gets the editing title; Undefined falls into the extraction
            // title, as does Video2AudioMode.
            if (dialogMode == DialogModeEnum.NormalEditorMode)
                this.PageTitle = Ash_Lang2.Interop.Lang._("MusicStudio.Editor.EditTracksPage.Title.EditFiles", "Edit your audio files");
            else
                this.PageTitle = Ash_Lang2.Interop.Lang._("MusicStudio.Editor.EditTracksPage.Title.Video2Music", "Extract audio from your video files");

            // Created once here so OnEntered and OnLeave can add and remove the same handler on
            // every visit to the page.
            this.mainWindowClosing = new CancelEventHandler(this.MainWindow_Closing);
            m_dialogMode = dialogMode;

            // Create a new context for the text box and set the data context.
            this.m_menuItemDataContext =
    new MusicStudio.Pages.Editor.EditTracksPage.EditTracksPageMenuItemDataContext();
            // Starts with range commands disabled; the call at the end of the constructor computes
            // the real states once the editor exists.
            this.m_menuItemDataContext.IsSelectionRangeEnabled = false;
            this.SetCursorText.DataContext = this.m_menuItemDataContext;

            // Drag and drop needs AllowDrop on the editor itself, otherwise TracksEditor_Drop
            // never fires.
            this.TracksEditor.AllowDrop = true;
            this.TracksEditor.Drop += new System.Windows.DragEventHandler(this.TracksEditor_Drop);

            // Edit toolbar button bindings
            this.UndoButton.DataContext = this.m_menuItemDataContext;
            // Without its DataContext a button's IsEnabled binding finds no source, and the button
            // stays enabled no matter what the editor state is.
            this.RedoButton.DataContext = this.m_menuItemDataContext;
            this.CopyButton.DataContext = this.m_menuItemDataContext;
            this.CutButton.DataContext = this.m_menuItemDataContext;
            this.PasteButton.DataContext = this.m_menuItemDataContext;
            this.PerformFadeInOutButton.DataContext = this.m_menuItemDataContext;
            this.ReplaceWithSilenceButton.DataContext = this.m_menuItemDataContext;
            this.ChangeVolumeButton.DataContext = this.m_menuItemDataContext;
            this.DeleteButton.DataContext = this.m_menuItemDataContext;

            // Starts with the description box faded out; updateVideo2MusicDescriptionLabel fades
            // it in again in extraction mode when no track is loaded.
            this.BeginStoryboard((Storyboard)this.Resources["fadeOutDescriptionBox"]);

            // The player starts without a source; updateAudioSource assigns one whenever the menu
            // state is recomputed.
            this.Player.AudioSource = null;
            this.Player.DoAllowTracklistNavigation = false;
            this.Player.SetTitleAndAlbumVisibility(false);
            this.Player.SetTitleAndAlbum(null, null);
            // Position events move the editor's player marker, and the play click sets the start
            // offset from the selection.
            this.Player.PlayerPosition += new MusicStudio.Controls.Player.PlayerPositionHandler(this.Player_PlayerPosition);
            this.Player.PlayButtonClick += new MusicStudio.Controls.Player.PlayerButtonClickHandler(this.Player_PlayButtonClick);

            // Only selection-range changes are acted on, see TracksEditor_PropertyChanged.
            this.TracksEditor.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.TracksEditor_PropertyChanged);

            this.TracksEditor.Control.OnlySingleRow = false;
            
            this.TrackTools.TrackToolFunctionPerformed += new System.EventHandler(TrackTools_TrackToolFunctionPerformed);

            // Extraction mode works on one row with no project files. The description box becomes
            // a clickable prompt that opens the file dialog.
            if (m_dialogMode != DialogModeEnum.NormalEditorMode)
            {
                this.TracksEditor.Control.OnlySingleRow = true;
                this.OpenProjectButton.Visibility = Visibility.Hidden;
                this.SaveProjectButton.Visibility = Visibility.Hidden;
                this.InsertFileButton.Visibility = Visibility.Hidden;
                this.Video2MusicPanel.Visibility = Visibility.Visible;
                this.TrackTools.Visibility = Visibility.Hidden;

                this.DescriptionBox.Cursor = System.Windows.Input.Cursors.Hand;
                this.DescriptionBox.MouseDown += new System.Windows.Input.MouseButtonEventHandler(DescriptionBox_MouseDown);

                this.updateVideo2MusicDescriptionLabel();
            }
            else
                this.Video2MusicPanel.Visibility = Visibility.Hidden;

            this.m_sAutoOpenPrj = sAutoLoadProjectFile;

            // Must run after all handlers and bindings are set, so the first enabled states and
            // the first audio source reflect the empty editor.
            this.updateEditTracksPageMenuItemDataContext();
        }

        /// <summary>
        /// The tool action may have changed tracks or selection, so the menu state is recomputed
        /// and the editor redrawn. BeginInvoke queues this on the page's dispatcher instead of
        /// running it inside the raising call.
        /// </summary>
        private void TrackTools_TrackToolFunctionPerformed(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.updateEditTracksPageMenuItemDataContext();
                this.TracksEditor.EditorControl.InvalidateVisual();
                this.TracksEditor.EditorControl.UpdateLayout();
            }));
        }

        ~EditTracksPage()
        {

        }

        /// <summary>
        /// Drop handler for files dragged onto the editor. When tracks already exist, the files are
        /// inserted at the timestamp under the mouse; into an empty editor they always go at 0.
        /// </summary>
        private void TracksEditor_Drop(object sender, DragEventArgs e)
        {
            // Ist das Objekt das ich abfragen will vorhanden.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Marks the drop as handled once a file list is present, so the drop is not
                // processed again further along the route.
                e.Handled = true;
                // Die Objekte die Verschoben wurden holen.
                String[] files = e.Data.GetData(DataFormats.FileDrop) as String[];

                // A file drop with no usable names does nothing, and no progress window is opened.
                if (files == null || files.Length == 0)
                    return;

                // sFolder takes the parent folder of the first file that has one, and the loop
                // then skips the lookup for the rest.
                string sFolder = string.Empty;
                var tracks = new System.Collections.Generic.List<string>();
                foreach (var sFile in files)
                {
                    log.Info("CutRoomPage.openFile - Add to load: " + sFile);
                    tracks.Add(sFile);

                    if (!string.IsNullOrWhiteSpace(sFolder))
                        continue;
                    Peru.Uri uri = Peru.Pathes.NativePathToUri(sFile);
                    if (uri.ParentFolderURI == null)
                        continue;
                    sFolder = uri.ParentFolderURI.ToString();
                }

                double dropTime = 0;
                // With no tracks the mouse position has no timeline to map to, so 0 is kept.
                if (TracksEditor.TrackManager.TrackCount() > 0)
                {
                    var pntMousePosition = e.GetPosition(TracksEditor);
                    dropTime = this.TracksEditor.Control.PointToTimeStamp(pntMousePosition);
                }

                // Fade durations are 0 for dropped files; the worker completion handler places the
                // tracks at dropTime.
                loadTrack(tracks, dropTime, 0, 0);
            }
        }

        /// <summary>
        /// Playback always begins at the start of the current selection, and true is returned in
        /// every case.
        /// </summary>
        private bool Player_PlayButtonClick(MusicStudio.Controls.Player sender)
        {
            this.Player.PlayStartOffset = this.TracksEditor.Control.SelectionRange.From;
            return true;
        }
        /// <summary>
        /// Only sets the flag. The load workers see it on their next progress callback or
        /// cancellation check.
        /// </summary>
        private void m_progressWindow_AbortClick(object sender, EventArgs e)
        {
            this.m_bAborted = true;
        }

        #region main window connection
        /// <summary>
        /// While a load is running, the close is cancelled and the worker is asked to stop. The
        /// completion handler then sees shutDown and calls Application.Shutdown, so the application
        /// closes only after the worker has ended. With no worker the close goes ahead unchanged.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (m_loadItemsBackgroundWorker == null)
                return;

            e.Cancel = true;
            shutDown = true;
            m_bAborted = true;
            if (m_loadItemsBackgroundWorker != null)
                m_loadItemsBackgroundWorker.CancelAsync();
        }
        #endregion

        private void DescriptionBox_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.openFile();
        }

        private string Video2MusicOpenVideoText
        {
            get
            {
                return Ash_Lang2.Interop.Lang._("MusicStudio.Pages.Editor.EditTracksPage.Video2MusicDescription", "Click here to open a video file");
            }
        }

        /// <summary>
        /// Only acts outside NormalEditorMode: shows the open-file prompt while the editor is empty
        /// and fades it out once a track exists, so the click target disappears with it.
        /// </summary>
        private void updateVideo2MusicDescriptionLabel()
        {
            if (m_dialogMode != DialogModeEnum.NormalEditorMode)
            {
                if (this.TracksEditor.TrackManager.TrackCount() == 0)
                    this.showToolTop(Video2MusicOpenVideoText, true);
                else
                    this.showToolTop(Video2MusicOpenVideoText, false);
            }
        }

        /// <summary>
        /// Runs for each player position report. The marker is updated when the player is stopped
        /// or the position differs from the marker; IsDoubleEqual with double.Epsilon makes this
        /// close to an exact comparison. Playback is stopped when the marker reaches the selection
        /// end, except while paused.
        /// </summary>
        private void Player_PlayerPosition(MusicStudio.Controls.Player sender, double fCurrentPosition, double fDuration)
        {
            MusicStudio.Interop.Player.PlayerState playerState = this.Player.LastEventPlayerState;
            if (playerState == MusicStudio.Interop.Player.PlayerState.Stop ||
                    !MusicStudio.Classes.Utils.IsDoubleEqual(this.TracksEditor.Control.PlayerMarker, fCurrentPosition, double.Epsilon))
            {
                this.TracksEditor.Control.PlayerMarker = fCurrentPosition;
                if ((playerState != MusicStudio.Interop.Player.PlayerState.Pause) &&
                    (this.TracksEditor.Control.PlayerMarkerReachedSelectionEnd() == true))
                {
                    this.Player.Stop();
                }
            }
        }

        /// <summary>
        /// Serialises the current track list to XML and hands it to a new AudioSource. Stop and
        /// assignment happen under AppInfo.PlayerLock, which OnLeave also takes, so the player
        /// never runs while its source is being swapped. Every call stops playback, and it always
        /// returns true.
        /// </summary>
        private bool updateAudioSource()
        {
            List<Track> tracks = this.TracksEditor.TrackManager.CreateTrackList(false);
            Range playedRange = this.TracksEditor.Control.SelectionRange;
            var audioSource = new MusicStudio.Interop.Classes.AudioSource(TrackXmlWriter.createXmlFromTracklist(tracks), 44100, 2, 2);
            lock (AppInfo.PlayerLock)
            {
                this.Player.Stop();
                this.Player.AudioSource = audioSource;
            }

            return true;
        }

        /// <summary>
        /// Only selection-range changes trigger a menu update, and it is queued on the dispatcher
        /// rather than run inside the editor's notification.
        /// </summary>
        private void TracksEditor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(EditTracksEditor.SelectionRangePropertyName))
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.updateEditTracksPageMenuItemDataContext();
                }));
            }
        }

        /// <summary>
        /// Central refresh after any change. It derives every toolbar state from the editor and
        /// track manager and then rebuilds the audio source. In extraction mode with no tracks,
        /// bAllowed is false and all bound commands turn off.
        /// </summary>
        private void updateEditTracksPageMenuItemDataContext()
        {
            this.updateVideo2MusicDescriptionLabel();
            bool bTrackSelected = (this.TracksEditor.Control.SelectedTrack != null);
            bool bAllowed = true;
            int trackCount = this.TracksEditor.TrackManager.TrackCount();
            if (this.m_dialogMode == DialogModeEnum.Video2AudioMode && trackCount == 0)
                bAllowed = false;

            // In extraction mode there is one row and tracks are not selected by hand, so the mere
            // existence of a track counts as a selection.
            if (this.m_dialogMode == DialogModeEnum.Video2AudioMode)
            {
                bTrackSelected = trackCount > 0;
            }

            this.m_menuItemDataContext.IsRedoEnabled = this.TracksEditor.TrackManager.CanDoRedo && bAllowed;
            this.m_menuItemDataContext.IsUndoEnabled = this.TracksEditor.TrackManager.CanDoUndo && bAllowed;
            // Range commands need a real range (not a point), a selected track and exactly one
            // selected row. Example: a 5 to 12 s range across two rows leaves copy, cut, fade,
            // volume and silence disabled.
            this.m_menuItemDataContext.IsSelectionRangeEnabled = !this.TracksEditor.Control.SelectionRange.IsPoint && bAllowed && bTrackSelected && this.TracksEditor.Control.SelectedRows.Count == 1;
            this.m_menuItemDataContext.IsSinglePointRangeEnabled = this.TracksEditor.Control.SelectionRange.IsPoint && bAllowed;
            this.m_menuItemDataContext.IsPasteEnabled = this.TracksEditor.CanPaste && bAllowed;
            this.m_menuItemDataContext.CursorTimestamp = this.TracksEditor.Control.SelectionRange.From;

            // Cursor entry and zoom need a timeline, so they are enabled only when at least one
            // track exists.
            bool bEnable = trackCount > 0 ? true : false;
            this.SetCursorText.IsEnabled = bEnable;
            this.ZoomInButton.IsEnabled = bEnable;
            this.ZoomOutButton.IsEnabled = bEnable;

            // Also stops playback, since updateAudioSource always stops the player before swapping
            // the source.
            updateAudioSource();
        }

        /// <summary>
        /// Reverses showProgress: hides the window, removes the blur and re-enables wizard
        /// navigation, help and home. Does nothing if no window is shown.
        /// </summary>
        private void hideProgress()
        {
            if (this.m_progressWindow == null)
                return;

            this.m_progressWindow.HideWindow();
            AppInfo.MainWindow.RevertBackground();

            AppInfo.Wizard.NavigationControl.NextButtonEnabled = true;
            AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = true;
            AppInfo.IsHelpButtonEnabled = true;
            AppInfo.IsHomeButtonEnabled = true;

            // Clearing the field lets the next showProgress blur the background again.
            this.m_progressWindow = null;
        }

        private MusicStudio.Dialogs.ProgressWindow m_progressWindow = null;
        /// <summary>
        /// Opens the modal progress window and locks wizard navigation, help and home until
        /// hideProgress. If a window is already shown it is hidden and replaced, and the blur is
        /// not applied a second time. Resets m_bAborted so an earlier abort does not cancel this
        /// load.
        /// </summary>
        private void showProgress()
        {
            bool bBlurBackground = true;
            if (this.m_progressWindow != null)
            {
                bBlurBackground = false;
                this.m_progressWindow.HideWindow();
            }

            this.m_progressWindow = new MusicStudio.Dialogs.ProgressWindow(AppInfo.MainWindow);

            AppInfo.Wizard.NavigationControl.NextButtonEnabled = false;
            AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = false;
            AppInfo.IsHelpButtonEnabled = false;
            AppInfo.IsHomeButtonEnabled = false;

            this.m_progressWindow.IsIndeterminate = false;
            this.m_progressWindow.Text = Ash_Lang2.Interop.Lang._("MusicStudio.Pages.Editor.ProgressWindow.Abortlabel", "Click here to abort");
            this.m_progressWindow.AbortClick += new EventHandler(m_progressWindow_AbortClick);
            this.m_progressWindow.CenterOnParent(AppInfo.MainWindow);
            this.m_progressWindow.ShowWindow();

            // Blur only on the first window, because the background is still blurred when an
            // existing window is replaced.
            if (bBlurBackground)
                AppInfo.MainWindow.BlurBackground();

            this.m_bAborted = false;
        }

        /// <summary>
        /// Starts an asynchronous load of the given file paths. Progress goes to
        /// worker_loadItemsBackgroundProgress, and the result goes to
        /// worker_loadItemsBackgroundCompleted, which places the tracks at fInsertPosition.
        /// </summary>
        private void loadTrack(System.Collections.Generic.List<string> tracks, double fInsertPosition, double fFadeInDuration, double fFadeOutDuration)
        {
            this.showProgress();
            LoadItemsBackgroundWorker workerReal = new LoadItemsBackgroundWorker();
            workerReal.OnReportProgress += new TrackUtils.CreateTrackFromUriHandler(this.worker_loadItemsBackgroundProgress);
            workerReal.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.worker_loadItemsBackgroundCompleted);
            // Stored before starting so MainWindow_Closing sees a load in progress from the first
            // moment.
            this.m_loadItemsBackgroundWorker = workerReal;
            workerReal.startAsync(tracks, fInsertPosition, fFadeInDuration, fFadeOutDuration);
        }

        /// <summary>
        /// Builds a newline-separated list of file names for the error message. The count check
        /// runs after each name is added, so with nMaxCount 5 the loop stops after the sixth name.
        /// Example with ten files: names one to six, then "...", then the name of the tenth.
        /// </summary>
        private string createFileListForMessage(List<string> aFiles, int nMaxCount = 5)
        {
            string sRet = string.Empty;
            bool bAbort = false;
            foreach (string sUri in aFiles)
            {
                Peru.Uri fileUri = MusicStudio.Classes.Utils.PeruUriFromString(sUri);
                string sFilename = Common.Util.GetFilenameFromUriWithoutQuotes(fileUri);
                fileUri.Dispose();
                if (sRet != string.Empty)
                    sRet += "\n";
                sRet += sFilename;

                // The counter goes below zero only after nMaxCount + 1 names have been added; the
                // last name is never cut off.
                --nMaxCount;
                if (nMaxCount < 0 && sUri != aFiles[aFiles.Count - 1])
                {
                    bAbort = true;
                    break;
                }
            }

            // After a cut-off the last entry of the list is appended below an ellipsis line.
            if (bAbort)
            {
                Peru.Uri fileUri = MusicStudio.Classes.Utils.PeruUriFromString(aFiles[aFiles.Count - 1]);
                string sFilename = Common.Util.GetFilenameFromUriWithoutQuotes(fileUri);
                fileUri.Dispose();
                sRet += "\n";
                sRet += "...\n";
                sRet += sFilename;
            }

            return sRet;
        }

        /// <summary>
        /// Runs on the UI thread when a file load ends. If a close was requested meanwhile,
        /// Shutdown is called first. If the load was not cancelled, failed files are reported and
        /// loaded tracks are added. In every case the progress window is closed and the worker
        /// reference is cleared.
        /// </summary>
        private void worker_loadItemsBackgroundCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (shutDown)
                System.Windows.Application.Current.Shutdown();

            log.Info("worker_loadItemsBackgroundCompleted");

            // Result is read only when not cancelled, as a cancelled BackgroundWorker does not
            // provide it.
            if (!e.Cancelled)
            {
                LoadItemsBackgroundWorker.WorkerResult result = (LoadItemsBackgroundWorker.WorkerResult)e.Result;
                if (result.ErrorUris != null && result.ErrorUris.Count > 0)
                {
                    string sFilenames = createFileListForMessage(result.ErrorUris, 5);
                    string captionString = Ash_Lang2.Interop.Lang._("MusicStudio.EditTracksPage.CouldNotOpenFiles.Caption", "Could not open files");
                    string messageString = Ash_Lang2.Interop.Lang._("MusicStudio.EditTracksPage.CouldNotOpenFiles.Message1", "Error loading:\n%FILES%\nPlease install a codec pack and restart the application. For help, please contact our free customer service at support@vendor.example").Replace("%FILES%", sFilenames);
                    MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, captionString, messageString, false);
                }

                // Taken before adding, so only the first load into an empty editor zooms to show
                // everything.
                bool bFirstSet = this.TracksEditor.TrackManager.TrackCount() == 0;

                for (int nIdx = 0; nIdx < result.Tracks.Count; ++nIdx)
                {
                    Track track = result.Tracks[nIdx];
                    double dInsertPos = result.InsertPosition;
                    // In single-row mode every loaded track starts at 0, whatever position was
                    // requested.
                    if (this.TracksEditor.Control.OnlySingleRow)
                        dInsertPos = 0;

                    track.TrackStart = dInsertPos;

                    // Without three-track support, silence is first inserted in the selected track
                    // around the new one. Example: track at 10 s lasting 30 s gives silence from
                    // 9.99 s lasting 30.02 s, ending at 40.01 s.
                    if (!AppInfo.Features.EditThreeTrackSupport)
                    {
                        Track selectedTrack = this.TracksEditor.Control.SelectedTrack;
                        this.TracksEditor.TrackManager.InsertSilence(selectedTrack, track.TrackStart - 0.01, track.Duration + 0.02);
                    }
                    this.TracksEditor.TrackManager.AddTrack(track);
                }

                // Once the editor holds tracks, the project flag that allows closing without a
                // message is cleared.
                MusicStudio.Interfaces.IProject project = AppInfo.GetProjectAs<MusicStudio.Interfaces.IProject>();
                if (project != null && this.TracksEditor.TrackManager.TrackCount() > 0 && project.CloseAppWithoutMessage)
                    project.CloseAppWithoutMessage = false;

                if (bFirstSet)
                    this.TracksEditor.Control.ZoomAll();

                // One undo point covers the whole batch of added tracks, so a single undo removes
                // them all.
                this.TracksEditor.TrackManager.CreateUndoPoint();
                updateEditTracksPageMenuItemDataContext();
            }
            this.hideProgress();
            this.m_loadItemsBackgroundWorker = null;
        }
        /// <summary>
        /// Progress callback called by the loaders on their worker thread. The update is posted to
        /// the UI dispatcher because the window belongs to the UI thread. fProgress is a fraction
        /// scaled by the window's Maximum, e.g. 0.25 of 100 gives 25. Returning false asks the
        /// caller to stop after an abort click.
        /// </summary>
        public bool worker_loadItemsBackgroundProgress(Peru.Uri uri, double fProgress)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.m_progressWindow.Progress = this.m_progressWindow.Maximum * fProgress;
            }), null);
            return !this.m_bAborted;
        }
        /// <summary>
        /// Also reached from the Delete shortcut with null arguments. A range selection deletes
        /// that range in the selected rows; a point selection deletes the whole selected track.
        /// Either way the selection is reset afterwards to no track and a point at its start.
        /// </summary>
        private void editDelete_Click(object sender, RoutedEventArgs e)
        {
            bool bChanged = false;
            if (!this.TracksEditor.Control.SelectionRange.IsPoint)
            {
                bChanged = this.TracksEditor.TrackManager.DeleteSelection(this.TracksEditor.Control.TracksInSelection
                     , this.TracksEditor.Control.SelectionRange
                     , this.TracksEditor.Control.SelectedRows
                     , false);
            }
            else
            {
                bChanged = this.TracksEditor.TrackManager.DeleteTrack(this.TracksEditor.Control.SelectedTrack);
            }

            // An undo point is recorded only when something was actually removed, so a no-op
            // delete adds no undo step.
            if (bChanged)
                this.TracksEditor.TrackManager.CreateUndoPoint();

            this.TracksEditor.Control.SelectedTrack = null;
            this.TracksEditor.Control.SelectionRange.To = this.TracksEditor.Control.SelectionRange.From;
            // The menu states are computed from the reset selection.
            this.updateEditTracksPageMenuItemDataContext();
        }

        private void editPaste_Click(object sender, RoutedEventArgs e)
        {
            // Shortcuts call this handler directly, bypassing the disabled button, so the paste
            // state is checked here too.
            if (!this.m_menuItemDataContext.IsPasteEnabled)
                return;

            // In single-row mode the target track is the one under the selection position, not a
            // track the user picked.
            if (this.TracksEditor.Control.OnlySingleRow)
            {
                Track selectedTrack = this.TracksEditor.Control.FindTrackOnSelectionPosition();
                this.TracksEditor.Control.SelectedTrack = selectedTrack;
            }

            // Undo point and refresh happen only when Paste reports a change.
            if (this.TracksEditor.Paste())
            {
                this.TracksEditor.TrackManager.CreateUndoPoint();
                this.updateEditTracksPageMenuItemDataContext();
            }
        }

        private void editCut_Click(object sender, RoutedEventArgs e)
        {
            // Guards the shortcut path: with a point selection there is nothing to cut. This
            // checks the point flag, not IsSelectionRangeEnabled, so a range spanning several rows
            // still passes.
            if (this.m_menuItemDataContext.IsSinglePointRangeEnabled)
                return;

            this.TracksEditor.Cut();
            this.TracksEditor.TrackManager.CreateUndoPoint();
            this.updateEditTracksPageMenuItemDataContext();
        }

        /// <summary>
        /// Same point-selection guard as cut; the shortcut also reaches this handler.
        /// </summary>
        private void editCopy_Click(object sender, RoutedEventArgs e)
        {
            if (this.m_menuItemDataContext.IsSinglePointRangeEnabled)
                return;

            this.TracksEditor.Copy();
            this.TracksEditor.TrackManager.CreateUndoPoint();
            this.updateEditTracksPageMenuItemDataContext();
        }

        /// <summary>
        /// Clears the selected track after undo, since the restored state may no longer contain it;
        /// redo below does the same.
        /// </summary>
        private void editUndo_Click(object sender, RoutedEventArgs e)
        {
            this.TracksEditor.TrackManager.Undo();
            this.TracksEditor.Control.SelectedTrack = null;
            this.updateEditTracksPageMenuItemDataContext();
        }

        private void zoomOut_Click(object sender, RoutedEventArgs e)
        {
            this.TracksEditor.Control.ZoomOut();
        }

        private void zoomIn_Click(object sender, RoutedEventArgs e)
        {
            this.TracksEditor.Control.ZoomIn();
        }

        private void editRedo_Click(object sender, RoutedEventArgs e)
        {
            this.TracksEditor.TrackManager.Redo();
            this.TracksEditor.Control.SelectedTrack = null;
            this.updateEditTracksPageMenuItemDataContext();
        }

        /// <summary>
        /// Asks for fade-in and fade-out factors, preset to 50 each, and applies them to the
        /// selected track within the selection range. Both values are divided by 100 before being
        /// passed on. Cancelling the dialog changes nothing.
        /// </summary>
        private void actionPerformFadeInOut_Click(object sender, RoutedEventArgs e)
        {
            MusicStudio.Pages.Editor.Dialogs.FadeInOutFactorDialog dialog = new MusicStudio.Pages.Editor.Dialogs.FadeInOutFactorDialog();
            dialog.FadeInFactor = 50;
            dialog.FadeOutFactor = 50;
            if (dialog.HandleShowModal())
            {
                // As in paste, single-row mode picks the track under the selection position.
                if (this.TracksEditor.Control.OnlySingleRow)
                {
                    Track selectedTrack = this.TracksEditor.Control.FindTrackOnSelectionPosition();
                    this.TracksEditor.Control.SelectedTrack = selectedTrack;
                }
                this.TracksEditor.TrackManager.FadeSelection(this.TracksEditor.Control.SelectedTrack, this.TracksEditor.Control.SelectionRange, dialog.FadeInFactor / 100, dialog.FadeOutFactor/100);
                this.TracksEditor.TrackManager.CreateUndoPoint();
                this.updateEditTracksPageMenuItemDataContext();
            }
        }

        /// <summary>
        /// Uses FadeSelection with the same factor at both ends to change the volume of the
        /// selected track in the range. The dialog's 100 is divided by 100 like the fade factors.
        /// </summary>
        private void actionPerformChangeVolume_Click(object sender, RoutedEventArgs e)
        {
            MusicStudio.Pages.Editor.Dialogs.ChangeVolumeDialog dialog = new MusicStudio.Pages.Editor.Dialogs.ChangeVolumeDialog(100);
            dialog.VolumeFactor = 100;
            if (dialog.HandleShowModal())
            {
                if (this.TracksEditor.Control.OnlySingleRow) this.TracksEditor.Control.SelectedTrack = this.TracksEditor.Control.FindTrackOnSelectionPosition();
                this.TracksEditor.TrackManager.FadeSelection(this.TracksEditor.Control.SelectedTrack, this.TracksEditor.Control.SelectionRange, dialog.VolumeFactor / 100, dialog.VolumeFactor / 100);
                this.TracksEditor.TrackManager.CreateUndoPoint();
                this.updateEditTracksPageMenuItemDataContext();
            }
        }


        /// <summary>
        /// Silences the selection From to To in the selected track. In single-row mode that is the
        /// track under the selection position. Unlike the fades, no dialog is shown, so it always
        /// records an undo point.
        /// </summary>
        private void actionReplaceWithSilence_Click(object sender, RoutedEventArgs e)
        {
            if (this.TracksEditor.Control.OnlySingleRow)
            {
                var selectedTrack = this.TracksEditor.Control.FindTrackOnSelectionPosition();
                this.TracksEditor.Control.SelectedTrack = selectedTrack;
            }

            var oSelection = this.TracksEditor.Control.SelectionRange;
            this.TracksEditor.TrackManager.ReplaceWithSilence(this.TracksEditor.Control.SelectedTrack, oSelection.From, oSelection.To);
            this.TracksEditor.TrackManager.CreateUndoPoint();
            this.updateEditTracksPageMenuItemDataContext();
        }

        /// <summary>
        /// Applies the timestamp typed into the cursor box. Within the tracks' maximum duration the
        /// selection becomes a point at that time; beyond it the cursor goes to the end and the box
        /// is rewritten. Example: max 120 s and 150 entered moves the cursor to the end and shows
        /// its timestamp.
        /// </summary>
        private void setViewLinePosition()
        {
            double maxDuration = this.TracksEditor.Control.GetMaxDuration();
            if (m_menuItemDataContext.CursorTimestamp <= maxDuration)
                this.TracksEditor.Control.SelectionRange = new Range(this.m_menuItemDataContext.CursorTimestamp);
            else
            {
                this.TracksEditor.Control.SetCursorToEnd();
                this.m_menuItemDataContext.CursorTimestamp = this.TracksEditor.Control.SelectionRange.From;
            }
        }

        /// <summary>
        /// Shows the file dialog, queues the chosen files for loading at the selection start and
        /// returns true only if the user confirmed. Also reached by clicking the extraction mode
        /// prompt.
        /// </summary>
        bool openFile()
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            var sPath = AppInfo.ValueStore.LoadString(Constants.Registry_Pages_Editor_EditTracks_OpenFilePath, string.Empty);
            // The saved folder is used as start directory only when it still exists; otherwise the
            // dialog opens at its default location.
            if (!string.IsNullOrWhiteSpace(sPath) && Peru.System.FileExists(Peru.Pathes.NativePathToUri(sPath)))
            {
                dlg.InitialDirectory = Peru.Pathes.UriToNativePath(new Peru.Uri(sPath));
            }

            bool bRet = false;
            dlg.FilterIndex = 0;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string sFolder = string.Empty;
                System.Collections.Generic.List<string> tracks = new System.Collections.Generic.List<string>();
                foreach (string sFile in dlg.FileNames)
                {
                    log.Info("EditTracksPage.openFile - Add to load: " + sFile);
                    tracks.Add(sFile);

                    // Only the first file with a parent folder sets sFolder; that folder is stored
                    // as the next start directory.
                    if (!string.IsNullOrWhiteSpace(sFolder))
                        continue;
                    Peru.Uri uri = Peru.Pathes.NativePathToUri(sFile);
                    if (uri.ParentFolderURI == null)
                        continue;
                    sFolder = uri.ParentFolderURI.ToString();
                }

                if (!string.IsNullOrWhiteSpace(sFolder))
                    AppInfo.ValueStore.StoreString(Constants.Registry_Pages_Editor_EditTracks_OpenFilePath, sFolder);

                // Loading is asynchronous, so the tracks are not yet in the editor when this
                // returns.
                loadTrack(tracks, this.TracksEditor.Control.SelectionRange.From, 0, 0);

                // For an extraction project, its name is taken from the first chosen file.
                if (AppInfo.Project is MusicStudio.Classes.Projects.Video2MusicProject && tracks.Count > 0)
                {
                    Peru.Uri uri = MusicStudio.Classes.Utils.PeruUriFromString(tracks[0]);
                    string sFilename = Common.Util.GetFilenameFromUriWithoutQuotes(uri);
                    // Replace removes the extension text wherever it appears in the name, not just
                    // at the end.
                    sFilename = sFilename.Replace(uri.FileExtension, "");
                    uri.Dispose();
                    ((MusicStudio.Classes.Projects.Video2MusicProject)AppInfo.Project).Filename = sFilename;
                }

                bRet = true;
            }
            dlg.Dispose();
            dlg = null;
            return bRet;
        }

        private void actionInsertFile_Click(object sender, RoutedEventArgs e)
        {
            this.openFile();
        }

        /// <summary>
        /// Writes the current tracks as project XML to a file the user picks and remembers the
        /// chosen folder. Write errors are logged and reported in a message box; the editor state
        /// is not changed.
        /// </summary>
        private void projectSave_Click(object sender, RoutedEventArgs e)
        {
            // The XML is built before the dialog opens, so it reflects the editor exactly as it
            // was when Save was clicked.
            string sXml = TrackXmlWriter.createXmlFromTrackManager(this.TracksEditor.TrackManager);

            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
            var sPath = AppInfo.ValueStore.LoadString(Constants.Registry_Pages_Editor_EditTracks_SaveProjectPath, string.Empty);
            if (!string.IsNullOrWhiteSpace(sPath))
            {
                dlg.InitialDirectory = Peru.Pathes.UriToNativePath(new Peru.Uri(sPath));
            }
            // DefaultExt appends .amsproj when the user types a name without an extension.
            dlg.DefaultExt = ".amsproj";
            dlg.Filter = "MusicStudio Projectfile (.amsproj)|*.amsproj";
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string sFilePath = dlg.FileName;
                Peru.Uri uri = Peru.Pathes.NativePathToUri(sFilePath);
                if (uri.ParentFolderURI != null)
                    AppInfo.ValueStore.StoreString(Constants.Registry_Pages_Editor_EditTracks_SaveProjectPath, uri.ParentFolderURI.ToString());

                try
                {
                    // FileMode.Create overwrites an existing file; the dialog's default overwrite
                    // prompt comes first.
                    using (FileStream fileStream = new FileStream(sFilePath, FileMode.Create, FileAccess.Write))
                    {
                        using (StreamWriter fileWriter = new StreamWriter(fileStream, System.Text.Encoding.UTF8))
                        {
                            fileWriter.Write(sXml);
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Exception(ex);
                    MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                        Ash_Lang2.Interop.Lang._("MusicStudio.EditTracksPage.CouldNotSaveProject.Caption", "An error occured during saving"),
                        Ash_Lang2.Interop.Lang._("MusicStudio.EditTracksPage.CouldNotSaveProject.Message", "Your project could not be saved."), false);
                }
            }
        }

        /// <summary>
        /// Lets the user pick a project file, remembers its folder, clears all rows and passes the
        /// path to loadProjectFile. Cancelling the dialog leaves the editor untouched.
        /// </summary>
        private void projectLoad_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            var sPath = AppInfo.ValueStore.LoadString(Constants.Registry_Pages_Editor_EditTracks_SaveProjectPath, string.Empty);
            if (!string.IsNullOrWhiteSpace(sPath) && Peru.System.FileExists(Peru.Pathes.NativePathToUri(sPath)))
            {
                dlg.InitialDirectory = Peru.Pathes.UriToNativePath(new Peru.Uri(sPath));
            }
            dlg.DefaultExt = ".amsproj";
            dlg.Filter = "MusicStudio Projectfile (.amsproj)|*.amsproj";
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string sFilePath = dlg.FileName;
                if (!string.IsNullOrWhiteSpace(sFilePath))
                {
                    Peru.Uri uri = Peru.Pathes.NativePathToUri(sFilePath);
                    if (uri.ParentFolderURI != null)
                    {
                        string sFolder = uri.ParentFolderURI.ToString();
                        AppInfo.ValueStore.StoreString(Constants.Registry_Pages_Editor_EditTracks_SaveProjectPath, sFolder);
                    }
                }

                // Rows are emptied before loading so the project replaces, rather than adds to,
                // the current tracks.
                this.TracksEditor.TrackManager.ClearRows();
                this.loadProjectFile(sFilePath);
            }
            dlg.Dispose();
            dlg = null;
        }

        /// <summary>
        /// Reads the project XML as UTF-8 and parses it into rows. It then starts a background
        /// worker to re-open each track's file. Shared by the load button and by the automatic open
        /// in OnEntered. Any read or parse exception, empty content or null rows end in the error
        /// message box.
        /// </summary>
        private void loadProjectFile(string sFilePath)
        {
            string sXml = string.Empty;
            log.Info("EditTracksPage.loadProjectFile - " + sFilePath);

            Peru.Uri uri = Peru.Pathes.NativePathToUri(sFilePath);
            // The folder is stored here as well, so the automatic open also updates the start
            // directory for the next project dialog.
            if (uri.ParentFolderURI != null)
                AppInfo.ValueStore.StoreString(Constants.Registry_Pages_Editor_EditTracks_SaveProjectPath, uri.ParentFolderURI.ToString());

            bool bSuccess = false;
            try
            {
                using (FileStream fileStream = new FileStream(sFilePath, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader fileReader = new StreamReader(fileStream, System.Text.Encoding.UTF8))
                    {
                        sXml = fileReader.ReadToEnd();
                    }
                }

                if (!string.IsNullOrEmpty(sXml))
                {
                    ObservableCollection<ObservableCollection<Track>> rows = TrackXmlWriter.readTrackManagerFromXml(sXml);
                    if (rows != null)
                    {
                        // The progress window opens only after parsing succeeds, so a broken file
                        // never shows it.
                        this.showProgress();
                        this.m_loadItemsBackgroundWorker = new Common.AshBackgroundWorker();
                        this.m_loadItemsBackgroundWorker.WorkerSupportsCancellation = true;
                        this.m_loadItemsBackgroundWorker.DoWork += new DoWorkEventHandler(m_loadItemsBackgroundWorker_DoWork);
                        this.m_loadItemsBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_loadItemsBackgroundWorker_RunWorkerCompleted);
                        this.m_loadItemsBackgroundWorker.RunWorkerAsync(rows);

                        // Success here means only that the worker started; files that fail to open
                        // are reported later by the completion handler.
                        bSuccess = true;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }

            if (!bSuccess)
            {
                MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                    Ash_Lang2.Interop.Lang._("MusicStudio.EditTracksPage.CouldNotLoadProject.Caption", "An error occured during loading"),
                    Ash_Lang2.Interop.Lang._("MusicStudio.EditTracksPage.CouldNotLoadProject.Message", "Your project could not be loaded."), false);
            }
        }

        /// <summary>
        /// UI-thread end of the project load. If not cancelled, files that failed to open are
        /// listed, the undo history is cleared and the loaded rows become the editor content. One
        /// undo point is then recorded as the new starting state. Progress window and worker
        /// reference are always cleared.
        /// </summary>
        private void m_loadItemsBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (shutDown)
                System.Windows.Application.Current.Shutdown();

            if (!e.Cancelled)
            {
                bool bVal = false;
                LoadProjectWorkerResult result = (LoadProjectWorkerResult)e.Result;
                if (result != null)
                {
                    if (result.ErrorUris != null && result.ErrorUris.Count > 0)
                    {
                        string sFilenames = createFileListForMessage(result.ErrorUris, 5);
                        string captionString = Ash_Lang2.Interop.Lang._("MusicStudio.EditTracksPage.CouldNotOpenFiles.Caption", "Could not open files");
                        string messageString = Ash_Lang2.Interop.Lang._("MusicStudio.EditTracksPage.CouldNotOpenFiles.Message1", "Error loading:\n%FILES%\nPlease install a codec pack and restart the application. For help, please contact our free customer service at support@vendor.example").Replace("%FILES%", sFilenames);
                        MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, captionString, messageString, false);
                    }

                    var tracklist = result.RowList;
                    if (tracklist != null)
                    {
                        bVal = true;
                        // The history is cleared before loading so undo cannot return to the state
                        // from before the project was opened.
                        this.TracksEditor.TrackManager.ClearUndoStack(true);
                        this.TracksEditor.TrackManager.LoadManagerRowListFromSavedProject(tracklist);
                        this.TracksEditor.TrackManager.CreateUndoPoint();
                        this.updateEditTracksPageMenuItemDataContext();
                    }
                }

                if (!bVal)
                    log.Warning("EditTracksPage.m_loadItemsBackgroundWorker_RunWorkerCompleted: tracklist = null");

                // Redraw is queued so it runs after the loaded rows are in place.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.TracksEditor.InvalidateVisual();
                }));
            }
            this.hideProgress();
            this.m_loadItemsBackgroundWorker = null;
        }

        /// <summary>
        /// Result passed from DoWork to the completion handler: the rows with unreadable tracks
        /// removed, and the URIs of those tracks for the error message.
        /// </summary>
        class LoadProjectWorkerResult
        {
            public ObservableCollection<ObservableCollection<Track>> RowList { get; set; }
            public List<string> ErrorUris { get; set; }
        }
        /// <summary>
        /// Runs on the worker thread. Each track in each row is re-opened from its URI, and its
        /// amplitude data is copied onto the saved track. Tracks whose file cannot be opened are
        /// collected per row and removed after the scan. Cancellation or abort is checked before
        /// each row, before each track and after each file open.
        /// </summary>
        private void m_loadItemsBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Common.AshBackgroundWorker bgWorker = (Common.AshBackgroundWorker)sender;

            var inputDocument = e.Argument as ObservableCollection<ObservableCollection<Track>>;
            var outputDocument = new LoadProjectWorkerResult();
            outputDocument.RowList = inputDocument;
            outputDocument.ErrorUris = new List<string>();
            // Result is set before the scan, so it already exists when the loop breaks.
            e.Result = outputDocument;

            if (inputDocument != null)
            {
                var invalidTracks = new Dictionary<int, List<Track>>();
                for (int nRowIdx = 0, nCount = inputDocument.Count; nRowIdx < nCount; ++nRowIdx)
                {
                    if (bgWorker.CancellationPending || this.m_bAborted == true)
                    {
                        e.Cancel = true;
                        break;
                    }

                    ObservableCollection<Track> row = inputDocument[nRowIdx];
                    invalidTracks[nRowIdx] = new List<Track>();
                    foreach (Track track in row)
                    {
                        // A break here only leaves the inner loop; the check at the top of the
                        // outer loop then stops the remaining rows.
                        if (bgWorker.CancellationPending || this.m_bAborted == true)
                        {
                            e.Cancel = true;
                            break;
                        }

                        if (track != null)
                        {
                            // Passing the progress callback also lets an abort click interrupt a
                            // slow open, because the callback returns false once aborted.
                            Track trackChecked = MusicStudio.Classes.TrackUtils.createTrackFromUri(track.Uri, true, worker_loadItemsBackgroundProgress);

                            if (bgWorker.CancellationPending || this.m_bAborted == true)
                            {
                                e.Cancel = true;
                                break;
                            }

                            // A failed open keeps the track in the document for now and records
                            // its URI for the message.
                            if (trackChecked == null)
                            {
                                outputDocument.ErrorUris.Add(MusicStudio.Classes.Utils.PeruUriToString(track.Uri));
                                invalidTracks[nRowIdx].Add(track);
                            }
                            else
                            {
                                track.RealLeftChannelAmplitudes = trackChecked.RealLeftChannelAmplitudes;
                                track.RealRightChannelAmplitudes = trackChecked.RealRightChannelAmplitudes;
                            }
                        }
                    }
                }

                // Removal happens after enumeration, since removing from an ObservableCollection
                // while a foreach runs over it throws InvalidOperationException.
                foreach (var rowRemove in invalidTracks)
                {
                    var row = inputDocument[rowRemove.Key];
                    if (row != null && row.Count >= 1 && rowRemove.Value != null && rowRemove.Value.Count >= 1)
                    {
                        foreach (var track in rowRemove.Value)
                            row.Remove(track);
                    }
                }
            }
            else
                log.Warning("EditTracksPage.m_loadItemsBackgroundWorker_DoWork: tracklist = null");
        }

        /// <summary>
        /// Registers the page's keyboard commands with the base class. Each entry pairs a gesture
        /// with the command name used in doExecuteShortCut and a translated help text.
        /// </summary>
        protected override void doInitShortCuts()
        {
            base.AddShortCut(new KeyGesture(System.Windows.Input.Key.Delete, System.Windows.Input.ModifierKeys.None, Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Key.Delete", "Delete")), "Delete",
                Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Editor.DeleteTrackOrSelection", "Deletes the selected area or the selected track if only a selection marker is set."));
            base.AddShortCut(new KeyGesture(System.Windows.Input.Key.Home, System.Windows.Input.ModifierKeys.None, Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Key.Home", "Home")), "Home",
                Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Editor.Home", "Moves the selection marker to start."));
            base.AddShortCut(new KeyGesture(System.Windows.Input.Key.End, System.Windows.Input.ModifierKeys.None, Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Key.End", "End")), "End",
                Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Editor.End", "Moves the selection marker to end."));
            base.AddShortCut(new KeyGesture(System.Windows.Input.Key.Return, System.Windows.Input.ModifierKeys.None, Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Key.Enter", "Enter")), "SetCursorTimestamp",
                Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Editor.SetCursorTimestamp", "Moves the selection marker to the time index you entered in the text box below the editor."));
            base.AddShortCut(new KeyGesture(System.Windows.Input.Key.Z, System.Windows.Input.ModifierKeys.Control, Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Key.Ctrl+Z", "Ctrl+Z")), "Undo",
                Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Undo", "Undo the last action."));
            base.AddShortCut(new KeyGesture(System.Windows.Input.Key.Y, System.Windows.Input.ModifierKeys.Control, Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Key.Ctrl+Y", "Ctrl+Y")), "Redo",
                Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Redo", "Repeat the last undone action."));
            base.AddShortCut(new KeyGesture(System.Windows.Input.Key.C, System.Windows.Input.ModifierKeys.Control, Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Key.Ctrl+C", "Ctrl+C")), "Copy",
                Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Copy", "Copy the selected area to the clipboard."));
            base.AddShortCut(new KeyGesture(System.Windows.Input.Key.V, System.Windows.Input.ModifierKeys.Control, Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Key.Ctrl+V", "Ctrl+V")), "Paste",
                Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Paste", "Pastes the contents of the clipboard at the current position."));
            base.AddShortCut(new KeyGesture(System.Windows.Input.Key.X, System.Windows.Input.ModifierKeys.Control, Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Key.Ctrl+X", "Ctrl+X")), "Cut",
                Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Editor.Cut", "Cut the selected area to the clipboard."));
            base.AddShortCut(new KeyGesture(System.Windows.Input.Key.Right, System.Windows.Input.ModifierKeys.None, Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Key.RightArrow", "Right Arrow")), "Right",
                Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Editor.MoveRight", "Moves the selection marker 1 second ahead."));
            base.AddShortCut(new KeyGesture(System.Windows.Input.Key.Left, System.Windows.Input.ModifierKeys.None, Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Key.LeftArrow", "Left Arrow")), "Left",
                Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Editor.MoveLeft", "Moves the selection marker 1 second backwards."));
        }

        /// <summary>
        /// Maps registered command names to the same handlers as the toolbar, called with null
        /// sender and arguments, or to editor cursor moves. Unknown names go to the base class.
        /// Returns false for names this page never registered.
        /// </summary>
        protected override bool doExecuteShortCut(string sCommand)
        {
            if (!isRegisteredShortCutCommand(sCommand))
                return false;

            switch (sCommand)
            {
                case "Delete": editDelete_Click(null, null); break;
                case "Home": TracksEditor.Control.SetCursortToHome(); break;
                case "End": TracksEditor.Control.SetCursorToEnd(); break;
                case "SetCursorTimestamp":
                    this.InsertFileButton.Focus(); // to make the the text box rebinds its source without parsing the text before changing its content
                    this.setViewLinePosition();
                    this.SetCursorText.Focus();
                    break;
                case "Undo": editUndo_Click(null, null); break;
                case "Redo": editRedo_Click(null, null); break;
                case "Copy": editCopy_Click(null, null); break;
                case "Paste": editPaste_Click(null, null); break;
                case "Cut": editCut_Click(null, null); break;
                // The step of -1 and 1 matches the one-second moves described in the shortcut help
                // text.
                case "Left": TracksEditor.Control.MoveSelectedMarker(-1); break;
                case "Right": TracksEditor.Control.MoveSelectedMarker(1); break;
                default: return base.doExecuteShortCut(sCommand);
            }
            return true;
        }
        /// <summary>
        /// Going forward requires at least one track; going back is allowed with an empty editor if
        /// the base class permits it.
        /// </summary>
        public override bool CanLeavePage(bool nextPage)
        {
            if (!base.CanLeavePage(nextPage))
                return false;

            if (nextPage && this.TracksEditor.TrackManager.TrackCount() == 0)
                return false;

            return true;
        }
        /// <summary>
        /// Subscribes to main window closing for the time the page is visible. On the first visit
        /// after construction it opens the project passed to the constructor.
        /// </summary>
        public override void OnEntered(bool nextPage)
        {
            base.OnEntered(nextPage);
            AppInfo.MainWindow.MainWindowClosing += mainWindowClosing;
            this.updateVideo2MusicDescriptionLabel();

            // The field is cleared after use, so returning to the page does not reload the
            // project.
            if (this.m_sAutoOpenPrj != null && this.m_sAutoOpenPrj.Length > 0)
            {
                loadProjectFile(m_sAutoOpenPrj);
                this.m_sAutoOpenPrj = null;
            }
        }
        /// <summary>
        /// Releases the player and removes its source under the player lock. It also unsubscribes
        /// from window closing. When moving forward, the tracks are saved as XML into the current
        /// project, whose type depends on the mode.
        /// </summary>
        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);

            this.Player.ReleasePlayer();
            lock (AppInfo.PlayerLock)
            {
                this.Player.AudioSource = null;
            }

            AppInfo.MainWindow.MainWindowClosing -= mainWindowClosing;

            // The casts assume AppInfo.Project matches the page's mode; in Undefined mode nothing
            // is stored.
            if (nextPage)
            {
                string sTrackXml = TrackXmlWriter.createXmlFromTrackManager(this.TracksEditor.TrackManager);
                if (m_dialogMode == DialogModeEnum.NormalEditorMode)
                    ((MusicStudio.Classes.Projects.EditTracksProject)(AppInfo.Project)).TrackXml = sTrackXml;
                else if (m_dialogMode == DialogModeEnum.Video2AudioMode)
                    ((MusicStudio.Classes.Projects.Video2MusicProject)(AppInfo.Project)).TrackXml = sTrackXml;
            }
        }

        #region DescriptionBox

        /// <summary>
        /// Sets the description label and fades the box in or out with the 0.3 s storyboards from
        /// the page resources. The text is set even when fading out.
        /// </summary>
        private void showToolTop(string text, bool bShow)
        {
            if (bShow)
                this.BeginStoryboard((Storyboard)this.Resources["fadeInDescriptionBox"]);
            else
                this.BeginStoryboard((Storyboard)this.Resources["fadeOutDescriptionBox"]);

            this.DescriptionBoxLabel.Content = text;
        }

        #endregion
    }
}
