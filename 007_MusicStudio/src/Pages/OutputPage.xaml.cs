/*
 * The page where the output goes: the folder (ISelectedOutputFolder; the user's Music folder when
 * none is set), the name of a single output file (ISelectedFilename) and the name pattern of many
 * (IOutputFormat: file-name pattern and, optionally, a subfolder pattern, shown for the first
 * checked track, and the folder tree of all checked tracks). IOutputPageSelection decides which patterns may be changed, and whether the user
 * may keep folders and names as they are. The values go to the project when the page is left;
 * Next needs a folder, a valid file name and a pattern.
 */
using System.IO;
using System.Linq;
using System.Windows;
using Ash_Lang2.Interop;
using MusicStudio.Classes;
using MusicStudio.Classes.Projects;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;

namespace MusicStudio.Pages
{
    public partial class OutputPage : WizardPage
    {
        /// <summary>
        /// The current project seen through four interfaces. The folder project is used without a
        /// null check, while the other three are checked for null everywhere: their panels are
        /// hidden and their steps skipped when they are null.
        /// </summary>
        private readonly ISelectedOutputFolder m_folderProject;
        private readonly ISelectedFilename m_filenameProject;
        private readonly IOutputFormat m_formatProject;
        private readonly IOutputPageSelection m_selectionProject;
        /// <summary>
        /// What may be changed unless the user keeps everything.
        /// </summary>
        private readonly OutputPagesChangeOptions m_changeOptions = OutputPagesChangeOptions.ChangeFolders | OutputPagesChangeOptions.ChangeFilenames;
        /// <summary>
        /// Set while OnEnter fills the boxes, so Format_Changed returns at once until every box
        /// holds its value. OnEnter then calls it a single time.
        /// </summary>
        private bool m_bFilling;
        /// <summary>
        /// The newest folder tree worker. A tree is shown only if its sender is still this field,
        /// so results from replaced workers are dropped.
        /// </summary>
        private OutputFormatProjectHelper.OutputFolderTreeWorker m_folderTreeWorker;

