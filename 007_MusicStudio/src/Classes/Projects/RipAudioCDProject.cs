/*
 * Rips an audio CD into files: the track list comes from the disc in the source drive (the CD
 * lookup fills it on the rip page, with the album values the page binds), the codec page chooses
 * the format, the output pages the folder and the name pattern. Load and Store keep the pattern,
 * the folder (the user's Music folder when none is stored), the subfolder switch and the source
 * drive. The quick rip is the same job under its own ID, so it keeps its own settings.
 */
using Ash_Lang2.Interop;
using MusicStudio.Classes.Worker;
using MusicStudio.Interfaces;
using Peru;

namespace MusicStudio.Classes.Projects
{
   public class RipAudioCDProject : MusicTracksProject, ISelectedSourceDrive, IAlbumInformation, ISelectedCodec, IOutputFormat
   {
      private const string DefaultFileFormat = "%TRACK% - %ARTIST% - %TITLE%";
      private readonly bool m_bIsQuickRip;
      /// <summary>
      /// Owned by this project: it is disposed whenever it is replaced and in CleanUp.
      /// </summary>
      private Uri m_selectedFolder = null;
      private string m_artist = "";
      private string m_albumName = "";
      private string m_genre = "";
      private string m_year = "";

      public RipAudioCDProject(bool bIsQuickRip) : base()
      {
         m_bIsQuickRip = bIsQuickRip;
         canChangeTrackList = false;
         OutputFileFormat = DefaultFileFormat;
         CreateSubfolder = false;
         HasOnlyOneCustomSubFolder = false;
      }

      #region IProject
      public override string ID
      {
         get { return m_bIsQuickRip ? "quickrip" : "rip"; }
      }

      public override void CleanUp()
      {
         base.CleanUp();
         if (m_selectedFolder != null)
         {
            m_selectedFolder.Dispose();
         }
         m_selectedFolder = null;
         Codec = null;
         SelectedSourceDrive = null;
      }

      public override IWorker CreateWorker()
      {
         return new RipAudioCDWorker(this);
      }
      #endregion

      #region ISelectedSourceDrive
      public AdavDrive SelectedSourceDrive { get; set; }
      #endregion

      #region IAlbumInformation
      public string Artist
      {
         get { return m_artist; }
         set { m_artist = value; OnPropertyChanged("Artist"); }
      }

      public string AlbumName
      {
         get { return m_albumName; }
         set { m_albumName = value; OnPropertyChanged("AlbumName"); }
      }

      public string Genre
      {
         get { return m_genre; }
         set { m_genre = value; OnPropertyChanged("Genre"); }
      }

      public string Year
      {
         get { return m_year; }
         set { m_year = value; OnPropertyChanged("Year"); }
      }

      public void Reset()
      {
         Artist = "";
         AlbumName = "";
         Genre = "";
         Year = "";
      }
      #endregion

      #region ISelectedCodec
      public ICodec Codec { get; set; }
      #endregion

      #region IOutputFormat
      /// <summary>
      /// Combines the custom subfolder and the file name pattern into one relative output sub-path.
      /// </summary>
      public string OutputFormat
      {
         get { return Utils.CombineSubFolderAndFileFormatToSubPath(this.CustomSubfolder, this.OutputFileFormat); }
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
      public bool SetSelectedFolder(string newFolderPathOrUri)
      {
         if (m_selectedFolder != null) m_selectedFolder.Dispose();
         m_selectedFolder = Utils.PeruUriFromString(newFolderPathOrUri);
         return true;
      }

      public bool DisplayOuputFolderOnResultPage
      {
         get { return true; }
      }
      #endregion

      #region IMusicTracks
      public override object TracklistDescription
      {
         get { return Lang._("MusicStudio.classes.RipAudioCDProject.TracklistDescription", "Please insert an audio CD."); }
      }
      #endregion

      /// <summary>
      /// Settings missing from the store fall back to the pattern "%TRACK% - %ARTIST% - %TITLE%",
      /// the user's Music folder, no subfolder and the first drive.
      /// </summary>
      public override void Load(string baseID)
      {
         this.OutputFileFormat = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), DefaultFileFormat);
         string sFolder = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
         if (string.IsNullOrEmpty(sFolder))
         {
            if (m_selectedFolder != null) m_selectedFolder.Dispose();
            m_selectedFolder = Peru.System.GetUserFilesFolder(Peru.System.UserFilesFolderTypes.Music);
         }
         else
         {
            SetSelectedFolder(sFolder);
         }
         this.CreateSubfolder = AppInfo.ValueStore.LoadBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), false);
         SelectedSourceDrive = AdavHelper.LoadSelectedDrive(ID, Constants.Registry_Drive_Setting_SelectedSource);
      }

      public override void Store(string baseID)
      {
         AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), this.OutputFileFormat);
         if (this.SelectedFolder != null && !this.SelectedFolder.IsEmpty)
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), this.SelectedFolder.ToString());
         else
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
         AppInfo.ValueStore.StoreBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), this.CreateSubfolder);
         AdavHelper.StoreSelectedDrive(ID, Constants.Registry_Drive_Setting_SelectedSource, SelectedSourceDrive);
      }
   }
}
