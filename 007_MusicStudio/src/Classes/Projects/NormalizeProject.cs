/*
 * Project that normalises the volume of its track list. It adds the codec choice, the output
 * folder, the naming pattern and the target level to the base track handling. Load and Store
 * persist these through AppInfo.ValueStore by substituting each setting name into the "%SETTING%"
 * placeholder of baseID. CreateWorker hands the configured project to a NormalizeWorker. The
 * extended settings dialog can change the target level and whether the original files are deleted.
 */
#region Namespaces
using Ash_Lang2.Interop;
using Common;
using Common.Classes;
using MusicStudio.Classes.Worker;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using Peru;
#endregion

namespace MusicStudio.Classes.Projects
{
   public class NormalizeProject : MusicTracksProject, ISelectedCodec, IOutputFormat, IExtendedProjectSettings
   {
      /// <summary>
      /// Owned by this project: it is disposed whenever it is replaced and in CleanUp.
      /// </summary>
      private Uri m_selectedFolder = null;

      public NormalizeProject() : base()
      {
         CreateSubfolder = false;
         HasOnlyOneCustomSubFolder = false;
         // Same default as the one Load falls back on when nothing is stored.
         TargetVolumeDB = 89.0;
         // Some parameter
         this.HandlePlaylists = PlaylistHandling.LoadUniqueFiles;
      }

      #region IProject
      /// <summary>
      /// Also serves as the key prefix in ShowMessageDialogForProject.
      /// </summary>
      public override string ID
      {
         get { return "normalize"; }
      }
      /// <summary>
      /// The base cleanup runs first, so the workers have stopped before the folder and codec they
      /// may use are released.
      /// </summary>
      public override void CleanUp()
      {
         base.CleanUp();
         if (m_selectedFolder != null)
         {
            m_selectedFolder.Dispose();
         }
         m_selectedFolder = null;
         Codec = null;
      }
      public override bool CanLeavePage(bool nextPage, Common.IWizardPage page)
      {
         return base.CanLeavePage(nextPage, page);
      }

      public override IWorker CreateWorker()
      {
         return new NormalizeWorker(this);
      }
      #endregion

      #region NormalizeProjectOptions
      public double TargetVolumeDB { get; set; }

      #endregion

      #region ISelectedCodec
      public ICodec Codec { get; set; }
      #endregion

      #region IOutputFormat
      /// <summary>
      /// Combines the custom subfolder and the file name pattern into one relative output sub-path.
      /// </summary>
      public string OutputFormat { get
         {
            return Utils.CombineSubFolderAndFileFormatToSubPath(this.CustomSubfolder, this.OutputFileFormat);
         }
      }
      public string OutputFileFormat { get; set; }
      public string CustomSubfolder { get; set; }
      public bool HasOnlyOneCustomSubFolder { get; set; }
      public bool CreateSubfolder { get; set; }
      public void updateHasOnlyOneCustomSubFolder()
      {
         OutputFormatProjectHelper.updateHasOnlyOneCustomSubFolder(this, this.CreateSubfolder, this.CustomSubfolder, IsInDesignMode);
         OnPropertyChanged("HasOnlyOneCustomSubFolder");
      }

      public Uri SelectedFolder
      {
         get { return m_selectedFolder; }
      }
      /// <summary>
      /// Disposes the previous folder before replacing it and always reports success. An empty
      /// string still creates a URI, which Store later treats as empty.
      /// </summary>
      public bool SetSelectedFolder(string newFolderPathOrUri)
      {
         if (m_selectedFolder != null) m_selectedFolder.Dispose();
         m_selectedFolder = Utils.PeruUriFromString(newFolderPathOrUri);
         return true;
      }
      #endregion

      #region IMusicTracks
      public override object TracklistDescription
      {
         get { return Lang._("MusicStudio.classes.NormalizeProject.TracklistDescription", "Please add files to be normalized."); }
      }
      #endregion

      /// <summary>
      /// Settings missing from the store fall back to the pattern "%FILENAME%", no folder, no
      /// subfolder and 89.0.
      /// </summary>
      public override void Load(string baseID)
      {
         this.OutputFileFormat = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format),
                              "%FILENAME%");
         string sOuputPathUri = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path),
                                                              "");
         SetSelectedFolder(sOuputPathUri);
         this.CreateSubfolder = AppInfo.ValueStore.LoadBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder),
                                                            false);
         this.TargetVolumeDB = AppInfo.ValueStore.LoadDouble(baseID.Replace("%SETTING%", Constants.Registry_Normalize_TargetVolumeDB),
                                                            89.0);
      }

      public override void Store(string baseID)
      {
         AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format),
                                                              this.OutputFileFormat);
         // A null or empty folder is stored as an empty string, which Load then passes back to
         // SetSelectedFolder.
         if (this.SelectedFolder != null && !this.SelectedFolder.IsEmpty)
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path),
                                                              this.SelectedFolder.ToString());
         else
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path),
                                                              "");
         AppInfo.ValueStore.StoreBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder),
                                                            this.CreateSubfolder);
         AppInfo.ValueStore.StoreDouble(baseID.Replace("%SETTING%", Constants.Registry_Normalize_TargetVolumeDB),
                                                            this.TargetVolumeDB);
      }
      #region IExtendedProjectSettings
      /// <summary>
      /// Set only by the extended settings dialog. Load and Store leave it untouched.
      /// </summary>
      public bool DeleteOriginalFiles { get; set; }

      public bool DisplayOuputFolderOnResultPage
      {
         get { return true; }
      }

      public bool HasExtendedSettings { get { return true; } }

      /// <summary>
      /// Values are only taken from the dialog when HandleShowModal returns true, so cancelling
      /// keeps the current settings.
      /// </summary>
      public void ShowExtendedSettingsDialog()
      {
         NormalizeExtendedSettingsDialog dlg = new NormalizeExtendedSettingsDialog(AppInfo.MainWindow, this);
         if (dlg.HandleShowModal())
         {
            this.TargetVolumeDB = dlg.TargetVolume;
            this.DeleteOriginalFiles = dlg.DeleteOriginalFiles;
         }
         dlg = null;
      }
      #endregion
   }
}