        public OutputPage()
        {
            InitializeComponent();
            PageTitle = Lang._("MusicStudio.Pages.OutputPage.Title", "Choose where to save");
            HelpTopic = Constants.HelpTopic_OutputPage;
            m_folderProject = AppInfo.GetProjectAs<ISelectedOutputFolder>();
            m_filenameProject = AppInfo.GetProjectAs<ISelectedFilename>();
            m_formatProject = AppInfo.GetProjectAs<IOutputFormat>();
            m_selectionProject = AppInfo.GetProjectAs<IOutputPageSelection>();
            // A saved KeepAll is not taken as the change options. It only checks the box (see
            // OnEnter), and m_changeOptions keeps folders and filenames, so unchecking the box
            // enables both again.
            if (m_selectionProject != null && m_selectionProject.OutputPageSelection != OutputPagesChangeOptions.KeepAll)
                m_changeOptions = m_selectionProject.OutputPageSelection;

            FolderLabel.Content = Lang._("MusicStudio.Pages.OutputPage.Folder", "Output folder:");
            BrowseButton.Content = Lang._("MusicStudio.Pages.OutputPage.Browse", "Browse...");
            FilenameLabel.Content = Lang._("MusicStudio.Pages.OutputPage.Filename", "File name:");
            KeepAllBox.Content = Lang._("MusicStudio.Pages.OutputPage.KeepAll", "Keep the folders and names of the files");
            FileFormatLabel.Content = Lang._("MusicStudio.Pages.OutputPage.FileFormat", "File names:");
            CreateSubfolderBox.Content = Lang._("MusicStudio.Pages.OutputPage.CreateSubfolder", "Put the files into subfolders:");
            TokenHint.Text = Lang._("MusicStudio.Pages.OutputPage.Tokens", "Use %TRACK%, %ARTIST%, %TITLE%, %TITLE_OR_FILENAME%, %FILENAME%, %ALBUM% and %YEAR%; / separates folders.");
            FilenamePanel.Visibility = m_filenameProject != null ? Visibility.Visible : Visibility.Collapsed;
            FormatPanel.Visibility = m_formatProject != null ? Visibility.Visible : Visibility.Collapsed;
            KeepAllBox.Visibility = m_selectionProject != null && m_selectionProject.AllowKeepAllOutputSettings ? Visibility.Visible : Visibility.Collapsed;
        }

        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);
            m_bFilling = true;
            // With no folder set, the box shows the user's Music folder. The project's folder is
            // unchanged until the page is left.
            Peru.Uri folder = m_folderProject.SelectedFolder;
            if (folder == null || folder.IsEmpty)
                folder = Peru.System.GetUserFilesFolder(Peru.System.UserFilesFolderTypes.Music);
            FolderBox.Text = Utils.PeruUriToDisplayPath(folder, true, true);
            if (m_filenameProject != null)
                FilenameBox.Text = m_filenameProject.Filename ?? "";
            if (m_formatProject != null)
            {
                // The box is checked only when an earlier visit saved KeepAll. Any other selection
                // leaves it unchecked.
                KeepAllBox.IsChecked = m_selectionProject != null && m_selectionProject.OutputPageSelection == OutputPagesChangeOptions.KeepAll;
                FileFormatBox.Text = m_formatProject.OutputFileFormat ?? "";
                CreateSubfolderBox.IsChecked = m_formatProject.CreateSubfolder;
                SubfolderBox.Text = m_formatProject.CustomSubfolder ?? "";
            }
            // Filling is over, so the single call sets the enabled states, the folder tree and the
            // preview for the values just loaded.
            m_bFilling = false;
            Format_Changed(this, null);
        }

        public override bool CanLeavePage(bool nextPage)
        {
            // Going back skips all checks, so an empty or invalid entry never blocks Back.
            if (!nextPage)
                return base.CanLeavePage(nextPage);
            string text = null;
            // The checks run in order and only the first failing one is shown. SetSelectedFolder
            // already stores the folder here, and a false result counts as a missing folder. A
            // name made only of spaces and dots, such as " .. ", counts as empty. Any change
            // FixInvalidCharsInPath makes to the name counts as an invalid character. The pattern
            // is not needed while KeepAll is checked.
            if (FolderBox.Text.Trim().Length == 0 || !m_folderProject.SetSelectedFolder(FolderBox.Text.Trim()))
                text = Lang._("MusicStudio.Pages.OutputPage.Message.FolderMissing.text", "Please choose an output folder.");
            else if (m_filenameProject != null && FilenameBox.Text.Trim(' ', '.').Length == 0)
                text = Lang._("MusicStudio.Pages.OutputPage.Message.FilenameMissing.text", "Please enter a filename.");
            else if (m_filenameProject != null && Peru.System.FixInvalidCharsInPath(FilenameBox.Text, "_", false) != FilenameBox.Text)
                text = Lang._("MusicStudio.Pages.OutputPage.Message.FilenameWithInvalidCharacters.text", "The file name can not contain any of the following characters:\n < > : \" \\ / | ? *");
            else if (m_formatProject != null && KeepAllBox.IsChecked != true && FileFormatBox.Text.Trim().Length == 0)
                text = Lang._("MusicStudio.Pages.OutputPage.Message.FormatMissing.text", "Please enter how the files are to be named.");
            // The message is shown and the page stays; base.CanLeavePage is only asked once every
            // check passes.
            if (text != null)
            {
                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), text);
                return false;
            }
            return base.CanLeavePage(nextPage);
        }

        /// <summary>
        /// The values go to the project either way, so they are kept when the user comes back.
        /// </summary>
        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);
            // An empty box leaves the folder the project had before.
            if (FolderBox.Text.Trim().Length > 0)
                m_folderProject.SetSelectedFolder(FolderBox.Text.Trim());
            // Spaces are trimmed at both ends and dots only at the end: "song. " becomes "song."
            // and then "song", while ".song" stays as it is.
            if (m_filenameProject != null)
                m_filenameProject.Filename = FilenameBox.Text.Trim(' ').TrimEnd('.');
            if (m_formatProject != null)
            {
                // The saved selection is KeepAll or the page's change options. Either way, the
                // next visit's constructor and OnEnter rebuild the same state.
                if (m_selectionProject != null)
                    m_selectionProject.OutputPageSelection = KeepAllBox.IsChecked == true ? OutputPagesChangeOptions.KeepAll : m_changeOptions;
                m_formatProject.OutputFileFormat = FileFormatBox.Text.Trim();
                m_formatProject.CreateSubfolder = CreateSubfolderBox.IsChecked == true;
                // Without subfolders the pattern has none, as the example shows.
                m_formatProject.CustomSubfolder = SubfolderBox.IsEnabled ? SubfolderBox.Text.Trim() : "";
                m_formatProject.updateHasOnlyOneCustomSubFolder();
            }
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog starts at whatever the box holds. Cancel leaves the box unchanged.
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = FolderBox.Text })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    FolderBox.Text = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Enables what may be changed and shows where the first checked track would go.
        /// </summary>
        private void Format_Changed(object sender, RoutedEventArgs e)
        {
            // Pages without an output format have no pattern controls to update.
            if (m_bFilling || m_formatProject == null)
                return;
            bool bKeepAll = KeepAllBox.IsChecked == true;
            // Each box needs KeepAll unchecked and its flag in m_changeOptions. For example, with
            // only ChangeFolders the file-name pattern is disabled while the subfolder box stays
            // usable. SubfolderBox also needs its check box ticked.
            FileFormatBox.IsEnabled = !bKeepAll && (m_changeOptions & OutputPagesChangeOptions.ChangeFilenames) != 0;
            CreateSubfolderBox.IsEnabled = !bKeepAll && (m_changeOptions & OutputPagesChangeOptions.ChangeFolders) != 0;
            SubfolderBox.IsEnabled = CreateSubfolderBox.IsEnabled && CreateSubfolderBox.IsChecked == true;
            updateFolderTree();

            // Without a music-track project or a checked track, track is null and the preview is
            // cleared.
            MusicTrack track = AppInfo.GetProjectAs<IMusicTracks>()?.Tracks.FirstOrDefault(t => t.IsChecked);
            if (track == null || bKeepAll)
            {
                PreviewText.Text = "";
                return;
            }
            // With subfolders on, the subfolder and file-name patterns are combined into one
            // sub-path. Otherwise the file-name pattern alone is used.
            string pattern = SubfolderBox.IsEnabled ? Utils.CombineSubFolderAndFileFormatToSubPath(SubfolderBox.Text.Trim(), FileFormatBox.Text.Trim()) : FileFormatBox.Text.Trim();
            ICodec codec = AppInfo.GetProjectAs<ISelectedCodec>()?.Codec;
            // Without a codec the track keeps its own extension, so a checked "a.flac" previews
            // with ".flac".
            string extension = codec != null ? codec.FileExtension[0] : Path.GetExtension(track.Filename);
            PreviewText.Text = Lang._("MusicStudio.Pages.OutputPage.Preview", "For example:") + " " + FilenameGenerator.Generate(track, pattern) + extension;
        }

        /// <summary>
        /// Rebuilds the folder tree of the subfolder pattern off the UI thread. A run still going is
        /// cancelled; only the newest run's tree is shown.
        /// </summary>
        private void updateFolderTree()
        {
            // Only a worker still running is cancelled. Its late results are also dropped by the
            // sender check below.
            if (m_folderTreeWorker != null && m_folderTreeWorker.IsBusy)
                m_folderTreeWorker.CancelAsync();
            // The tree is visible only while subfolders may be set.
            FolderTree.Visibility = SubfolderBox.IsEnabled ? Visibility.Visible : Visibility.Collapsed;
            var worker = new OutputFormatProjectHelper.OutputFolderTreeWorker(SubfolderBox.IsEnabled, AppInfo.GetProjectAs<IMusicTracks>(), SubfolderBox.Text.Trim(), AppInfo.IsDesignMode, null);
            // The worker reports off the UI thread, so the tree is set through the Dispatcher. The
            // sender check runs there, against the field as it is at that moment. A null tree
            // leaves the shown tree as it was.
            worker.OnNewOutputFolderTree += (sender, tree, userData) => Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (sender == m_folderTreeWorker && tree != null)
                    FolderTree.ItemsSource = tree;
            }));
            // The field is set before the run starts, so every result of this worker finds it
            // current.
            m_folderTreeWorker = worker;
            worker.RunWorkerAsync();
        }
    }
}
