/*
 * The page that runs the job: on entering it forwards it stores the project's settings, makes the
 * project's worker and runs it on a background thread, showing its progress, asking its questions
 * (answered "go on" by themselves after the time the worker gives) and letting the user abort.
 * The page cannot be left while the worker runs. Then it shows the result: aborted, the error, the
 * files done and failed, the output folder and the worker's log.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;

namespace MusicStudio.Pages
{
    public partial class ProgressPage : WizardPage
    {
        /// <summary>
        /// Logs any exception that escapes the worker's Execute, and the worker type and project ID
        /// of each run.
        /// </summary>
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// The worker of the latest run, or null when the project made none; it stays set after the
        /// run so that showResult and AbortButton_Click can still read its Aborted flag, errors and
        /// file lists.
        /// </summary>
        private IWorker m_worker;
        /// <summary>
        /// Set and cleared on the UI thread: set before the background thread starts and cleared in
        /// RunWorkerCompleted, just before the result is shown.
        /// </summary>
        private bool m_bRunning;

        public ProgressPage()
        {
            InitializeComponent();
            PageTitle = Lang._("MusicStudio.Pages.ProgressPage.Title", "Working");
            HelpTopic = Constants.HelpTopic_ProgressPage;
            AbortButton.Content = Lang._("MusicStudio.Pages.ProgressPage.Abort", "Abort");
        }

        public override bool CanLeavePage(bool nextPage)
        {
            // The base rule is asked only once no run is in progress.
            return !m_bRunning && base.CanLeavePage(nextPage);
        }

        public override void OnEntered(bool nextPage)
        {
            base.OnEntered(nextPage);
            // Only a forward entry starts a run; entering the page going back leaves the last
            // result as it stands.
            if (nextPage)
                run();
        }

        private void run()
        {
            IProject project = AppInfo.Project;
            // The settings key is built by replacing the %PROJECTID% placeholder with the
            // project's ID, and the settings are stored before the worker is created.
            project.Store(Constants.Registry_Output_Settings.Replace("%PROJECTID%", project.ID));
            m_worker = project.CreateWorker();
            // Title and help topic are set back because showResult of an earlier run switched them
            // to the result's; the old result text, log and progress are cleared for the same
            // reason.
            PageTitle = Lang._("MusicStudio.Pages.ProgressPage.Title", "Working");
            HelpTopic = Constants.HelpTopic_ProgressPage;
            AppInfo.MainWindowTitleControl.Title = PageTitle;
            ResultText.Text = "";
            LogBox.Visibility = Visibility.Collapsed;
            ProgressBar.Value = 0;
            // With no worker there is nothing to run: the result is shown at once, and navigation
            // was never disabled.
            if (m_worker == null)
            {
                showResult();
                return;
            }

            m_bRunning = true;
            // Navigation is locked before the thread starts, so the user cannot move while the
            // worker runs.
            setNavigation(false);
            AbortButton.IsEnabled = true;
            // Both handlers are attached before the thread starts, so no report is missed, and
            // they are detached in RunWorkerCompleted so a later run does not reach this page
            // twice.
            m_worker.Progress += worker_Progress;
            m_worker.OnAskForContinue += worker_OnAskForContinue;
            BackgroundWorker thread = new BackgroundWorker();
            // Execute runs on a thread-pool thread; an exception it throws is caught by
            // BackgroundWorker and handed to RunWorkerCompleted as e.Error.
            thread.DoWork += (sender, e) => m_worker.Execute();
            // Because RunWorkerAsync is called from the UI thread, this handler also runs there,
            // so it can touch the page's controls directly.
            thread.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null)
                    log.Exception(e.Error);
                m_worker.Progress -= worker_Progress;
                m_worker.OnAskForContinue -= worker_OnAskForContinue;
                m_bRunning = false;
                showResult();
            };
            log.Info("running " + m_worker.GetType().Name + " for " + project.ID);
            thread.RunWorkerAsync();
        }

        private void setNavigation(bool bEnabled)
        {
            // Even when bEnabled is true, Next and Previous stay disabled when no page lies in
            // that direction.
            AppInfo.Wizard.NavigationControl.NextButtonEnabled = bEnabled && Next != null;
            AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = bEnabled && Prev != null;
            AppInfo.IsHomeButtonEnabled = bEnabled;
        }

        /// <summary>
        /// Called on the worker's thread; shown on the UI thread without waiting.
        /// </summary>
        private bool worker_Progress(Types.ProgressType progressType, string progressText, double progress)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ProgressText.Text = progressText;
                // A NaN progress updates only the text and leaves the bar where it was; other
                // values are clamped to 0..1, so 1.3 shows as 1.0 and -0.2 as 0.
                if (!double.IsNaN(progress))
                    ProgressBar.Value = Math.Max(0.0, Math.Min(1.0, progress));
            }));
            // Returns false once Abort has been clicked; this is how the flag set on the UI thread
            // reaches the running worker.
            return !m_worker.Aborted;
        }

        /// <summary>
        /// Called on the worker's thread, which waits for the answer; without an answer the worker
        /// goes on after nSecondsToAutoContinue.
        /// </summary>
        private bool worker_OnAskForContinue(string sMessage, int nSecondsToAutoContinue)
        {
            // Invoke blocks the worker's thread until the box closes, so the worker cannot go on
            // before the answer is known.
            return Dispatcher.Invoke(new Func<bool>(() =>
            {
                MusicStudioMessagebox box = new MusicStudioMessagebox(AppInfo.MainWindow, false, true);
                bool bTimedOut = false;
                // The interval is at least one second, but with nSecondsToAutoContinue at zero or
                // below the timer is never started and the box waits for the user.
                DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(Math.Max(1, nSecondsToAutoContinue)) };
                // When the time runs out, the tick closes the box and records the timeout; the ||
                // below then makes the answer true, whatever HandleShowModal returns for a closed
                // box.
                timer.Tick += (sender, e) =>
                {
                    timer.Stop();
                    bTimedOut = true;
                    box.Close();
                };
                if (nSecondsToAutoContinue > 0)
                    timer.Start();
                bool bContinue = box.HandleShowModal(Lang._("MusicStudio.Pages.ProgressPage.Question.Caption", "Continue?"), sMessage) || bTimedOut;
                // Stopping the timer after a user answer keeps a later tick from firing.
                timer.Stop();
                return bContinue;
            }));
        }

        private void AbortButton_Click(object sender, RoutedEventArgs e)
        {
            // This only sets the flag; the worker sees it the next time it reports progress. The
            // button is then disabled, so only one abort can be sent.
            if (m_worker != null)
                m_worker.Aborted = true;
            AbortButton.IsEnabled = false;
        }

        private void showResult()
        {
            PageTitle = Lang._("MusicStudio.Pages.ProgressPage.ResultTitle", "Result");
            HelpTopic = Constants.HelpTopic_ResultPage;
            AppInfo.MainWindowTitleControl.Title = PageTitle;
            AbortButton.IsEnabled = false;
            ProgressText.Text = "";
            AppInfo.Project.CloseAppWithoutMessage = true;

            string text;
            // The checks run in order: no worker, then aborted, then an error message, then done,
            // so an aborted run reports the abort even when it also has an error message.
            if (m_worker == null)
                text = Lang._("MusicStudio.Pages.ProgressPage.Result.Nothing", "There was nothing to do.");
            else if (m_worker.Aborted)
                text = Lang._("MusicStudio.Pages.ProgressPage.Result.Aborted", "The job was aborted.");
            else if (!string.IsNullOrEmpty(m_worker.LastErrorUserMessage))
                text = m_worker.LastErrorUserMessage;
            else
                text = Lang._("MusicStudio.Pages.ProgressPage.Result.Done", "The job is done.");
            if (m_worker != null)
            {
                // The bar is filled only for a run that was neither aborted nor failed; otherwise
                // it keeps the last value the worker reported.
                ProgressBar.Value = m_worker.Aborted || m_worker.LastError != null ? ProgressBar.Value : 1.0;
                // A worker that reports no files (an audio-CD burn or copy) ends on its message alone.
                if (m_worker.DoneFiles.Count + m_worker.FailedFiles.Count > 0)
                    text += Environment.NewLine + Lang._("MusicStudio.Pages.ProgressPage.Result.Files", "Files done: %DONE%, failed: %FAILED%")
                        .Replace("%DONE%", m_worker.DoneFiles.Count.ToString()).Replace("%FAILED%", m_worker.FailedFiles.Count.ToString());
                // Each failed file follows the count on its own indented line.
                foreach (string file in m_worker.FailedFiles)
                    text += Environment.NewLine + "  " + Utils.PeruUriToDisplayPath(new Peru.Uri(file), true, true);
            }
            ISelectedOutputFolder output = AppInfo.GetProjectAs<ISelectedOutputFolder>();
            // The folder line appears only when the project implements ISelectedOutputFolder, asks
            // for the folder to be shown, and has one selected.
            if (output != null && output.DisplayOuputFolderOnResultPage && output.SelectedFolder != null)
                text += Environment.NewLine + Lang._("MusicStudio.Pages.ProgressPage.Result.Folder", "Output folder:") + " " + Utils.PeruUriToDisplayPath(output.SelectedFolder, true, true);
            ResultText.Text = text;

            // The log box stays hidden when the worker wrote no log.
            if (m_worker != null && !string.IsNullOrEmpty(m_worker.LogFileContent))
            {
                LogBox.Text = m_worker.LogFileContent;
                LogBox.Visibility = Visibility.Visible;
            }
            // Navigation is re-enabled on every path, including the no-worker case, where it was
            // never disabled.
            setNavigation(true);
        }
    }
}
