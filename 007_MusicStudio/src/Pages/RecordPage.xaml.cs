/*
 * Drives a wizard page that records from the device chosen in the page context into a named file,
 * lists the resulting tracks, plays them in the embedded player, edits their tags and removes
 * them. OnEnter subscribes to the project's audio-in device and track-loaded events, OnEntered
 * hooks the main window's closing event, and OnLeave undoes both and releases the player, so each
 * subscription is paired with its removal. Recording starts asynchronously, and the device's
 * started, stopped and track-loaded notifications come back through the dispatcher to update the
 * record button, wizard navigation and track list. doAbortRecording links the stop button to the
 * progress callback, and m_nIndex2PlayOnSelectionChanged links the play command to the list's
 * selection change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
using MusicStudio.Classes;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using Ash_Lang2.Interop;
using Common.Logging.Interfaces;


namespace MusicStudio.Pages
{
    /// <summary>
    /// Interaction logic for RecordPage.xaml
    /// </summary>
    public partial class RecordPage : WizardPage
    {
        /// <summary>
        /// Shared by all instances; used for the recording start/stop trace and for exceptions
        /// swallowed while deleting files or storing tags.
        /// </summary>
        static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Set by the stop button and cleared just before each recording start;
        /// AudioInDevice_RecordingProgress returns its negation, so while it is true every progress
        /// callback answers false.
        /// </summary>
        bool doAbortRecording = false;
        /// <summary>
        /// Created once in the constructor and kept, so OnEntered adds and OnLeave removes the very
        /// same delegate instance on MainWindowClosing.
        /// </summary>
        System.ComponentModel.CancelEventHandler mainWindowClosing = null;

        /// <summary>
        /// Persisted per project; cleared for good when the user ticks the ignore box in a delete
        /// confirmation, after which both delete paths remove without asking.
        /// </summary>
        private bool m_bDisplayDeleteMessage = true;
        /// <summary>
        /// One-shot flag set by the Delete shortcut to skip the confirmation; DeleteButton_Click
        /// resets it on every exit path, and OnEnter resets it again.
        /// </summary>
        private bool m_bDeleteWithoutMessage = false;

        /// <summary>The index of the next track to play, that should be played as soon as the TrackListView.SelectionChanged event was raised.</summary>
        private int m_nIndex2PlayOnSelectionChanged = -1;

        /// <summary>Handler needed to provide the tracks owned by the currently active recording devices.</summary>
        private Types.TrackLoaded projectTrackLoadedHandler = null;


        public RecordPage()
        {
            InitializeComponent();

            PageTitle = Lang._("MusicStudio.Pages.RecordPage.Title", "Make your recordings");
            HelpTopic = Constants.HelpTopic_RecordPage;

            // Initialize the descriptionbox and make it fade out
            this.BeginStoryboard((Storyboard)this.Resources["fadeOutDescriptionBox"]);

            // Set (default) properties
            PageProperties.SetProject(AppInfo.Project);
            // Playback is not limited to checked tracks, so any track in the list can be played.
            player.DoPlayCheckedTracksOnly = false;

            // Keeps the list selection in step when the player moves to another project track on
            // its own.
            player.PlayerChangedProjectTrack += TrackListView.OnPlayerChangedTrack;

            // Add source track handler
            IMusicTracks mtProject = AppInfo.GetProjectAs<IMusicTracks>();
            // All track-related wiring depends on the project exposing IMusicTracks; when it does
            // not, projectTrackLoadedHandler stays null and OnEnter and OnLeave skip the
            // TrackLoaded subscription.
            if (mtProject != null)
            {
                player.Project = mtProject;
                TrackListView.SelectionChanged += TrackListView_SelectionChanged;
                projectTrackLoadedHandler = project_TrackLoaded;
                // Reads the saved choice of whether deletions must be confirmed, so an earlier
                // ignore tick still applies after a restart.
                m_bDisplayDeleteMessage = mtProject.ShowMessageDialogForProject(Constants.Registry_ShowMessage_DeleteTracks);
            }

            mainWindowClosing = MainWindow_Closing;
        }
        

        /// <summary>
        /// Checks for MainWindow.MainWindowClosing event.
        /// If currently recording the closing has to be canceled.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Uses the page context's device; when nothing is selected or it is idle the close
            // goes ahead untouched.
            if (PageProperties.SelectedDevice != null && PageProperties.SelectedDevice.IsRecording)
            {
                e.Cancel = true;

                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                    Lang._("MusicStudio.Pages.RecordPage.Message.IsRecording.text", "You are currently recording. Please stop recording first."), false);
            }
        }

        /// <summary>
        /// Handler needed to provide the tracks owned by the currently active recording devices.
        /// </summary>
        bool project_TrackLoaded(MusicTrack track)
        {
            // Posts the work to the page's dispatcher so the track collection and the storyboard
            // are always touched on the UI thread, whichever thread raises TrackLoaded; the
            // handler itself returns at once.
            Dispatcher.BeginInvoke((Action<MusicTrack>)((_track) =>
            {
                PageProperties.AddTrack(_track);

                // Make the descriptionbox fade out
                this.BeginStoryboard((Storyboard)this.Resources["fadeOutDescriptionBox"]);
            }), track);
            // Always reports success; nothing here rejects a loaded track.
            return true;
        }

        private void TrackListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int nSelectedIndex = TrackListView.SelectedIndex;
            // A selection index of -1 (list cleared or nothing selected) is ignored so the player
            // is never pointed at a nonexistent track.
            if (nSelectedIndex >= 0 && player != null)
            {
                player.SetProjectTrack(nSelectedIndex);

                // Completes the deferred play set by PlayTrackClicked_CommandExecuted: e.g. with
                // track 0 selected and play clicked on track 2, the index is stored as 2, and when
                // this event reports 2 the player is set to track 2 and started.
                if (m_nIndex2PlayOnSelectionChanged >= 0 && nSelectedIndex == m_nIndex2PlayOnSelectionChanged)
                {
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        player.Play();
                    }));
                    // Cleared straight away so later selection changes by the user only load the
                    // track and do not start playback.
                    m_nIndex2PlayOnSelectionChanged = -1;
                }
            }
        }


        /* === Logic ===========================================================================================================*/

        protected override void doInitShortCuts()
        {
            // Registers Delete under the command name "Delete", which doExecuteShortCut compares
            // against.
            AddShortCut(new KeyGesture(Key.Delete, ModifierKeys.None, Lang._("MusicStudio.Shortcut.Key.Delete","Delete")), "Delete", Lang._("MusicStudio.Shortcut.RecordPage.Delete","Deletes the selected recording."));
        }

        protected override bool doExecuteShortCut(string sCommand)
        {
            if (!isRegisteredShortCutCommand(sCommand))
                return false;

            // Routes the key to DeleteButton_Click after forcing the flag, so the shortcut deletes
            // the selection without a confirmation dialog.
            if (sCommand == "Delete")
            {
                m_bDeleteWithoutMessage = true;
                DeleteButton_Click(null, null);
            }

            return false;
        }

        public override bool CanLeavePage(bool nextPage)
        {
            // Check whether the page can be left.
            // Disallow this action while a recording is running.

            // Recording associated checks
            IAudioInDevice aid = AppInfo.GetProjectAs<IAudioInDevice>();
            // Recording is checked first, so while the device is busy the user only ever sees the
            // stop-recording message, never the filename message.
            if (aid != null && aid.AudioInDevice != null)
            {
                if (aid.AudioInDevice.IsRecording)
                {
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                        Lang._("MusicStudio.Pages.RecordPage.Message.IsRecording.text", "You are currently recording. Please stop recording first."), false);
                    return false;
                }
            }

            // Check wether a blank was entered as the name of the file the tracks are going to be recorded to. 
            ISelectedFilename iOutputFilename = AppInfo.GetProjectAs<ISelectedFilename>();
            if (iOutputFilename != null)
            {
                // A null or empty name blocks leaving in either direction, since nextPage is only
                // passed on to the base class.
                if (iOutputFilename.Filename == null || iOutputFilename.Filename.Length == 0)
                {
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                            Lang._("MusicStudio.Pages.OutputPage.Message.FilenameMissing.text", "Please enter a filename."), false);
                    return false;
                }
            }

            // base call
            return base.CanLeavePage(nextPage);
        }

        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            // initialize variables
            m_bDeleteWithoutMessage = false;

            // Initialize active audio in device
            IAudioInDevice aid = AppInfo.GetProjectAs<IAudioInDevice>();
            if (aid != null && aid.AudioInDevice != null)
            {
                // The progress handler's return value is how the stop button asks the device to
                // stop via doAbortRecording; OnLeave removes these same three handlers.
                aid.AudioInDevice.RecordingProgress += new Types.ProgressHandler(AudioInDevice_RecordingProgress);
                aid.AudioInDevice.RecordingStarted += SelectedDevice_RecordingStarted;
                aid.AudioInDevice.RecordingStopped += SelectedDevice_RecordingStopped;

                // Check whether the currently init. audio in device got all needed components to record.
                if (aid.AudioInDevice.CanRecord == false)
                    RecordButton.IsEnabled = false;
                else if (RecordButton.IsEnabled == false)
                    RecordButton.IsEnabled = true;
            }

            // Initialize the track list. (If there are any) 
            IMusicTracks mtTarget = AppInfo.GetProjectAs<IMusicTracks>();
            if ( mtTarget != null )
            {
                // Add our track-loaded-handler to the active project
                if (projectTrackLoadedHandler != null )
                    mtTarget.TrackLoaded += projectTrackLoadedHandler;

                // With tracks present the hint box is faded out, otherwise the "Start a new
                // recording" hint fades in over the empty list.
                if (mtTarget.Tracks.Count > 0)
                    this.BeginStoryboard((Storyboard)this.Resources["fadeOutDescriptionBox"]);
                else	// Show the descriptionbox and make it fade in
                    this.BeginStoryboard((Storyboard)this.Resources["fadeInDescriptionBox"]);
            }

            // update all properties after all events have been initialized
            PageProperties.UpdateAllProperties();
        }

        public override void OnEntered(bool nextPage)
        {
            base.OnEntered(nextPage);

            // Added only after the page is fully entered and removed in OnLeave, so closing is
            // guarded only while this page is showing.
            AppInfo.MainWindow.MainWindowClosing += mainWindowClosing;
        }

        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);

            // Unhooked first so a close attempt after leaving is no longer checked against this
            // page's recording state.
            AppInfo.MainWindow.MainWindowClosing -= mainWindowClosing;

            IMusicTracks mtTarget = AppInfo.GetProjectAs<IMusicTracks>();
            if (mtTarget != null && projectTrackLoadedHandler != null)
                mtTarget.TrackLoaded -= projectTrackLoadedHandler;

            // Releases playback resources whenever the page is left, whatever track was playing.
            player.ReleasePlayer();

            // Free audio in device
            IAudioInDevice aid = AppInfo.GetProjectAs<IAudioInDevice>();
            if(aid != null && aid.AudioInDevice != null)
            {
                // A new delegate built from the same method compares equal to the one added in
                // OnEnter, so this removal works even though it is a different instance.
                aid.AudioInDevice.RecordingProgress -= new Types.ProgressHandler(AudioInDevice_RecordingProgress);
                aid.AudioInDevice.RecordingStarted -= SelectedDevice_RecordingStarted;
                aid.AudioInDevice.RecordingStopped -= SelectedDevice_RecordingStopped;
            }
        }

        private bool AudioInDevice_RecordingProgress(Types.ProgressType progressType, string progressText, double progress)
        {
            // Returning false is the signal that the recording should stop; true lets it continue.
            if (doAbortRecording)
                return false;
            else
                return true;
        }

        #region Event handlers

        private void SelectedDevice_RecordingStopped(object sender, EventArgs e)
        {
            log.Info("-> SelectedDevice_RecordingStopped");

            Dispatcher.BeginInvoke((Action)(() =>
            {
                // The device's state is read again rather than assumed stopped, so if it still
                // reports recording the button stays checked and navigation stays blocked.
                bool bRecording = (PageProperties.SelectedDevice != null ? PageProperties.SelectedDevice.IsRecording : false);
                RecordButton.IsChecked = bRecording;
                RecordButton.IsEnabled = true;
                // Undoes the navigation lock applied in HandleRecordButtonClicked once recording
                // has ended.
                AppInfo.Wizard.NavigationControl.NextButtonEnabled = !bRecording;
                AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = !bRecording;
            }));
        }

        private void SelectedDevice_RecordingStarted(object sender, EventArgs e)
        {
            log.Info("-> SelectedDevice_RecordingStarted");

            Dispatcher.BeginInvoke((Action)(() =>
            {
                // Re-enables the record button that HandleRecordButtonClicked disabled, now acting
                // as the pause toggle.
                RecordButton.IsChecked = PageProperties.SelectedDevice.IsRecording;
                RecordButton.IsEnabled = true;
            }));
        }

        private void RecordButton_Click(object sender, RoutedEventArgs e)
        {
            // Marked handled so the click does not bubble further; both the toggle button and the
            // hint box's button end up here.
            e.Handled = true;
            HandleRecordButtonClicked();
        }

        private void RecordStopButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            HandleRecordStopButtonClicked();
        }

        /// <summary>
        /// Handles when tehe record button was pressed/clicked.
        /// </summary>
        private void HandleRecordButtonClicked()
        {
            // Needs both a selected device and a project exposing ISelectedFilename; otherwise the
            // click does nothing.
            if (PageProperties.SelectedDevice == null)
                return;

            ISelectedFilename iOutputFilename = AppInfo.GetProjectAs<ISelectedFilename>();
            if (iOutputFilename == null)
                return;

            // While recording, the same button pauses and resumes instead of starting a second
            // recording.
            if (PageProperties.SelectedDevice.IsRecording)
            {
                PageProperties.SelectedDevice.TogglePauseRecording();
                return;
            }

            // Strips leading spaces and trailing spaces and dots: "  song.. " becomes "song", and
            // "  ..  " becomes empty and is rejected below.
            string sFilename = iOutputFilename.Filename?.TrimStart(' ').TrimEnd(' ', '.');
            if (sFilename == null || sFilename.Length == 0)
            {
                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                        Lang._("MusicStudio.Pages.OutputPage.Message.FilenameMissing.text", "Please enter a filename."), false);
                return;
            }

            // Any name that FixInvalidCharsInPath would alter is treated as containing forbidden
            // characters and refused rather than silently rewritten.
            if (Peru.System.FixInvalidCharsInPath(sFilename, "_", false) != sFilename)
            {
                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                        Lang._("MusicStudio.Pages.OutputPage.Message.FilenameWithInvalidCharacters.text", "The file name can not contain any of the following characters:\n < > : \" \\ / | ? *"), false);
                return;
            }

            // Disable the record button until the recording is done.
            RecordButton.IsEnabled = false;

            // Fade out the descriptionbox
            this.BeginStoryboard((Storyboard)this.Resources["fadeOutDescriptionBox"]);

            // Start recording
            AppInfo.Wizard.NavigationControl.NextButtonEnabled = false;
            // Navigation is locked until SelectedDevice_RecordingStopped or the error callback
            // re-enables it.
            AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = false;

            // Collapses the player only when it is visible, then releases it so playback does not
            // run alongside the recording.
            if (player.Height > 0)
                this.BeginStoryboard((Storyboard)this.Resources["hidePlayer"]);
            player.ReleasePlayer();

            // Reset before starting, otherwise a previous stop would make the first progress
            // callback of the new recording answer false.
            doAbortRecording = false;

            // Returns before recording has begun; failures come back through
            // AudioInDevice_OnRecordingError and success through RecordingStarted.
            PageProperties.SelectedDevice.StartRecordingAsync(AudioInDevice_OnRecordingError);
        }

        /// <summary>
        /// Handles when tehe record stop button was pressed/clicked.
        /// </summary>
        private void HandleRecordStopButtonClicked()
        {
            // Does nothing when no recording is running, so repeated Stop clicks are harmless.
            if (PageProperties.SelectedDevice != null && PageProperties.SelectedDevice.IsRecording)
            {
                // Disable the record button until the recording is done.
                RecordButton.IsEnabled = false;
                // Set before StopRecording so progress callbacks still arriving during the stop
                // already answer false.
                doAbortRecording = true;
                PageProperties.SelectedDevice.StopRecording(false);
            }
        }

        private void AudioInDevice_OnRecordingError(object sender, string sErrorType, string sLocalizedErrorMessage)
        {
            // Resets the toggle and unlocks the button and navigation that HandleRecordButtonClicked
            // locked, then restores the hint box if no recordings exist.
            RecordButton.IsChecked = false;
            RecordButton.IsEnabled = true;
            AppInfo.Wizard.NavigationControl.NextButtonEnabled = true;
            AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = true;

            // Show the descriptionbox and make it fade in
            if (!TrackListView.HasItems)
                this.BeginStoryboard((Storyboard)this.Resources["fadeInDescriptionBox"]);

            // Shows the device's message as passed in; sErrorType is not used here.
            MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), sLocalizedErrorMessage, false);
        }


        /// <summary>
        /// Called when the remove button was clicked.
        /// </summary>
        private void TrackListView_OnItemDelete(MusicStudio.Controls.TrackListViewItem item)
        {
            // Items whose content is not a MusicTrack are ignored.
            MusicTrack trk = item.Content as MusicTrack;
            if (trk == null)
                return;

            IMusicTracks mtTarget = AppInfo.GetProjectAs<IMusicTracks>();
            if (mtTarget == null)
                return;

            // Skips the dialog only when confirmations were switched off; the Delete-shortcut flag
            // is not consulted on this path.
            bool bRemove = !m_bDisplayDeleteMessage;

            if (!bRemove)
            {
                MusicStudioMessagebox dlg = new MusicStudioMessagebox(AppInfo.MainWindow, true, true);
                bRemove = dlg.HandleShowModal(Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DeleteTrack.Caption", "Delete track"),
                            Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DeleteTrack.Text", "Remove the selected track from the list?"));
                // Ticking ignore stores the preference even when the user then declines the
                // deletion.
                if (dlg.IsIgnoredChecked)
                {
                    mtTarget.SetShowMessageDialogForProject(Constants.Registry_ShowMessage_DeleteTracks, false);
                    m_bDisplayDeleteMessage = false;
                }
            }

            if (bRemove)
            {
                removeTrackAndFile(mtTarget, trk);

                // Removing the last track brings back the "Start a new recording" hint.
                if (mtTarget.Tracks.Count == 0)
                {
                    // Show the descriptionbox and make it fade in
                    this.BeginStoryboard((Storyboard)this.Resources["fadeInDescriptionBox"]);
                }
            }
        }

        /// <summary>
        /// Removes a recorded track from the project and deletes its file.
        /// </summary>
        private void removeTrackAndFile(IMusicTracks mtTarget, MusicTrack trk)
        {
            // The player lets go of the track before it leaves the collection, so it is never
            // left pointing at a removed track.
            player.DeselectTrackIfSelected(trk);
            mtTarget.Tracks.Remove(trk);

            // Delete the file
            try
            {
                // Deletion failures are only logged; the track stays removed from the list
                // even if its file remains on disk.
                Peru.System.DeleteFile(trk.SourceURI);
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
        }

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            if (TrackListView.SelectedItems.Count > 0)
            {
                IMusicTracks mtTarget = AppInfo.GetProjectAs<IMusicTracks>();
                if (mtTarget != null)
                {
                    // Either the one-shot shortcut flag or a switched-off preference skips the
                    // confirmation.
                    bool bRemove = m_bDeleteWithoutMessage || !m_bDisplayDeleteMessage;

                    if (!bRemove)
                    {
                        MusicStudioMessagebox dlg = new MusicStudioMessagebox(AppInfo.MainWindow, true, true);
                        bRemove = dlg.HandleShowModal(Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DeleteTracks.Caption", "Delete tracks"),
                                    Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DeleteTracks.Text", "Remove the selected tracks from the list?"));
                        if (dlg.IsIgnoredChecked)
                        {
                            mtTarget.SetShowMessageDialogForProject(Constants.Registry_ShowMessage_DeleteTracks, false);
                            m_bDisplayDeleteMessage = false;
                        }
                    }

                    if (bRemove)
                    {
                        // The selection is copied first because removing tracks from the bound
                        // collection changes SelectedItems, and removing while enumerating it
                        // would throw.
                        System.Collections.Generic.List<MusicTrack> lRemoved = new System.Collections.Generic.List<MusicTrack>();
                        foreach (MusicTrack trk in TrackListView.SelectedItems)
                        {
                            lRemoved.Add(trk);
                        }

                        // As in the per-item delete, each track leaves the collection and its
                        // file is deleted.
                        foreach(MusicTrack trk in lRemoved)
                        {
                            removeTrackAndFile(mtTarget, trk);
                        }

                        if (mtTarget.Tracks.Count == 0)
                        {
                            // Show the descriptionbox and make it fade in
                            this.BeginStoryboard((Storyboard)this.Resources["fadeInDescriptionBox"]);
                        }
                    }
                }
            }

            // Reset flag
            m_bDeleteWithoutMessage = false;
            // Repaint the list
            this.InvalidateVisual();
        }

        /// <summary>
        /// Called through the PlayTrackClicked command with the clicked MusicTrack as parameter.
        /// </summary>
        private void PlayTrackClicked_CommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            MusicTrack track = e.Parameter as MusicTrack;

            // Finds the track by reference; if it is not in the page's list (or the parameter is
            // not a MusicTrack) nothing happens and the player stays as it is.
            for (int index = 0, nCnt = PageProperties.Tracks.Count; index < nCnt; index++)
            {
                if (PageProperties.Tracks[index] == track)
                {
                    // Stops current playback before switching so two tracks never overlap.
                    player.Stop();

                    // Ensure the player knows the track that sould be played on play button clicked.
                    if (TrackListView.SelectedIndex == index)
                    {
                        Dispatcher.BeginInvoke((Action<int>)((_index) =>
                        {
                            player.SetProjectTrack(_index);
                            player.Play();
                        }), index);
                    }
                    else
                    {
                        // Otherwise the index is stored and the list is told the player changed
                        // track; the play happens when TrackListView_SelectionChanged later
                        // reports this index.
                        m_nIndex2PlayOnSelectionChanged = index;
                        TrackListView.OnPlayerChangedTrack(player, new RoutedPropertyChangedEventArgs<int>(TrackListView.SelectedIndex, index));
                    }

                    // Expands the player to its full 80 height only if it is collapsed or still
                    // animating.
                    if (player.Height < 80)
                        this.BeginStoryboard((Storyboard)this.Resources["showPlayer"]);
                    break;
                }
            }
        }

        #endregion

        #region Mouse events

        private void TrackListView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking an empty list starts a recording, matching the hint box's button; with
            // tracks present the click passes through normally.
            if (TrackListView.HasItems == false)
            {
                e.Handled = true;
                HandleRecordButtonClicked();
            }
        }

        private void TrackListView_OnItemEdit(MusicStudio.Controls.TrackListView list, int itemIndex)
        {
            IMusicTracks mtTarget = AppInfo.GetProjectAs<IMusicTracks>();
            if (mtTarget == null)
                return;

            // Rejects out-of-range indexes, e.g. -1 or Count, before indexing into the collection.
            if (itemIndex < 0 || itemIndex >= mtTarget.Tracks.Count)
                return;

            MusicTrack track = mtTarget.Tracks[itemIndex];

            if (track == null)
                return;

            // Show the edit dialog
            bool bOpenNext = false;
            // Tags are written to the file only when UpdateTrack returns true; the dialog may
            // replace track through ref, and the updated instance is what gets stored.
            if (EditFileTagsDialog.UpdateTrack(AppInfo.MainWindow, ref track, ref bOpenNext, EditFileTagsDialog.EditableTagsEnum.FLAG_ALL, EditFileTagsDialog.EditableTagsEnum.FLAG_None))
            {
                TrackFileTag ftg = null;
                try
                {
                    // Writes the edited tags into the file at the track's SourceURI; any failure
                    // is reported to the user instead of propagating.
                    ftg = new TrackFileTag(track, track.SourceURI);
                    ftg.Store(true);
                }
                catch (Exception ex)
                {
                    log.Info("RecordPage - store file tags exception");
                    log.Exception(ex);
                    string sMsg = "";
                    // Access denied and missing file get dedicated messages; every other exception
                    // falls back to a general one.
                    if (ex is System.UnauthorizedAccessException)
                        sMsg = Lang._("MusicStudio.Error.StoreFileTags.UnauthorizedAccessException", "Could not write the file tags to file '%FILENAME%', because the access was denied.");
                    else if (ex is System.IO.FileNotFoundException)
                        sMsg = Lang._("MusicStudio.Error.StoreFileTags.FileNotFoundException", "Could not write the file tags to file '%FILENAME%', because it is missing.");
                    else
                        sMsg = Lang._("MusicStudio.Error.StoreFileTags.GeneralException", "Could not write the file tags to file '%FILENAME%'.");
                    
                    // The %FILENAME% placeholder in each message is filled with the file name of
                    // the track's source.
                    sMsg = sMsg.Replace("%FILENAME%", track.SourceURI.Filename);

                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), sMsg, false);
                }
                finally
                {
                    // Disposed in finally so the tag object is released on both success and
                    // failure, including when its constructor threw and ftg is still null.
                    if (ftg != null)
                        ftg.Dispose();
                    ftg = null;
                }
            }
        }
        #endregion
    }
}
