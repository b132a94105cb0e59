/*
 * Project that converts its track list to another format: the codec, the output folder (none:
 * next to each source file), the naming pattern with an optional subfolder, and whether the
 * original files go to the recycle bin once converted. The pattern, folder and subfolder flag are
 * kept in the value store under baseID's "%SETTING%" keys. CreateWorker hands the project to a
 * ConvertAudioWorker.
 */
using Ash_Lang2.Interop;
using MusicStudio.Classes.Worker;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes.Projects
{
    public class ConvertAudioProject : MusicTracksProject, ISelectedCodec, IOutputFormat, IExtendedProjectSettings
    {
        /// <summary>
        /// Owned by this project: disposed when replaced and in CleanUp.
        /// </summary>
        private Peru.Uri m_selectedFolder;

        public ConvertAudioProject()
        {
            OutputFileFormat = "%FILENAME%";
            CustomSubfolder = "";
            estimateType = EstimateType.CODEC;
            HandlePlaylists = PlaylistHandling.LoadUniqueFiles;
        }

        public override string ID
        {
            get { return "convert"; }
        }

        public override void CleanUp()
        {
            base.CleanUp();
            m_selectedFolder?.Dispose();
            m_selectedFolder = null;
            Codec = null;
        }

        public override IWorker CreateWorker()
        {
            return new ConvertAudioWorker(this);
        }

        public override object TracklistDescription
        {
            get { return Lang._("MusicStudio.classes.ConvertAudioProject.TracklistDescription", "Please add files to be converted."); }
        }

        public ICodec Codec { get; set; }

        /// <summary>
        /// Set only by the extended settings; Load and Store leave it untouched.
        /// </summary>
        public bool DeleteOriginalFiles { get; set; }

        #region IOutputFormat
        public string OutputFormat
        {
            get { return Utils.CombineSubFolderAndFileFormatToSubPath(CustomSubfolder, OutputFileFormat); }
        }
        public string OutputFileFormat { get; set; }
        public string CustomSubfolder { get; set; }
        public bool HasOnlyOneCustomSubFolder { get; set; }
        public bool CreateSubfolder { get; set; }

        public void updateHasOnlyOneCustomSubFolder()
        {
            OutputFormatProjectHelper.updateHasOnlyOneCustomSubFolder(this, CreateSubfolder, CustomSubfolder, IsInDesignMode);
            OnPropertyChanged("HasOnlyOneCustomSubFolder");
        }

        /// <summary>
        /// Null or empty: each file is written next to its source.
        /// </summary>
        public Peru.Uri SelectedFolder
        {
            get { return m_selectedFolder; }
        }

        public bool SetSelectedFolder(string newFolderPathOrUri)
        {
            m_selectedFolder?.Dispose();
            m_selectedFolder = Utils.PeruUriFromString(newFolderPathOrUri);
            return true;
        }

        public bool DisplayOuputFolderOnResultPage
        {
            get { return true; }
        }
        #endregion

        #region IExtendedProjectSettings
        public bool HasExtendedSettings
        {
            get { return true; }
        }

        /// <summary>
        /// The one further setting is a question: whether the originals go to the recycle bin.
        /// </summary>
        public void ShowExtendedSettingsDialog()
        {
            MusicStudioMessagebox dlg = new MusicStudioMessagebox(AppInfo.MainWindow, false, true);
            DeleteOriginalFiles = dlg.HandleShowModal(Lang._("MusicStudio.classes.ConvertAudioProject.ExtendedSettings.Caption", "Convert settings"),
                Lang._("MusicStudio.classes.ConvertAudioProject.ExtendedSettings.DeleteOriginalFiles", "Move the original files to the recycle bin once they are converted?"));
        }
        #endregion

        public override void Load(string baseID)
        {
            OutputFileFormat = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), "%FILENAME%");
            SetSelectedFolder(AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), ""));
            CreateSubfolder = AppInfo.ValueStore.LoadBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), false);
        }

        public override void Store(string baseID)
        {
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), OutputFileFormat);
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), SelectedFolder == null || SelectedFolder.IsEmpty ? "" : SelectedFolder.ToString());
            AppInfo.ValueStore.StoreBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), CreateSubfolder);
        }
    }
}
