/*
 * Runs a wizard page that loads one audio file into the track editor, lets the user place a start
 * and an end cut marker, previews playback, and stores the trimmed result in the project. A file
 * comes in by dialog or drop and is loaded by a background worker while a progress window blocks
 * navigation. The completion handler puts the last loaded track into the editor and starts a fresh
 * cut undo history. Nearly every edit calls updateCutStartEndEditorPageDataContext, which
 * refreshes the buttons and rebuilds the player's AudioSource, muting the cut-away parts when the
 * toggle is on. OnLeave saves the untrimmed tracks and markers, and OnEnter puts them back when
 * the user returns.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System;
using Common.Logging.Interfaces;
using Peru;
using MusicStudio.Classes;
using MusicStudio.Controls;
using MusicStudio.Dialogs;
using MusicStudio.Classes.Editor;
using System.Windows.Documents;
using System.ComponentModel;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;
using MusicStudio.Classes.Projects;

namespace MusicStudio.Pages.Editor
{
	/// <summary>
	/// Interaction logic for CutStartEndEditorPage.xaml
	/// </summary>
	public partial class CutStartEndEditorPage : WizardPage
	{
		/// <summary>
		/// Non-null while a load's progress window is shown; showProgress and hideProgress create
		/// and clear it.
		/// </summary>
		private ProgressWindow m_progressWindow;
		/// <summary>
		/// Set by the abort click or by a close request during a load; the progress callback
		/// returns its negation.
		/// </summary>
		private bool m_bAborted;
		/// <summary>
		/// Set when the main window is closed during a load, so that the completion handler shuts
		/// the application down.
		/// </summary>
		private bool m_bShutDown;
		/// <summary>
		/// Non-null only while a load runs; MainWindow_Closing uses it to tell whether closing must
		/// wait.
		/// </summary>
		private Common.AshBackgroundWorker m_loadItemsBackgroundWorker;
		private CancelEventHandler mainWindowClosing;
		private EditTracksPageContextBase m_pCutStartEndDataContext;
		/// <summary>
		/// Untrimmed tracks saved by OnLeave when moving forward; OnEnter restores them when the
		/// user comes back.
		/// </summary>
		private List<MusicStudio.Classes.Editor.Track> m_SourceTrackList;
		/// <summary>
		/// Cut marker positions saved with m_SourceTrackList and restored with it.
		/// </summary>
		private List<double> m_CutMarkerList;

		public CutStartEndEditorPage()
		{
			InitializeComponent();

			HelpTopic = Constants.HelpTopic_CutStartEndEditorPage;
			PageTitle = Ash_Lang2.Interop.Lang._("MusicStudio.Editor.CutStartEndEditorPage.Title", "Cut start and end of your audio file");

			TracksEditor.AllowDrop = true;
			TracksEditor.Drop += TracksEditor_Drop;

			Player.AudioSource = null;
			Player.SetTitleAndAlbumVisibility(false);
			Player.DoAllowTracklistNavigation = false;
			Player.SetTitleAndAlbum(null, null);
			Player.PlayerPosition += Player_PlayerPosition;
			Player.PlayButtonClick += Player_PlayButtonClick;
			Player.PauseButtonClick += Player_PauseButtonClick;
			Player.PlayerStopped += Player_PlayerStopped;

			TracksEditor.PropertyChanged += TracksEditor_PropertyChanged;

			m_SourceTrackList = null;
			m_CutMarkerList = null;

			mainWindowClosing = new CancelEventHandler(MainWindow_Closing);

			m_pCutStartEndDataContext = new EditTracksPageContextBase();
			// The undo, redo and cursor text bindings in the XAML read IsUndoEnabled,
			// IsRedoEnabled and CursorTimestamp from this context object.
			UndoButton.DataContext = m_pCutStartEndDataContext;
			RedoButton.DataContext = m_pCutStartEndDataContext;
			SetCursorText.DataContext = m_pCutStartEndDataContext;

			// With no track loaded yet, this first refresh disables the cut, zoom, mute and cursor
			// controls.
			updateCutStartEndEditorPageDataContext();
		}

		private bool Player_PauseButtonClick(Player sender)
		{
			// Re-enables the mute toggle, which Player_PlayButtonClick disabled, through the
			// application dispatcher.
			Application.Current.Dispatcher.BeginInvoke(new Action(() =>
			{
				MuteCutRegions.IsEnabled = true;
			}));

			return true;
		}

		private void Player_PlayerStopped(Player sender)
		{
			// Only touches the toggle if playback had disabled it; Invoke runs the change on the
			// UI thread before returning.
			if (!MuteCutRegions.IsEnabled)
			{
				Application.Current.Dispatcher.Invoke(new Action(() =>
				{
					MuteCutRegions.IsEnabled = true;
				}));
			}
		}

		private void TracksEditor_Drop(object sender, System.Windows.DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Handled = true; // BEWARE: set event to handled, so the parent control doesn't receive the message after we handled it!

				// The break at the end of the loop means only the first dropped path is loaded.
				var paths = e.Data.GetData(DataFormats.FileDrop) as string[];
				if (paths != null && paths.Length > 0)
				{
					string sLastOpenFilePath = string.Empty;

					List<string> files = new List<string>();
					foreach (string path in paths)
					{
						log.Info("CutRoomPage.openFile - Add to load: " + path);
						files.Add(path);

						//remember last file path
						if (string.IsNullOrWhiteSpace(sLastOpenFilePath))
						{
							Peru.Uri uri = Pathes.NativePathToUri(path);
							if (uri.ParentFolderURI != null)
							{
								sLastOpenFilePath = uri.ParentFolderURI.ToString();
							}
						}
						break;
					}

					// Loads at insert position 0 with no fade-in or fade-out, the same as
					// openFile.
					loadTrack(files, 0, 0, 0);
				}
			}
		}

		~CutStartEndEditorPage()
		{
		}

		private void MainWindow_Closing(object sender, CancelEventArgs e)
		{
			// With no load running, the window closes normally.
			if (m_loadItemsBackgroundWorker == null)
			{
				return;
			}

			// Closing is postponed: the worker is cancelled and
			// worker_loadItemsBackgroundCompleted calls Application.Current.Shutdown once it sees
			// m_bShutDown.
			e.Cancel = true;
			m_bShutDown = true;
			m_bAborted = true;

			if (m_loadItemsBackgroundWorker != null)
			{
				m_loadItemsBackgroundWorker.CancelAsync();
			}
		}

		private bool Player_PlayButtonClick(Player sender)
		{
			// The toggle stays disabled during playback because updateAudioSource stops the player
			// and swaps its source.
			MuteCutRegions.IsEnabled = false;

			// Playback starts at the start of the current selection.
			Player.PlayStartOffset = TracksEditor.SelectedRange.From;
			return true;
		}

		private void Player_PlayerPosition(Player sender, double fCurrentPosition, double fDuration)
		{
			MusicStudio.Interop.Player.PlayerState currentState = Player.LastEventPlayerState;
			// Moves the editor's marker while playing, or whenever the reported position differs
			// from it. Unless paused, playback stops once the marker reaches the end of the
			// selection.
			if (currentState == MusicStudio.Interop.Player.PlayerState.Play ||
				!MusicStudio.Classes.Utils.IsDoubleEqual(TracksEditor.Control.PlayerMarker, fCurrentPosition, double.Epsilon))
			{
				TracksEditor.Control.PlayerMarker = fCurrentPosition;
				if (currentState != MusicStudio.Interop.Player.PlayerState.Pause &&
				(TracksEditor.Control.PlayerMarkerReachedSelectionEnd()))
				{
					Player.Stop();
				}
			}
		}

		private void AddButton_Click(object sender, RoutedEventArgs e)
		{
			openFile();
		}

		private void CutButton_Click(object sender, RoutedEventArgs e)
		{
			if (sender == CutStartButton)
			{
				// Index 0 is the start cut marker and index 1 the end cut marker; the shortcuts
				// reuse this handler with null event args.
				TracksEditor.MoveCutMarkerToCurrentPosition(0);
			}
			else if (sender == CutEndButton)
			{
				TracksEditor.MoveCutMarkerToCurrentPosition(1);
			}

			updateCutStartEndEditorPageDataContext();
		}

		private void setViewLinePosition()
		{
			// A typed timestamp within the longest track duration becomes a point selection. A
			// larger one moves the cursor to the end, and the text box is synced back to that
			// position.
			double maxDouration = TracksEditor.Control.GetMaxDuration();
			if (m_pCutStartEndDataContext.CursorTimestamp <= maxDouration)
			{
				TracksEditor.SelectedRange = new Range(m_pCutStartEndDataContext.CursorTimestamp);
			}
			else
			{
				TracksEditor.Control.SetCursorToEnd();
				m_pCutStartEndDataContext.CursorTimestamp = TracksEditor.SelectedRange.From;
			}
		}

		private void ZoomInButton_Click(object sender, RoutedEventArgs e)
		{
			TracksEditor.Control.ZoomIn();
		}

		private void ZoomOutButton_Click(object sender, RoutedEventArgs e)
		{
			TracksEditor.Control.ZoomOut();
		}

		private void ZoomAllButton_Click(object sender, RoutedEventArgs e)
		{
			TracksEditor.Control.ZoomAll();
		}

		private void editUndo_Click(object sender, RoutedEventArgs e)
		{
			TracksEditor.TrackManager.UndoCut();
			TracksEditor.Control.SelectedTrack = null;

			updateCutStartEndEditorPageDataContext();
		}

		private void editRedo_Click(object sender, RoutedEventArgs e)
		{
			TracksEditor.TrackManager.RedoCut();
			TracksEditor.Control.SelectedTrack = null;

			updateCutStartEndEditorPageDataContext();
		}

		private void TracksEditor_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals(EditTracksEditor.SelectionRangePropertyName))
			{
				updateCutStartEndEditorPageDataContext();
			}
		}

		/// <summary>
		/// Runs after loads, cuts, undo, redo and selection changes. Controls are enabled only when
		/// a track exists, and the mute toggle stays off while the app player is playing. Because
		/// it ends in updateAudioSource, every call stops the player and replaces its source.
		/// </summary>
		private void updateCutStartEndEditorPageDataContext()
		{
			var hasTrack = (TracksEditor.TrackManager.TrackCount() > 0);

			CutStartButton.IsEnabled = hasTrack;
			CutEndButton.IsEnabled = hasTrack;

			MuteCutRegions.IsEnabled = hasTrack && (AppInfo.Player == null || AppInfo.Player.State != MusicStudio.Interop.Player.PlayerState.Play);

			ZoomInButton.IsEnabled = hasTrack;
			ZoomOutButton.IsEnabled = hasTrack;
			ZoomAllButton.IsEnabled = hasTrack;

			SetCursorText.IsEnabled = hasTrack;

			m_pCutStartEndDataContext.IsRedoEnabled = TracksEditor.TrackManager.CanDoRedoCut;
			m_pCutStartEndDataContext.IsUndoEnabled = TracksEditor.TrackManager.CanDoUndoCut;

			m_pCutStartEndDataContext.CursorTimestamp = TracksEditor.SelectedRange.From;

			updateAudioSource();
		}

		private bool openFile()
		{
			System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();

			//get last file path and pre-set it
			string sLastOpenFilePath = AppInfo.ValueStore.LoadString(Constants.Registry_Pages_Editor_EditTracks_OpenFilePath, string.Empty);
			if ((!string.IsNullOrWhiteSpace(sLastOpenFilePath)) &&
				(Peru.System.FileExists(Pathes.NativePathToUri(sLastOpenFilePath))))
			{
				dialog.InitialDirectory = Pathes.UriToNativePath(new Peru.Uri(sLastOpenFilePath));
			}

			bool ret = false;
			dialog.FilterIndex = 0;
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				string sNewOpenFilePath = string.Empty;

				List<string> files = new List<string>();
				// All selected paths are passed on, but the completion handler keeps only the last
				// loaded track.
				foreach (string path in dialog.FileNames)
				{
					log.Info("CutRoomPage.openFile - Add to load: " + path);
					files.Add(path);

					//remember last file path
					if (string.IsNullOrWhiteSpace(sNewOpenFilePath))
					{
						Peru.Uri uri = Pathes.NativePathToUri(path);
						if (uri.ParentFolderURI != null)
						{
							sNewOpenFilePath = uri.ParentFolderURI.ToString();
						}
					}
				}

				//remember last file path
				if (!string.IsNullOrWhiteSpace(sNewOpenFilePath))
				{
					// Stores the parent folder of the first selected file for the next dialog.
					AppInfo.ValueStore.StoreString(Constants.Registry_Pages_Editor_EditTracks_OpenFilePath, sNewOpenFilePath);
				}

				loadTrack(files, 0, 0, 0);

				ret = true;
			}

			dialog.Dispose();
			dialog = null;

			return ret;
		}

		private void loadTrack(List<string> tracks, double fInsertPosition, double fFadeInDuration, double fFadeOutDuration)
		{
			showProgress();

			LoadItemsBackgroundWorker worker = new LoadItemsBackgroundWorker();
			worker.OnReportProgress += worker_loadItemsBackgroundProgress;
			worker.RunWorkerCompleted += worker_loadItemsBackgroundCompleted;
			// Keeping the worker lets MainWindow_Closing cancel it and delay application shutdown
			// until it completes.
			m_loadItemsBackgroundWorker = worker;
			worker.startAsync(tracks, fInsertPosition, fFadeInDuration, fFadeOutDuration);
		}

		private void worker_loadItemsBackgroundCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// A close requested during loading was cancelled in MainWindow_Closing and is carried
			// out here.
			if (m_bShutDown)
			{
				Application.Current.Shutdown();
			}

			log.Info("worker_loadItemsBackgroundCompleted");
			if (!e.Cancelled)
			{
				LoadItemsBackgroundWorker.WorkerResult result = (LoadItemsBackgroundWorker.WorkerResult)e.Result;

				if ((result.ErrorUris != null) &&
					(result.ErrorUris.Count > 0))
				{
					string sErrors = string.Empty;
					bool bStopped = false;
					// Lists at most six names, then "..." and the last failing file. With 10
					// errors, iMaxErrors reaches -1 after the sixth name, so the message shows
					// names 1–6, "..." and name 10; with exactly six it shows the six.
					int iMaxErrors = 5;
					foreach (string sErrorUri in result.ErrorUris)
					{
						Peru.Uri uri = MusicStudio.Classes.Utils.PeruUriFromString(sErrorUri);
						string sFileName = Common.Util.GetFilenameFromUriWithoutQuotes(uri);
						uri.Dispose();

						if (sErrors != string.Empty)
						{
							sErrors += "\n";
						}
						sErrors += sFileName;

						iMaxErrors--;
						if (iMaxErrors < 0 && sErrorUri != result.ErrorUris[result.ErrorUris.Count - 1])
						{
							bStopped = true;
							break;
						}
					}

					if (bStopped)
					{
						Peru.Uri uri = MusicStudio.Classes.Utils.PeruUriFromString(result.ErrorUris[result.ErrorUris.Count - 1]);
						string sFileName = Common.Util.GetFilenameFromUriWithoutQuotes(uri);
						uri.Dispose();

						sErrors += "\n";
						sErrors += "...\n";
						sErrors += sFileName;
					}

					string sCaption = Ash_Lang2.Interop.Lang._("MusicStudio.EditTracksPage.CouldNotOpenFiles.Caption", "Could not open files");
					string sMessage = Ash_Lang2.Interop.Lang._("MusicStudio.EditTracksPage.CouldNotOpenFiles.Message1", "Error loading:\n%FILES%\nPlease install a codec pack and restart the application. For help, please contact our free customer service at support@vendor.example").Replace("%FILES%", sErrors);

					MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, sCaption, sMessage, false);
				}


				// Measured before ClearRows, so it records whether the editor was empty before
				// this load.
				bool bNoTracks = TracksEditor.TrackManager.TrackCount() == 0;

				TracksEditor.TrackManager.ClearRows();

				// Loading replaces the editor content, so the old cut history is dropped.
				// CreateUndoPointCut below makes the freshly loaded state the first undo point.
				TracksEditor.TrackManager.ClearUndoStackCut(false);

				if (result.Tracks.Count > 0)
				{
					// Only the last loaded track is used, and it is placed at time 0.
					MusicStudio.Classes.Editor.Track track = result.Tracks[result.Tracks.Count - 1];
					track.TrackStart = 0;
					TracksEditor.TrackManager.AddTrack(track);

					TracksEditor.Control.ZoomAll();
				}

				// Resets the start and end cut markers to match the new content.
				TracksEditor.ReInitStartEndCutMarkers();

				//get current project
				IProject project = AppInfo.GetProjectAs<IProject>();
				if (project != null)
				{
					// Once a track is loaded, the project's CloseAppWithoutMessage flag is
					// cleared.
					if ((TracksEditor.TrackManager.TrackCount() > 0) && project.CloseAppWithoutMessage)
					{
						project.CloseAppWithoutMessage = false;
					}
				}

				if (bNoTracks)
				{
					TracksEditor.Control.ZoomAll();
				}
				TracksEditor.TrackManager.CreateUndoPointCut();

				updateCutStartEndEditorPageDataContext();
			}

			// Runs even after cancellation, so navigation is re-enabled and the worker reference
			// is cleared. A later close then passes through MainWindow_Closing.
			hideProgress();

			m_loadItemsBackgroundWorker = null;
		}

		public bool worker_loadItemsBackgroundProgress(Peru.Uri uri, double fProgress)
		{
			// Marshals the progress update onto this page's dispatcher; fProgress is a fraction,
			// scaled by the window's Maximum.
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				m_progressWindow.Progress = m_progressWindow.Maximum * fProgress;
			}));

			// Returns false once the abort click or a close request has set m_bAborted.
			return !m_bAborted;
		}

		private bool updateAudioSource()
		{
			// With the mute toggle checked, silent fades cover everything before the first cut
			// marker and everything after the last one. With markers at 5 and 60 on a 200 s track,
			// the fades span 0–5 and 60–200, a duration of 140.
			bool bMuteCutRegions = MuteCutRegions.IsChecked == true;

			var tracklist = TracksEditor.TrackManager.CreateTrackList(bMuteCutRegions);
			if (bMuteCutRegions)
			{
				TrackModifierFade modifier = new TrackModifierFade();
				modifier.StartValue = 0;
				modifier.EndValue = 0;

				var cutmarkers = TracksEditor.Control.CutMarkers;
				var fStartCutMarker = cutmarkers.Min();
				if (fStartCutMarker > 0)
				{
					modifier.Timestamp = 0;
					modifier.Duration = fStartCutMarker;
					tracklist[0].TrackModifier.Add(modifier);
				}

				var fBehindCutStart = cutmarkers.Max();
				if (fBehindCutStart < tracklist[0].SourceEndTime)
				{
					// The second range gets a clone so it is not the same modifier object already
					// added for the first range.
					modifier = (TrackModifierFade)modifier.Clone();
					modifier.Timestamp = fBehindCutStart;
					modifier.Duration = tracklist[0].SourceEndTime - fBehindCutStart;
					tracklist[0].TrackModifier.Add(modifier);
				}
			}

			AudioSource audioSource = new MusicStudio.Interop.Classes.AudioSource(TrackXmlWriter.createXmlFromTracklist(tracklist), 44100, 2, 2);
			// The stop and the source swap run under AppInfo.PlayerLock, the same lock OnLeave
			// uses when it clears the source.
			lock (AppInfo.PlayerLock)
			{
				Player.Stop();
				Player.AudioSource = audioSource;
			}

			return true;
		}

		private void showProgress()
		{
			bool bBlurBackground = true;
			// A second load while a progress window is still shown replaces that window without
			// blurring the background again.
			if (m_progressWindow != null)
			{
				bBlurBackground = false;
				m_progressWindow.HideWindow();
			}

			m_progressWindow = new ProgressWindow(AppInfo.MainWindow);
			AppInfo.Wizard.NavigationControl.NextButtonEnabled = false;
			AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = false;
			AppInfo.IsHelpButtonEnabled = false;
			AppInfo.IsHomeButtonEnabled = false;

			// Clears the selection before loading.
			TracksEditor.SelectedRange = new Range();

			m_progressWindow.IsIndeterminate = false;
			m_progressWindow.Text = Ash_Lang2.Interop.Lang._("MusicStudio.Pages.Editor.ProgressWindow.Abortlabel", "Click here to abort");
			m_progressWindow.AbortClick += m_progressWindow_AbortClick;

			m_progressWindow.CenterOnParent(AppInfo.MainWindow);
			m_progressWindow.ShowWindow();

			if (bBlurBackground)
			{
				AppInfo.MainWindow.BlurBackground();
			}

			// Reset last so that an abort from an earlier load does not cancel the new one.
			m_bAborted = false;
		}

		private void m_progressWindow_AbortClick(object sender, EventArgs e)
		{
			m_bAborted = true;
		}

		private void hideProgress()
		{
			if (m_progressWindow == null)
			{
				return;
			}

			m_progressWindow.HideWindow();
			// Undoes the blur and the navigation lock set by showProgress.
			AppInfo.MainWindow.RevertBackground();

			AppInfo.Wizard.NavigationControl.NextButtonEnabled = true;
			AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = true;
			AppInfo.IsHelpButtonEnabled = true;
			AppInfo.IsHomeButtonEnabled = true;

			m_progressWindow = null;
		}

		protected override void doInitShortCuts()
		{
			// Each command string registered here must match a case in doExecuteShortCut.
			AddShortCut(new KeyGesture(Key.Home, ModifierKeys.None, Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Key.Home", "Home")),
				"Home", Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Editor.Home", "Moves the selection marker to start."));
			AddShortCut(new KeyGesture(Key.End, ModifierKeys.None, Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Key.End", "End")),
				"End", Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Editor.End", "Moves the selection marker to end."));

			AddShortCut(new KeyGesture(Key.Return, ModifierKeys.None, Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Key.Enter", "Enter")),
				"SetCursorTimestamp", Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Editor.SetCursorTimestamp", "Moves the selection marker to the time index you entered in the text box below the editor."));

			AddShortCut(new KeyGesture(Key.Z, ModifierKeys.Control, Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Key.Ctrl+Z", "Ctrl+Z")),
				"Undo", Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Undo", "Undo the last action."));

			AddShortCut(new KeyGesture(Key.Y, ModifierKeys.Control, Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Key.Ctrl+Y", "Ctrl+Y")),
				"Redo", Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Redo", "Repeat the last undone action."));

			AddShortCut(new KeyGesture(Key.S, ModifierKeys.Control, Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Key.Ctrl+S", "Ctrl+S")),
				"MoveStartCut", Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.CutStartEnd.MoveStartCut", "Moves the start of the cutting area to the current position."));

			AddShortCut(new KeyGesture(Key.E, ModifierKeys.Control, Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Key.Ctrl+E", "Ctrl+E")),
				"MoveEndCut", Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.CutStartEnd.MoveEndCut", "Moves the end of the cutting area to the current position."));

			AddShortCut(new KeyGesture(Key.Right, ModifierKeys.None, Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Key.RightArrow", "Right Arrow")),
				"Right", Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Editor.MoveRight", "Moves the selection marker 1 second ahead."));

			AddShortCut(new KeyGesture(Key.Left, ModifierKeys.None, Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Key.LeftArrow", "Left Arrow")),
				"Left", Ash_Lang2.Interop.Lang._("MusicStudio.Shortcut.Editor.MoveLeft", "Moves the selection marker 1 second backwards."));
		}

		protected override bool doExecuteShortCut(string sCommand)
		{
			if (!isRegisteredShortCutCommand(sCommand))
			{
				return false;
			}

			switch (sCommand)
			{
				case "Home":
					TracksEditor.Control.SetCursortToHome(); break;

				case "End":
					TracksEditor.Control.SetCursorToEnd(); break;

				case "SetCursorTimestamp":
					// Moving focus off the text box pushes its text into CursorTimestamp, because
					// a TextBox Text binding updates its source on lost focus. setViewLinePosition
					// then reads that value, and focus returns to the box afterwards.
					InsertFileButton.Focus();
					setViewLinePosition();
					SetCursorText.Focus();
					break;

				case "Undo":
					editUndo_Click(null, null); break;

				case "Redo":
					editRedo_Click(null, null); break;

				case "MoveStartCut":
					CutButton_Click(CutStartButton, null); break;

				case "MoveEndCut":
					CutButton_Click(CutEndButton, null); break;

				case "Left":
					// Moves the selected marker by one second; only the undo and redo flags are
					// refreshed here, not the audio source.
					TracksEditor.Control.MoveSelectedMarker(-1);

					m_pCutStartEndDataContext.IsRedoEnabled = TracksEditor.TrackManager.CanDoRedoCut;
					m_pCutStartEndDataContext.IsUndoEnabled = TracksEditor.TrackManager.CanDoUndoCut;
					break;

				case "Right":
					TracksEditor.Control.MoveSelectedMarker(1);

					m_pCutStartEndDataContext.IsRedoEnabled = TracksEditor.TrackManager.CanDoRedoCut;
					m_pCutStartEndDataContext.IsUndoEnabled = TracksEditor.TrackManager.CanDoUndoCut;
					break;

				default: return base.doExecuteShortCut(sCommand);
			}

			return true;
		}

		public override bool CanLeavePage(bool nextPage)
		{
			if (!base.CanLeavePage(nextPage))
			{
				return false;
			}

			if (nextPage)
			{
				if (TracksEditor.TrackManager.TrackCount() == 0)
				{
					MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Ash_Lang2.Interop.Lang._("MusicStudio.Messages.Information.Caption", "Information"), Ash_Lang2.Interop.Lang._("MusicStudio.CutStartEndEditorPage.Message.NoTracks.Text", "Please add the file you want to cut."), false);
					return false;
				}
				// Leaving forward needs a track and exactly two cut markers, because OnLeave
				// builds the trimmed range from them and logs markers 0 and 1.
				if (TracksEditor.TrackManager.CutMarkers.Count != 2)
				{
					MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Ash_Lang2.Interop.Lang._("MusicStudio.Messages.Information.Caption", "Information"), Ash_Lang2.Interop.Lang._("MusicStudio.CutStartEndEditorPage.Message.NoCuts.Text", "Please set a cut mark at the beginning and end."), false);
					return false;
				}
			}

			return true;
		}

		public override void OnEnter(bool nextPage)
		{
			base.OnEnter(nextPage);

			// Coming back from the next page, the untrimmed tracks saved by OnLeave replace the
			// editor content and the saved markers are put back. The saved lists are consumed, so
			// this happens once per return.
			if (!nextPage && m_SourceTrackList != null && m_SourceTrackList.Count > 0)
			{
				TracksEditor.TrackManager.ClearRows();
				foreach (MusicStudio.Classes.Editor.Track track in m_SourceTrackList)
				{
					TracksEditor.TrackManager.AddTrack(track);
				}
				m_SourceTrackList.Clear();
				m_SourceTrackList = null;

				if (m_CutMarkerList != null && m_CutMarkerList.Count > 0 && TracksEditor.TrackManager.HasTracks())
				{
					TracksEditor.Control.CutMarkers.Clear();
					TracksEditor.Control.CutMarkers = new List<double>(m_CutMarkerList);
				}

				TracksEditor.Control.ZoomAll();
			}
		}

		public override void OnEntered(bool nextPage)
		{
			base.OnEntered(nextPage);

			// Subscribed while the page is shown and removed in OnLeave, so there is one
			// subscription at a time.
			AppInfo.MainWindow.MainWindowClosing += mainWindowClosing;
		}

		public override void OnLeave(bool nextPage)
		{
			base.OnLeave(nextPage);

			// The player is released and its source cleared under AppInfo.PlayerLock before the
			// page is left.
			Player.ReleasePlayer();
			lock (AppInfo.PlayerLock)
			{
				Player.AudioSource = null;
			}

			AppInfo.MainWindow.MainWindowClosing -= mainWindowClosing;

			if (nextPage)
			{
				// Saves copies of the markers and the untrimmed tracks before the TrackManager
				// content is cut, so OnEnter can restore them on return.
				m_CutMarkerList = new List<double>(TracksEditor.Control.CutMarkers);

				m_SourceTrackList = TracksEditor.TrackManager.CreateTrackList(false);

				// The range spans the two cut markers; every copy produced from it is moved to
				// start at time 0.
				Range range = new Range(TracksEditor.Control.CutMarkers);
				foreach (var track in m_SourceTrackList)
				{
					foreach (var trackNew in TracksEditor.TrackManager.CopySelectionDeleteRest(track, range, false))
					{
						trackNew.TrackStart = 0;
					}
				}

				// The TrackManager content after CopySelectionDeleteRest becomes the project's
				// track XML, and the first source track's Uri becomes its SourceUri.
				var trackXmlList = TrackXmlWriter.createXmlListFromTrackManager(TracksEditor.TrackManager);
				((CutRoomProject)AppInfo.Project).TrackXmlList = trackXmlList;
				((CutRoomProject)AppInfo.Project).SourceUri = m_SourceTrackList[0].Uri;

				log.Info("Start-End cut marks: " + TracksEditor.Control.CutMarkers[0] + " - " + TracksEditor.Control.CutMarkers[1]);
			}
		}

		private void MuteCutRegions_Click(object sender, RoutedEventArgs e)
		{
			// Toggling mute only rebuilds the audio source, which stops playback.
			updateAudioSource();
		}

		private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
	}
}
