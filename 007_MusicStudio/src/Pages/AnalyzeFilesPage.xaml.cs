/*
 * Shows the results of analysing the current project's audio files and lets the user start
 * corrections from them. Each correction button sets the project's CurrentWorkerAction and builds
 * a ProgressPage, preceded by a SelectFilesPage for tag editing, whose Next leads back here. The
 * button then parks the first new page in m_currentNextPage, so the overridden Next returns it,
 * and calls AppInfo.Wizard.NextPage. Re-entering the page clears that detour, puts the project
 * back on analysis and refreshes the results. Leaving backwards gathers every sorted track into
 * Tracks_ForAnalysis again.
 */
namespace MusicStudio.Pages
{
    #region namespaces

    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    using Classes;
    using Classes.Projects;

    using Common;
    using Common.Logging.Classes;
    using Common.Logging.Interfaces;

    #endregion namespaces

    public partial class AnalyzeFilesPage : WizardPage
    {
        #region variables

        /// <summary>
        /// The pending detour page. While it is non-null, the Next getter returns it instead of
        /// m_realNextPage; OnEnter and the Next setter clear it.
        /// </summary>
        private IWizardPage m_currentNextPage = null;
        private IWizardPage m_realNextPage;

        #endregion variables

        #region Constructors
        public AnalyzeFilesPage()
        {
            InitializeComponent();
            this.PageTitle = Ash_Lang2.Interop.Lang._("MusicStudio.Pages.AnalyzeFilesPage.Title", "Analysis results");
            this.HelpTopic = Constants.HelpTopic_AnalyzeFilesPage;

            this.PageProperties.SetProject(AppInfo.Project);
        }
        #endregion Constructors

        #region Algorithms

        #region Properties
        public override IWizardPage Next
        {
            get
            {
                if (this.m_currentNextPage != null)
                {
                    return this.m_currentNextPage;
                }
                else
                {
                    return this.m_realNextPage;
                }
            }
            // Assigning Next from outside also drops any pending detour, so the getter afterwards
            // returns the stored real page.
            set
            {
                this.m_realNextPage = value;
                this.m_currentNextPage = null;
            }
        }
        #endregion Properties


        #region Events


        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            // A non-null detour here means the wizard came back into this page from a detour. The
            // page therefore returns to normal navigation and sets the project's worker action
            // back to ACTION_Analyze.
            if (this.m_currentNextPage != null)
            {   // reset .. page was reentered
                this.m_currentNextPage = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();

                this.PageProperties.Project.CurrentWorkerAction = AnalyzeAudioFilesProject.WorkerActions.ACTION_Analyze;
            }

            if (this.PageProperties.Project == null)
            {
                throw new ArgumentNullException("Project is not an AnalyzeFilesProject");
            }

            // get the results
            this.PageProperties.TriggerUpdate();

