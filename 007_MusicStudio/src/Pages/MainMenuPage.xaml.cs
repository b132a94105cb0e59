/*
 * The main menu: one button per main-menu job. The group buttons (burn, modify, track mixer) show
 * their jobs below the others. A button shows "New" until it is first used. A job button starts
 * its job through startJob: project, settings, pages, first page. Entering this page ends the job
 * that ran before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using Common;
using MusicStudio.Classes;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;
using MusicStudio.Pages.Editor;
using static Ash_Inet.Ash_Inet2;

namespace MusicStudio.Pages
{
    public partial class MainMenuPage : WizardPage
    {
        private CoverEditorPage coverEditorPage;

        /// <summary>
        /// The jobs each group button shows.
        /// </summary>
        private static readonly Dictionary<MainMenuPageButtonTypeEnum, MainMenuPageButtonTypeEnum[]> groups = new Dictionary<MainMenuPageButtonTypeEnum, MainMenuPageButtonTypeEnum[]>
        {
            { MainMenuPageButtonTypeEnum.BURN, new[] { MainMenuPageButtonTypeEnum.BURN_AUDIO, MainMenuPageButtonTypeEnum.BURN_COPY_AUDIO, MainMenuPageButtonTypeEnum.BURN_MP3, MainMenuPageButtonTypeEnum.BURN_WMA, MainMenuPageButtonTypeEnum.BURN_MIXED } },
            { MainMenuPageButtonTypeEnum.MODIFY, new[] { MainMenuPageButtonTypeEnum.MODIFY_FILE_TAGS, MainMenuPageButtonTypeEnum.MODIFY_CONVERT, MainMenuPageButtonTypeEnum.MODIFY_NORMALIZE, MainMenuPageButtonTypeEnum.MODIFY_ANALYZE, MainMenuPageButtonTypeEnum.MODIFY_EDIT_FILES } },
            { MainMenuPageButtonTypeEnum.TRACK_MIXER, new[] { MainMenuPageButtonTypeEnum.TRACK_MIXER_NORMAL, MainMenuPageButtonTypeEnum.TRACK_MIXER_ADVANCED } }
        };

        private static readonly Dictionary<MainMenuPageButtonTypeEnum, string> buttonTexts = new Dictionary<MainMenuPageButtonTypeEnum, string>
        {
            { MainMenuPageButtonTypeEnum.RIP_DISC, "Rip audio CD" },
            { MainMenuPageButtonTypeEnum.QUICK_RIP_DISC, "Quick rip" },
            { MainMenuPageButtonTypeEnum.BURN, "Burn" },
            { MainMenuPageButtonTypeEnum.BURN_AUDIO, "Burn audio CD" },
            { MainMenuPageButtonTypeEnum.BURN_COPY_AUDIO, "Copy audio CD" },
            { MainMenuPageButtonTypeEnum.BURN_MP3, "Burn MP3 disc" },
            { MainMenuPageButtonTypeEnum.BURN_WMA, "Burn WMA disc" },
            { MainMenuPageButtonTypeEnum.BURN_MIXED, "Burn files as they are" },
            { MainMenuPageButtonTypeEnum.ORGANIZE, "Organize music" },
            { MainMenuPageButtonTypeEnum.MODIFY, "Modify files" },
            { MainMenuPageButtonTypeEnum.MODIFY_FILE_TAGS, "Edit file tags" },
            { MainMenuPageButtonTypeEnum.MODIFY_CONVERT, "Convert" },
            { MainMenuPageButtonTypeEnum.MODIFY_NORMALIZE, "Normalize" },
            { MainMenuPageButtonTypeEnum.MODIFY_ANALYZE, "Analyze and repair" },
            { MainMenuPageButtonTypeEnum.MODIFY_EDIT_FILES, "Edit audio files" },
            { MainMenuPageButtonTypeEnum.RECORD, "Record" },
            { MainMenuPageButtonTypeEnum.RECORD_LOOPBACK, "Record what you hear" },
            { MainMenuPageButtonTypeEnum.RECORD_ALL, "Record all" },
            { MainMenuPageButtonTypeEnum.COVER_EDITOR, "Cover editor" },
            { MainMenuPageButtonTypeEnum.TRACK_MIXER, "Track mixer" },
            { MainMenuPageButtonTypeEnum.TRACK_MIXER_NORMAL, "Mix tracks" },
            { MainMenuPageButtonTypeEnum.TRACK_MIXER_ADVANCED, "Mix tracks (advanced)" },
            { MainMenuPageButtonTypeEnum.VIDEO2MUSIC, "Video to music" },
            { MainMenuPageButtonTypeEnum.PLAYLIST_GENERATOR, "Create a playlist" },
            { MainMenuPageButtonTypeEnum.AUDIO_SPLITTER, "Split a recording" },
            { MainMenuPageButtonTypeEnum.CUT_START_END, "Cut start and end" }
        };

        private static readonly Dictionary<MainMenuPageButtonTypeEnum, string> groupHelpTopics = new Dictionary<MainMenuPageButtonTypeEnum, string>
        {
            { MainMenuPageButtonTypeEnum.BURN, Constants.HelpTopic_BurnSelectionPage },
            { MainMenuPageButtonTypeEnum.MODIFY, Constants.HelpTopic_ModifyPage },
            { MainMenuPageButtonTypeEnum.TRACK_MIXER, Constants.HelpTopic_MainMenuPage }
        };

        public MainMenuPage()
        {
            InitializeComponent();
            PageTitle = Lang._("MusicStudio.MainMenuPage.Title", "Main menu");
            HelpTopic = Constants.HelpTopic_MainMenuPage;

            foreach (MainMenuPageButtonTypeEnum buttonType in Enum.GetValues(typeof(MainMenuPageButtonTypeEnum)))
            {
                if (buttonType != MainMenuPageButtonTypeEnum.UNDEFINED && !groups.Values.Any(group => group.Contains(buttonType)))
                    MainButtons.Children.Add(createButton(buttonType));
            }
        }

        /// <summary>
        /// Back on the main menu the previous job is over: its project is let go, and Next leads
        /// nowhere until a job button sets it.
        /// </summary>
        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);
            Next = null;
            AppInfo.Project = null;
        }

        /// <summary>
        /// Opens the service menu (licence and service items, then the in-app messages) at the
        /// service button.
        /// </summary>
        public void ServiceMenuPageShow()
        {
            ContextMenu menu = new ContextMenu();
            AshInetHelper.CreateAshInetMenu(menu, AinetMenuType.AinetMenuTypeService);
            for (int i = 0; i < (AppInfo.InAppMessages?.Count ?? 0); i++)
            {
                int index = i;
                MenuItem item = new MenuItem { Header = AppInfo.InAppMessages[i].ToString() };
                item.Click += (sender, e) => AshInetHelper.ExecuteAshInetInAppMessageIndex(index);
                menu.Items.Add(item);
            }
            menu.PlacementTarget = AppInfo.MainWindow.ServiceButton;
            menu.IsOpen = true;
        }

        private Button createButton(MainMenuPageButtonTypeEnum buttonType)
        {
            string sMarkerName = Utils.GetMainMenuButtonTypeRegistryName(buttonType);
            TextBlock newMarker = new TextBlock
            {
                Text = Lang._("MusicStudio.MainMenuPage.NewMarker", "New"),
                FontWeight = FontWeights.Bold,
                Visibility = Utils.IsNewMarkerShown(sMarkerName) ? Visibility.Visible : Visibility.Collapsed
            };
            StackPanel content = new StackPanel();
            content.Children.Add(new TextBlock { Text = Lang._("MusicStudio.MainMenuPage.Button." + buttonType, buttonTexts[buttonType]) });
            content.Children.Add(newMarker);

            Button button = new Button { Content = content, MinWidth = 160, MinHeight = 60, Margin = new Thickness(6) };
            button.Click += (sender, e) =>
            {
                Utils.ClearNewMarker(sMarkerName);
                newMarker.Visibility = Visibility.Collapsed;
                buttonClicked(buttonType);
            };
            return button;
        }

        private void buttonClicked(MainMenuPageButtonTypeEnum buttonType)
        {
            if (groups.ContainsKey(buttonType))
            {
                GroupButtons.Children.Clear();
                foreach (MainMenuPageButtonTypeEnum jobType in groups[buttonType])
                    GroupButtons.Children.Add(createButton(jobType));
                HelpTopic = groupHelpTopics[buttonType];
                return;
            }

            switch (buttonType)
            {
                case MainMenuPageButtonTypeEnum.COVER_EDITOR:
                    // One cover editor serves every visit; between them its window stays hidden.
                    if (coverEditorPage == null)
                        coverEditorPage = new CoverEditorPage(AppInfo.MainWindow, this);
                    startJob(null, () => new IWizardPage[] { coverEditorPage });
                    break;
                case MainMenuPageButtonTypeEnum.ORGANIZE:
                    startJob(new OrganizeProject(), () => new IWizardPage[] { new SelectFilesPage(), new OutputPage(), new ProgressPage() });
                    break;
                case MainMenuPageButtonTypeEnum.MODIFY_FILE_TAGS:
                    startJob(new EditFileTagsProject(), () => new IWizardPage[] { new SelectFilesPage(), new ProgressPage() });
                    break;
                case MainMenuPageButtonTypeEnum.MODIFY_CONVERT:
                    startJob(new ConvertAudioProject(), () => new IWizardPage[] { new SelectFilesPage(), new CodecPage(null), new OutputPage(), new ProgressPage() });
                    break;
                case MainMenuPageButtonTypeEnum.MODIFY_NORMALIZE:
                    startJob(new NormalizeProject(), () => new IWizardPage[] { new SelectFilesPage(), new CodecPage(null), new OutputPage(), new ProgressPage() });
                    break;
                case MainMenuPageButtonTypeEnum.MODIFY_ANALYZE:
                    // The results page is last: its Next leads back here, and its repairs run
                    // their own progress pages and return to it.
                    startJob(new AnalyzeAudioFilesProject(), () => new IWizardPage[] { new SelectFilesPage(), new ProgressPage(), new AnalyzeFilesPage() });
                    break;
                case MainMenuPageButtonTypeEnum.PLAYLIST_GENERATOR:
                    startJob(new PlaylistGeneratorProject(), () => new IWizardPage[] { new SelectFilesPage(), new PlaylistFormatPage(), new OutputPage(), new ProgressPage() });
                    break;
                case MainMenuPageButtonTypeEnum.TRACK_MIXER_NORMAL:
                case MainMenuPageButtonTypeEnum.TRACK_MIXER_ADVANCED:
                    startJob(new TrackMixerProject(buttonType == MainMenuPageButtonTypeEnum.TRACK_MIXER_ADVANCED),
                             () => new IWizardPage[] { new SelectFilesPage(), new CodecPage(null), new OutputPage(), new ProgressPage() });
                    break;
                case MainMenuPageButtonTypeEnum.RIP_DISC:
                case MainMenuPageButtonTypeEnum.QUICK_RIP_DISC:
                    startJob(new RipAudioCDProject(buttonType == MainMenuPageButtonTypeEnum.QUICK_RIP_DISC), () => new IWizardPage[] {
                        new DriveSelectionPage(Types.DriveType.READ), new RipAudioCDPage(), new CodecPage(null), new OutputPage(), new ProgressPage() });
                    break;
                case MainMenuPageButtonTypeEnum.BURN_AUDIO:
                    startJob(new BurnAudioCDProject(), () => new IWizardPage[] {
                        new SelectFilesPage(), new DriveSelectionPage(Types.DriveType.WRITE), new ProgressPage() });
                    break;
                case MainMenuPageButtonTypeEnum.BURN_COPY_AUDIO:
                    // The first progress page buffers the source disc, the second burns the copy.
                    startJob(new CopyAudioCDProject(), () => new IWizardPage[] {
                        new DriveSelectionPage(Types.DriveType.READ), new RipAudioCDPage(), new ProgressPage(), new DriveSelectionPage(Types.DriveType.WRITE), new ProgressPage() });
                    break;
                case MainMenuPageButtonTypeEnum.BURN_MP3:
                case MainMenuPageButtonTypeEnum.BURN_WMA:
                    // The codec page offers only the format of the button (the factory's own codec object).
                    ICodec forcedCodec = CodecFactory.FindCodecById(buttonType == MainMenuPageButtonTypeEnum.BURN_MP3 ? "mp3" : "wma");
                    startJob(new BurnFormatProject(false), () => new IWizardPage[] {
                        new SelectFilesPage(), new CodecPage(forcedCodec), new DriveSelectionPage(Types.DriveType.WRITE), new ProgressPage() });
                    break;
                case MainMenuPageButtonTypeEnum.BURN_MIXED:
                    startJob(new BurnFormatProject(true), () => new IWizardPage[] {
                        new SelectFilesPage(), new DriveSelectionPage(Types.DriveType.WRITE), new ProgressPage() });
                    break;
                case MainMenuPageButtonTypeEnum.MODIFY_EDIT_FILES: StartEditFiles(null); break;
                case MainMenuPageButtonTypeEnum.VIDEO2MUSIC: startJob(new Video2MusicProject(), () => editorPages(new EditTracksPage(EditTracksPage.DialogModeEnum.Video2AudioMode, null))); break;
                case MainMenuPageButtonTypeEnum.AUDIO_SPLITTER: startJob(new CutRoomProject(), () => editorPages(new CutRoomEditorPage())); break;
                case MainMenuPageButtonTypeEnum.CUT_START_END: startJob(new CutRoomProject(), () => editorPages(new CutStartEndEditorPage())); break;
                // Recording all sources has nothing of its own: it records as RECORD does.
                case MainMenuPageButtonTypeEnum.RECORD:
                case MainMenuPageButtonTypeEnum.RECORD_ALL: startJob(new RecordProject(false), recordPages); break;
                case MainMenuPageButtonTypeEnum.RECORD_LOOPBACK: startJob(new RecordProject(true), recordPages); break;
            }
        }

        /// <summary>
        /// The edit-files job; sProjectFile (may be null) is a project file the editor opens first.
        /// </summary>
        public void StartEditFiles(string sProjectFile)
        {
            startJob(new EditTracksProject(), () => editorPages(new EditTracksPage(EditTracksPage.DialogModeEnum.NormalEditorMode, sProjectFile)));
        }

        /// <summary>
        /// An editor page, then the output format, the output folder and file name, and the run.
        /// </summary>
        private static IWizardPage[] editorPages(IWizardPage editorPage)
        {
            return new IWizardPage[] { editorPage, new CodecPage(null), new OutputPage(), new ProgressPage() };
        }

        /// <summary>
        /// The device, the output format and folder, then the recordings; the job ends on the
        /// record page (the project has no worker).
        /// </summary>
        private static IWizardPage[] recordPages()
        {
            return new IWizardPage[] { new SelectAudioInputDevicePage(), new CodecPage(null), new OutputPage(), new RecordPage() };
        }

        /// <summary>
        /// Starts a job: loads the project's settings and makes it the current project, then builds
        /// its pages (page constructors read AppInfo.Project), chains them from this page back to
        /// this page, and moves to the first. A job without a project passes null.
        /// </summary>
        private void startJob(IProject project, Func<IWizardPage[]> createPages)
        {
            if (project != null)
                project.Load(Constants.Registry_Output_Settings.Replace("%PROJECTID%", project.ID));
            AppInfo.Project = project;

            IWizardPage previous = this;
            foreach (IWizardPage page in createPages())
            {
                previous.Next = page;
                page.Prev = previous;
                previous = page;
            }
            previous.Next = this;
            AppInfo.Wizard.NextPage();
        }
    }
}
