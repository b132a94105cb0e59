/*
 * Describes the playlist job. It keeps the chosen output folder, filename and playlist extension,
 * and it saves the format, folder and subfolder flag under keys derived from a base ID.
 * CreateWorker hands the project to PlaylistGeneratorWorker, which receives this instance with its
 * current settings.
 */
using System;

using Ash_Lang2.Interop;
using Common;
using Common.Executables;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Common.Settings;
using Common.Shell;
using Common.Types.Video;
using FreeDB.Interop;
using MusicStudio.Classes.Worker;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using Peru;
using Playlist.Interop;

namespace MusicStudio.Classes.Projects
{
    public class PlaylistGeneratorProject : MusicTracksProject, ISelectedFilename, ISelectedPlaylistExtension
    {
        #region private attributes
        /// <summary>
        /// Output folder owned by this object. It is disposed whenever SetSelectedFolder replaces
        /// it.
        /// </summary>
        private Peru.Uri m_selectedFolder;
        #endregion

        #region constructor
        public PlaylistGeneratorProject()
        {
            OutputFileFormat = "%FILENAME%";
            CustomSubfolder = "";
            CreateSubfolder = false;
            canReorderTracks = true;
            AllowShuffleTracks = true;
        }
        #endregion

        #region ISelectedFilename

        /// <summary>
        /// Store does not write Filename or PlaylistExtension and Load does not read them, so both
        /// start as null each time the project is created.
        /// </summary>
        public string Filename{get; set;}
        public IExtension PlaylistExtension { get; set; }

        #endregion

        #region ISelectedOutputFolder 

        public string OutputFileFormat { get; set; }
        public string CustomSubfolder { get; set; }

        public bool CreateSubfolder { get; set; }

        public Peru.Uri SelectedFolder
        {
            get
            {
                return m_selectedFolder;
            }
        }
        /// <summary>
        /// Disposes the previous folder, then parses the string into a new one. It always returns
        /// true.
        /// </summary>
        public bool SetSelectedFolder(string newFolderPathOrUri)
        {
            if (m_selectedFolder != null) m_selectedFolder.Dispose();

            m_selectedFolder = Utils.PeruUriFromString(newFolderPathOrUri);

            return true;
        }

        #endregion

        #region ITracklistDescription

        public override object TracklistDescription
        {
            get
            {
                return Lang._("MusicStudio.classes.playlistgeneratorproject.TracklistDescription", "Please add files which will be added to the playlist.");
            }
        }

        #endregion

        #region public properties
        public override string ID { get { return "playlistgenerator"; } }
        #endregion

        #region public methods
        public override IWorker CreateWorker()
        {
            // Returns a new worker bound to this project on each call.
            return new Worker.PlaylistGeneratorWorker(this);
        }
        #endregion

        #region ISetting

        /// <summary>
        /// Each key comes from replacing %SETTING% in baseID. Unlike OrganizeProject, there is no
        /// fallback folder here: the stored path, empty or not, goes straight to SetSelectedFolder.
        /// </summary>
        public override void Load(string baseID)
        {
            OutputFileFormat = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), "%FILENAME%");

            
            var sFolder = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            
            SetSelectedFolder(sFolder);

            CreateSubfolder = AppInfo.ValueStore.LoadBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), false);
        }
        /// <summary>
        /// Writes the same three keys that Load reads. A missing or empty folder is stored as an
        /// empty string.
        /// </summary>
        public override void Store(string baseID)
        {
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), OutputFileFormat);
            if (SelectedFolder != null && !SelectedFolder.IsEmpty)
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), SelectedFolder.ToString());
            else
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            AppInfo.ValueStore.StoreBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), CreateSubfolder);
        }

        #endregion

        /// <summary>
        /// Output page or result page, depending on current settings ("create subfolder folders?") shows the result output folder.
        /// </summary>
        public bool DisplayOuputFolderOnResultPage
        {
            get
            {
                // Returns true whatever CreateSubfolder holds.
                return true;
            }
        }
    }
}