            // Relabels the wizard's Next button while this page is shown; OnLeave sets the text
            // back to null whichever way the page is left.
            AppInfo.Wizard.NavigationControl.NextButtonText = Ash_Lang2.Interop.Lang._("MusicStudio.Pages.AnalyzeFilesPage.Button.BackToMainPage", "Back to main page");
        }

        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);

            // clean up the page for further usage points further down the wizard
            if (!nextPage)
            {
                // Only leaving backwards rebuilds the lists. The tracks are copied out of all six
                // lists so they survive CleanUp, then re-added to Tracks_ForAnalysis; for example,
                // 3 Tracks_Ok and 2 Tracks_MissingTags entries give five queued tracks.
                AnalyzeAudioFilesProject project = this.PageProperties.Project;

                // merge the lists
                List<MusicTrack> allTracks = new List<MusicTrack>();
                allTracks.AddRange(project.Tracks_ForAnalysis);
                allTracks.AddRange(project.Tracks_MissingTags);
                allTracks.AddRange(project.Tracks_Ok);
                allTracks.AddRange(project.Tracks_WrongExtension);
                allTracks.AddRange(project.Tracks_TagsWithWrongSigns);
                allTracks.AddRange(project.Tracks_TagsWithWrongCovers);

                // remove old track informations
                project.CleanUp();

                // and readd the tracks
                foreach (MusicTrack track in allTracks)
                {
                    project.Tracks_ForAnalysis.Add(track);
                }
            }

            AppInfo.Wizard.NavigationControl.NextButtonText = null;
        }

        private void BackToMainPage_Button_Click(object sender, RoutedEventArgs e)
        {
            this.m_currentNextPage = null;
            AppInfo.Wizard.NextPage();
        }

        private void EditFileTags_Button_Click(object sender, RoutedEventArgs e)
        {
            // Each handler returns silently when the page reports no tracks of its kind, leaving
            // the worker action and navigation untouched.
            if (!this.PageProperties.HasTracksWithMissingTags)             // sanity check
                return;

            log.Info("AnalyzeFilesPage -> Start edit file tags");

            // redirect the analysis project to tag correction
            this.PageProperties.Project.CurrentWorkerAction = AnalyzeAudioFilesProject.WorkerActions.ACTION_SaveUpdatedFileTags;

            // set up a file selection and start the big wheel
            WizardPage fileSelectionPage = new SelectFilesPage(false, false, false, Ash_Lang2.Interop.Lang._("MusicStudio.Pages.SelectFilesPage.Title.AnalyzeFiles.EditFileTags", "Edit the file tags"));
            WizardPage progress = new ProgressPage();

            // Chains this page, SelectFilesPage, ProgressPage and back to this page, so after the
            // run OnEnter finds the detour set and resets the project to analysis.
            fileSelectionPage.Prev = this;
            fileSelectionPage.Next = progress;
            progress.Prev = fileSelectionPage;
            progress.Next = this; // comback to this page for further analysis

            // safe for OnEnter()
            this.m_currentNextPage = fileSelectionPage;

            // m_currentNextPage is set before this call, so Next already returns the file
            // selection page when the wizard moves on.
            AppInfo.Wizard.NextPage();

        }

        private void CorrectCovers_Button_Click(object sender, RoutedEventArgs e)
        {
            if (!this.PageProperties.HasTracksWithWrongCoversInTags)             // sanity check
                return;

            log.Info("AnalyzeFilesPage -> Start auto correct of covers");

            // redirect the analysis project to corect wrong covers in tag
            this.PageProperties.Project.CurrentWorkerAction = AnalyzeAudioFilesProject.WorkerActions.ACTION_CorrectWrongCoverArts;

            this.StartAutoCorrect();
        }

        private void CorrectFileTags_Button_Click(object sender, RoutedEventArgs e)
        {
            if (!this.PageProperties.HasTracksWithControlCharactersInTags)             // sanity check
                return;

            log.Info("AnalyzeFilesPage -> Start auto correct of file tags");

            // redirect the analysis project to correct wrong control characters in tag
            this.PageProperties.Project.CurrentWorkerAction = AnalyzeAudioFilesProject.WorkerActions.ACTION_CorrectWrongSignsInFileTags;

            this.StartAutoCorrect();
        }

        private void CorrectExtensions_Button_Click(object sender, RoutedEventArgs e)
        {
            if (!this.PageProperties.HasTracksWithWrongExtension)             // sanity check
                return;

            log.Info("AnalyzeFilesPage -> Start auto correct of file extensions");

            // redirect the analysis project to extension correction
            this.PageProperties.Project.CurrentWorkerAction = AnalyzeAudioFilesProject.WorkerActions.ACTION_CorrectFileExtension;

            this.StartAutoCorrect();
        }

        /// <summary>
        /// Shared by the three auto-correct handlers, which differ only in their guard and worker
        /// action. Unlike tag editing, they go straight to a ProgressPage with no file selection,
        /// and that page points back here in both directions.
        /// </summary>
        private void StartAutoCorrect()
        {
            // set up a file selection and start the big wheel
            WizardPage progress = new ProgressPage();

            progress.Prev = this;
            progress.Next = this; // comback to this page for further analysis

            // safe for OnEnter()
            this.m_currentNextPage = progress;

            AppInfo.Wizard.NextPage();
        }
        #endregion

        #endregion Algorithms

        #region Members
        /// <summary>
        /// One static logger for the class, which the handlers use to record which correction the
        /// user started.
        /// </summary>
        static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        #endregion Members


    }
}
