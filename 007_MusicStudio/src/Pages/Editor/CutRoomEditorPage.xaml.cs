/*
 * The audio splitter's page: one recording is loaded into a single-row editor and cut markers are
 * set at the play position, at the silences (AutoCutMarker with the project's level and shortest
 * piece), dragged or deleted on the canvas. Leaving forward splits the track at the markers and
 * stores one track XML per piece in the CutRoomProject; coming back restores the untrimmed track
 * and its markers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using MusicStudio.Classes;
using MusicStudio.Classes.Editor;
using MusicStudio.Classes.Projects;
using MusicStudio.Dialogs;

namespace MusicStudio.Pages.Editor
{
    public partial class CutRoomEditorPage : WizardPage
    {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Taken once in the constructor; all auto-cut settings, piece XML and the source URI go to
        /// this instance.
        /// </summary>
        private CutRoomProject m_project;
        /// <summary>
        /// Bound to the undo and redo buttons; update sets its two enabled flags from the track
        /// manager.
        /// </summary>
        private EditTracksPageContextBase m_dataContext = new EditTracksPageContextBase();
        /// <summary>
        /// Exists only from loadTrack until the worker completes, then set to null.
        /// </summary>
        private ProgressWindow m_progressWindow;
        /// <summary>
        /// Set by the abort click; the load's progress callback returns its negation.
        /// </summary>
        private bool m_bAborted;
        /// <summary>
        /// The untrimmed track and its markers, kept by OnLeave for a return to this page.
        /// </summary>
        private List<Track> m_sourceTrackList;
        /// <summary>
        /// A copy of the canvas markers made on a forward leave, so splitting the track cannot
        /// change the markers restored on return.
        /// </summary>
        private List<double> m_cutMarkerList;

        public CutRoomEditorPage()
        {
            InitializeComponent();
            HelpTopic = Constants.HelpTopic_CutRoomEditorPage;
            PageTitle = Ash_Lang2.Interop.Lang._("MusicStudio.Editor.CutRoomEditorPage.Title", "Split your recording into tracks");

            m_project = AppInfo.GetProjectAs<CutRoomProject>();
            // The auto-cut controls bind directly to the project's level, length and AutoCut
            // settings.
            AutoCutPanel.DataContext = m_project;
            UndoButton.DataContext = m_dataContext;
            RedoButton.DataContext = m_dataContext;

            TracksEditor.AllowDrop = true;
            TracksEditor.Drop += TracksEditor_Drop;
            // Every editor property change runs update, which also hands the player a fresh source
            // and so stops playback.
            TracksEditor.PropertyChanged += (sender, e) => update();

            InsertFileButton.Click += (sender, e) => openFile();
            ZoomInButton.Click += (sender, e) => TracksEditor.Control.ZoomIn();
            ZoomOutButton.Click += (sender, e) => TracksEditor.Control.ZoomOut();
            ZoomAllButton.Click += (sender, e) => TracksEditor.Control.ZoomAll();
            UndoButton.Click += (sender, e) => { TracksEditor.TrackManager.UndoCut(); update(); };
            RedoButton.Click += (sender, e) => { TracksEditor.TrackManager.RedoCut(); update(); };
            // Both marker buttons go through setCutMarkers, so each marker change gets its own cut
            // undo point.
            SetCutMarkerButton.Click += (sender, e) => setCutMarkers(TracksEditor.Control.SetCutMarker);
            AutoCutButton.Click += (sender, e) => setCutMarkers(autoCut);

            Player.AudioSource = null;
            Player.SetTitleAndAlbumVisibility(false);
            Player.DoAllowTracklistNavigation = false;
            // The player's position drives the editor's play marker while playing.
            Player.PlayerPosition += (sender, fPosition, fDuration) => TracksEditor.Control.PlayerMarker = fPosition;
            Player.PlayButtonClick += sender =>
            {
                // Playback starts at the start of the editor's selection.
                Player.PlayStartOffset = TracksEditor.Control.SelectionRange.From;
                return true;
            };

            // No track is loaded yet, so this disables the tools and gives the player an empty
            // track list.
            update();
        }

        /// <summary>
        /// Enables the tools when a track is loaded, follows the cut undo history and gives the
        /// player the current track (which stops it).
        /// </summary>
        private void update()
        {
            bool bHasTrack = TracksEditor.TrackManager.TrackCount() > 0;
            foreach (UIElement element in new UIElement[] { SetCutMarkerButton, AutoCutButton, ZoomInButton, ZoomOutButton, ZoomAllButton })
            {
                element.IsEnabled = bHasTrack;
            }
            m_dataContext.IsUndoEnabled = TracksEditor.TrackManager.CanDoUndoCut;
            m_dataContext.IsRedoEnabled = TracksEditor.TrackManager.CanDoRedoCut;

            var source = new MusicStudio.Interop.Classes.AudioSource(TrackXmlWriter.createXmlFromTracklist(TracksEditor.TrackManager.CreateTrackList(false)), 44100, 2, 2);
            // Stop and the source swap happen under AppInfo.PlayerLock, so other holders of that
            // lock never see the player between the two steps.
            lock (AppInfo.PlayerLock)
            {
                Player.Stop();
                Player.AudioSource = source;
            }
        }

        private void setCutMarkers(Action setMarkers)
        {
            // The undo point is recorded after the markers change, so undo returns to the markers
            // before this action.
            setMarkers();
            TracksEditor.TrackManager.CreateUndoPointCut();
            update();
        }

        private void autoCut()
        {
            // The project's level and shortest piece are read at the time of the call, so changes
            // in the auto-cut panel apply to the next run.
            TracksEditor.Control.AutoCutMarker(m_project.AutoCutVolLevel, m_project.AutoCutLength);
        }

        private void openFile()
        {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            // The last folder is stored as a URI string and converted to a native path for the
            // dialog.
            string sFolder = AppInfo.ValueStore.LoadString(Constants.Registry_Pages_Editor_EditTracks_OpenFilePath, string.Empty);
            if (!string.IsNullOrWhiteSpace(sFolder))
            {
                dialog.InitialDirectory = Peru.Pathes.UriToNativePath(new Peru.Uri(sFolder));
            }
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The chosen file's parent folder is remembered for the next dialog.
                Peru.Uri folder = Peru.Pathes.NativePathToUri(dialog.FileName).ParentFolderURI;
                if (folder != null)
                {
                    AppInfo.ValueStore.StoreString(Constants.Registry_Pages_Editor_EditTracks_OpenFilePath, folder.ToString());
                }
                loadTrack(dialog.FileName);
            }
            dialog.Dispose();
        }

        private void TracksEditor_Drop(object sender, DragEventArgs e)
        {
            string[] paths = e.Data.GetData(DataFormats.FileDrop) as string[];
            // Only the first dropped file is loaded; any others are ignored. The drop is only
            // marked handled when it carried files.
            if (paths != null && paths.Length > 0)
            {
                e.Handled = true;
                loadTrack(paths[0]);
            }
        }

        /// <summary>
        /// Loads the file on a background worker behind a progress window that locks the wizard.
        /// </summary>
        private void loadTrack(string sFile)
        {
            log.Info("CutRoomEditorPage.loadTrack: " + sFile);
            // Reset for each load, so an abort of an earlier load does not stop this one.
            m_bAborted = false;
            m_progressWindow = new ProgressWindow(AppInfo.MainWindow);
            m_progressWindow.IsIndeterminate = false;
            m_progressWindow.Text = Ash_Lang2.Interop.Lang._("MusicStudio.Pages.Editor.ProgressWindow.Abortlabel", "Click here to abort");
            m_progressWindow.AbortClick += (sender, e) => m_bAborted = true;
            m_progressWindow.CenterOnParent(AppInfo.MainWindow);
            m_progressWindow.ShowWindow();
            AppInfo.MainWindow.BlurBackground();
            // Navigation, help and home are disabled so the page cannot be left while loading;
            // worker_RunWorkerCompleted turns them back on.
            setNavigationEnabled(false);

            LoadItemsBackgroundWorker worker = new LoadItemsBackgroundWorker();
            worker.OnReportProgress += (uri, fProgress) =>
            {
                // The callback runs off the UI thread, so the progress is posted through the
                // Dispatcher. fProgress is scaled by Maximum: with Maximum 100, 0.25 shows 25.
                Dispatcher.BeginInvoke(new Action(() => m_progressWindow.Progress = m_progressWindow.Maximum * fProgress));
                return !m_bAborted;
            };
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            worker.startAsync(new List<string> { sFile }, 0, 0, 0);
        }

        private void setNavigationEnabled(bool bEnabled)
        {
            AppInfo.Wizard.NavigationControl.NextButtonEnabled = bEnabled;
            AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = bEnabled;
            AppInfo.IsHelpButtonEnabled = bEnabled;
            AppInfo.IsHomeButtonEnabled = bEnabled;
        }

        /// <summary>
        /// The loaded track replaces the editor's content and starts a new cut history; with
        /// AutoCut the markers are set at the silences.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The window, background and navigation are restored before the result is checked, so
            // a cancel or a failed load also unlocks the wizard.
            m_progressWindow.HideWindow();
            m_progressWindow = null;
            AppInfo.MainWindow.RevertBackground();
            setNavigationEnabled(true);
            if (e.Cancelled)
            {
                return;
            }

            LoadItemsBackgroundWorker.WorkerResult result = (LoadItemsBackgroundWorker.WorkerResult)e.Result;
            // On a failed load the editor keeps its previous track and markers.
            if (result.Tracks.Count == 0)
            {
                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                    Ash_Lang2.Interop.Lang._("MusicStudio.EditTracksPage.CouldNotOpenFiles.Caption", "Could not open files"),
                    Ash_Lang2.Interop.Lang._("MusicStudio.CutRoomEditorPage.CouldNotOpenFile.Message", "The file could not be opened."), false);
                return;
            }

            // Rows, markers and cut history are cleared before the first loaded track is added, so
            // undo cannot reach the previous recording.
            TracksEditor.TrackManager.ClearRows();
            TracksEditor.Control.CutMarkers = new List<double>();
            TracksEditor.TrackManager.ClearUndoStackCut(false);
            TracksEditor.TrackManager.AddTrack(result.Tracks[0]);
            TracksEditor.Control.ZoomAll();
            m_project.CloseAppWithoutMessage = false;
            // This runs even without AutoCut, so the freshly loaded track gets an undo point and
            // update enables the tools.
            setCutMarkers(() =>
            {
                if (m_project.AutoCut)
                {
                    autoCut();
                }
            });
        }

        public override bool CanLeavePage(bool nextPage)
        {
            if (!base.CanLeavePage(nextPage))
            {
                return false;
            }
            // Going back is allowed without a track; going forward needs one.
            if (nextPage && TracksEditor.TrackManager.TrackCount() == 0)
            {
                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Ash_Lang2.Interop.Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                    Ash_Lang2.Interop.Lang._("MusicStudio.CutRoomEditorPage.Message.NoTracks.Text", "Please add the recording you want to split."), false);
                return false;
            }
            return true;
        }

        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);
            // This only runs on a return after a forward leave saved the untrimmed track. The
            // saved list is then set to null, so a later entry without a new forward leave does
            // not restore it again.
            if (!nextPage && m_sourceTrackList != null)
            {
                TracksEditor.TrackManager.ClearRows();
                foreach (Track track in m_sourceTrackList)
                {
                    TracksEditor.TrackManager.AddTrack(track);
                }
                TracksEditor.Control.CutMarkers = m_cutMarkerList;
                m_sourceTrackList = null;
                TracksEditor.Control.ZoomAll();
                update();
            }
        }

        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);
            // The player is released and emptied in both directions.
            Player.ReleasePlayer();
            lock (AppInfo.PlayerLock)
            {
                Player.AudioSource = null;
            }

            if (nextPage)
            {
                // The markers are copied before the split, and the untrimmed list is taken because
                // TrackSplitter replaces the editor's content with the pieces.
                m_cutMarkerList = new List<double>(TracksEditor.Control.CutMarkers);
                m_sourceTrackList = TracksEditor.TrackManager.CreateTrackList(true);
                // Markers can be set in any order by button, auto-cut or dragging, so they are
                // sorted first. For example, [30, 10] splits at 10 and then at 30.
                TracksEditor.TrackManager.TrackSplitter(m_cutMarkerList.OrderBy(fMarker => fMarker).ToList());
                m_project.TrackXmlList = TrackXmlWriter.createXmlListFromTrackManager(TracksEditor.TrackManager);
                // CanLeavePage refuses a forward move without a track, so the saved list has an
                // entry here.
                m_project.SourceUri = m_sourceTrackList[0].Uri;
                log.Info("CutRoomEditorPage: " + m_project.TrackXmlList.Count + " pieces");
            }
        }
    }
}
