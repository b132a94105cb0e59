/*
 * Describes the organize job and builds the folder preview that output pages share.
 * OrganizeProject holds the filename and subfolder patterns and the chosen target folder. It saves
 * and restores them under keys made from a base ID, and it hands itself to OrganizeWorker.
 * OutputFormatProjectHelper expands the subfolder pattern for each checked track of any
 * IMusicTracks project and merges the results into a tree of folder names. OutputFolderTreeWorker
 * runs that work on a BackgroundWorker thread and raises an event with the tree.
 * updateHasOnlyOneCustomSubFolder uses the same tree to flag whether the pattern yields a single
 * chain of folders.
 */
using Common.Executables;
using System;
using System.Collections.Generic;
using System.Linq;

using Ash_Lang2.Interop;
using Common;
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

namespace MusicStudio.Classes.Projects
{
    /// <summary>
    /// Holds one target folder, a disposable Peru.Uri that this object owns. The folder is released
    /// in CleanUp or whenever it is replaced.
    /// </summary>
    class OrganizeProject : MusicTracksProject, IProject, IOutputFormat, IOutputPageSelection
    {
        #region private attributes
        /// <summary>
        /// Target folder, replaced through SetSelectedFolder, setSelectedFolderUri or Load and
        /// disposed in CleanUp. Callers must not keep the instance returned by SelectedFolder past
        /// either of these.
        /// </summary>
        private Peru.Uri m_selectedFolder;
        #endregion

        #region constructor
        public OrganizeProject()
        {
            // These are the defaults before Load runs: files are named from track, artist and
            // title tags, with no subfolder, and both the folder and the filename output pages may
            // be changed. Load overwrites the format with its own default of %FILENAME% when
            // nothing is stored.
            OutputFileFormat = "%TRACK% - %ARTIST% - %TITLE%";
            CustomSubfolder = "";
            CreateSubfolder = false;
            HasOnlyOneCustomSubFolder = false;
            OutputPageSelection = OutputPagesChangeOptions.ChangeFolders | OutputPagesChangeOptions.ChangeFilenames;
            AllowKeepAllOutputSettings = false;
            HandlePlaylists = PlaylistHandling.LoadUniqueFiles;
        }
        #endregion

        #region public properties
        public override string ID { get { return "organize"; } }
        #endregion

        #region public methods

        public override void CleanUp()
        {
            // Base cleanup runs first. The folder is then released and set to null, so a later
            // Store writes an empty path.
            base.CleanUp();

            if (m_selectedFolder != null)
                m_selectedFolder.Dispose();
            m_selectedFolder = null;
        }

        public override bool CanLeavePage(bool nextPage, Common.IWizardPage page)
        {
            if (!base.CanLeavePage(nextPage, page)) return false;
            
            return true;
        }

        public override IWorker CreateWorker()
        {
            // Each call builds a new worker bound to this project instance.
            return new Worker.OrganizeWorker(this);
        }

        #endregion

        #region IOutputFormat

        public string OutputFormat
        {
            get
            {
                // Built from CustomSubfolder and OutputFileFormat on every read and never cached,
                // so a change to either property shows up here at once.
                return Utils.CombineSubFolderAndFileFormatToSubPath(CustomSubfolder, OutputFileFormat);
            }
        }

        public string OutputFileFormat{ get; set;}
        public string CustomSubfolder{ get; set;}
        /// <summary>
        /// Written from outside by OutputFormatProjectHelper.updateHasOnlyOneCustomSubFolder. Apart
        /// from the constructor default, this class does not change it.
        /// </summary>
        public bool HasOnlyOneCustomSubFolder { get; set; }

        public bool CreateSubfolder { get; set; }
        #endregion

        #region ISelectedOutputFolder

        public void updateHasOnlyOneCustomSubFolder()
        {
            OutputFormatProjectHelper.updateHasOnlyOneCustomSubFolder(this, CreateSubfolder, CustomSubfolder, IsInDesignMode);
            OnPropertyChanged("HasOnlyOneCustomSubFolder");
        }

        public Peru.Uri SelectedFolder
        {
            get
            {
                return m_selectedFolder;
            }
        }
        /// <summary>
        /// Turns a path or URI string into a Peru.Uri and stores it after disposing the old value.
        /// It always returns true.
        /// </summary>
        public bool SetSelectedFolder(string newFolderPathOrUri)
        {
            if (m_selectedFolder != null) m_selectedFolder.Dispose();
            m_selectedFolder = null;

            return setSelectedFolderUri(Utils.PeruUriFromString(newFolderPathOrUri));
        }
        /// <summary>
        /// Takes ownership of an already built Uri and disposes the one it replaces. Load uses it
        /// directly for the Music folder object returned by Peru.
        /// </summary>
        private bool setSelectedFolderUri(Peru.Uri newFolderPathOrUri)
        {
            if (m_selectedFolder != null) m_selectedFolder.Dispose();

            m_selectedFolder = newFolderPathOrUri;

            return true;
        }

        #endregion

        #region ITracklistDescription

        public override object TracklistDescription
        {
            get
            {
                return Lang._("MusicStudio.classes.OrganizeProject.TracklistDescription", "Please add files to be organized.");
            }
        }

        #endregion

        #region ISetting

        /// <summary>
        /// Each key is made by replacing the %SETTING% placeholder in baseID with one setting's
        /// name, so a single baseID yields a format key, a path key and a subfolder-flag key. When
        /// no format is stored, the format becomes %FILENAME% rather than the constructor's tag
        /// pattern.
        /// </summary>
        public override void Load(string baseID)
        {
            OutputFileFormat = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), "%FILENAME%");
            var sFolder = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            // An empty stored path, which Store writes when no folder was set, falls back to the
            // user's Music folder so the output page has a folder to show.
            if (string.IsNullOrEmpty(sFolder))
            {
                // Set user files folder
                setSelectedFolderUri(Peru.System.GetUserFilesFolder(Peru.System.UserFilesFolderTypes.Music));
            }
            else
            {
                SetSelectedFolder(sFolder);
            }
            CreateSubfolder = AppInfo.ValueStore.LoadBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), false);
        }
        /// <summary>
        /// Writes the same three keys that Load reads. A null or empty folder is written as an
        /// empty string, which the next Load turns into the Music folder.
        /// </summary>
        public override void Store(string baseID)
        {
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), OutputFileFormat);
            if(SelectedFolder != null && !SelectedFolder.IsEmpty)
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), SelectedFolder.ToString());
            else
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            AppInfo.ValueStore.StoreBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), CreateSubfolder);
        }

        #endregion

        #region IOutputPageSelection

        public OutputPagesChangeOptions OutputPageSelection { get; set; }
        /// <summary>
        /// Only derived classes can change this; this project keeps it false.
        /// </summary>
        public bool AllowKeepAllOutputSettings { get; protected set; }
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

    /// <summary>
    /// Builds folder previews from a subfolder pattern for any project that has tracks. It keeps no
    /// state; all input comes in through parameters.
    /// </summary>
    public static class OutputFormatProjectHelper
    {
        /// <summary>
        /// Captures its arguments at construction and runs CreateOutputFolderTree off the UI thread
        /// once started with RunWorkerAsync. CancelAsync stops it, and the tree arrives through
        /// OnNewOutputFolderTree and as the DoWork result.
        /// </summary>
        public class OutputFolderTreeWorker : System.ComponentModel.BackgroundWorker
        {
            private bool bDoCreateSubFolder;
            private IMusicTracks project;
            private string sSubFolderFormat;
            private bool bIsInDesignMode;
            /// <summary>
            /// Opaque caller value passed back unchanged with the finished tree, so one handler can
            /// tell several workers apart.
            /// </summary>
            private object UserData;

            public OutputFolderTreeWorker(bool bDoCreateSubFolder, IMusicTracks project, string sSubFolderFormat, bool bIsInDesignMode, object userData)
                :base()
            {
                this.bDoCreateSubFolder = bDoCreateSubFolder;
                this.project = project;
                this.sSubFolderFormat = sSubFolderFormat;
                this.bIsInDesignMode = bIsInDesignMode;
                this.UserData = userData;

                this.HasFinished = false;

                // Needed for CancelAsync to work. CreateOutputFolderTree polls CancellationPending
                // through the worker passed to it.
                WorkerSupportsCancellation = true;
                DoWork += OutputFolderTreeWorker_DoWork;
            }

            /// <summary>
            /// Runs on a thread-pool thread, so OnNewOutputFolderTree subscribers are called on
            /// that thread and must marshal to the UI themselves. After a cancellation the tree is
            /// null, and the event still fires with that null.
            /// </summary>
            protected void OutputFolderTreeWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
            {
                HasFinished = false;
                // The sender is this worker. Passing it on lets the tree builder poll for
                // cancellation.
                var worker = sender as OutputFolderTreeWorker;
                var result = OutputFormatProjectHelper.CreateOutputFolderTree(bDoCreateSubFolder, project, sSubFolderFormat, bIsInDesignMode, worker);
                e.Result = result;
                // Marks the run as cancelled whenever CancelAsync was called during the run, even
                // if the tree was already complete.
                e.Cancel = CancellationPending;
                if(OnNewOutputFolderTree != null)
                    OnNewOutputFolderTree(worker, result, worker.UserData);
                // Set only after the event handlers return, so a true value means the result has
                // been delivered.
                HasFinished = true;
            }

            public delegate void OnNewOutputFolderTreeHandler(OutputFolderTreeWorker worker, List<TreeFolderItem> result, object userData);
            public event OnNewOutputFolderTreeHandler OnNewOutputFolderTree;

            public bool HasFinished { get; protected set; }
        }


        /// <summary>
        /// Returns the top-level folders, each TreeFolderItem holding its child folders in Folders,
        /// merged across all checked tracks. It returns null when the worker is cancelled and a
        /// fixed sample tree in design mode.
        /// </summary>
        public static List<TreeFolderItem> CreateOutputFolderTree(bool bDoCreateSubFolder, IMusicTracks project, string sSubFolderFormat, bool bIsInDesignMode, System.ComponentModel.BackgroundWorker worker = null)
        {
            var result = new List<TreeFolderItem>();

            // Design mode gets six sample artist folders so the designer has something to show
            // without tracks. The worker is not consulted in this case.
            if (bIsInDesignMode)
            {
                result.Add(new TreeFolderItem("Artist", new TreeFolderItem("Year", "Album")));
                result.Add(new TreeFolderItem("Artist1", new TreeFolderItem("Year", "Album")));
                result.Add(new TreeFolderItem("Artist2", new TreeFolderItem("Year", "Album")));
                result.Add(new TreeFolderItem("Artist3", new TreeFolderItem("Year", "Album")));
                result.Add(new TreeFolderItem("Artist4", new TreeFolderItem("Year", "Album")));
                result.Add(new TreeFolderItem("Artist5", new TreeFolderItem("Year", "Album")));
                return result;
            }

            // worker present? cancelled?
            if (worker != null && worker.CancellationPending) return null;

            // An empty list, not null, means there is nothing to show; null is kept for
            // cancellation only.
            if (!bDoCreateSubFolder || project == null || sSubFolderFormat == null || sSubFolderFormat.Length < 1 || project.Tracks == null || project.Tracks.Count < 1)
                return result;

            
                

            foreach(var track in project.Tracks)
            {
                // worker present? cancelled?
                if (worker != null && worker.CancellationPending) break;

                // Unchecked tracks are skipped, so unchecking a track can remove folders from the
                // preview.
                if (track != null && track.IsChecked)
                {
                    // The pattern is expanded with this track's tags; a result such as
                    // Artist\2001\Album becomes one path of three folder levels.
                    var sSubPath = FilenameGenerator.Generate(track, sSubFolderFormat);
                    if (sSubPath != null && sSubPath.Length >= 1)
                    {
                        // Normalizes separators. For example, \Artist\\2001/Album/ becomes
                        // /Artist//2001/Album/, then /Artist/2001/Album/, then Artist/2001/Album.
                        sSubPath = sSubPath.Replace("\\", "/").Replace("//", "/").Trim('/');
                        if (sSubPath != null && sSubPath.Length >= 1)
                        {
                            var aParts = sSubPath.Split(new char[] { '/' });
                            var folder = result;
                            for (int n = 0; n < aParts.Length; n++)
                            {
                                var s = aParts[n];
                                // The single replace pass can leave empty parts: a///b becomes
                                // a//b and splits into a, an empty part and b. Skipping the empty
                                // part keeps blank folders out of the tree.
                                if(s != null && s.Length >= 1)
                                {
                                    // does subfolder already exists
                                    if (folder == null)
                                        break;
                                    TreeFolderItem item = null;
                                    // Searches the current level linearly by exact, case-sensitive
                                    // text, so Rock and rock become two sibling folders. Tracks
                                    // that share a prefix reuse the same nodes: A/1 and A/2 give
                                    // one A with the children 1 and 2.
                                    foreach (var e in folder)
                                    {
                                        // worker present? cancelled?
                                        if (worker != null && worker.CancellationPending) break;

                                        if (e != null && e.Text.Equals(s))
                                        {
                                            item = e;
                                            break;
                                        }
                                    }
                                    // worker present? cancelled?
                                    if (worker != null && worker.CancellationPending) break;

                                    // add new one?
                                    if(item == null)
                                    {
                                        item = new TreeFolderItem(s);
                                        folder.Add(item);
                                    }
                                    // Descends, so the next part is looked up among this folder's
                                    // children.
                                    folder = item.Folders;
                                }
                            }
                        }
                    }
                }
            }

            // worker present? cancelled?
            if (worker != null && worker.CancellationPending) return null;

            return result;
        }

        /// <summary>
        /// Sets HasOnlyOneCustomSubFolder to true when subfolders are off, the pattern is empty, or
        /// there are no tracks or folders. Otherwise the value comes from walking the preview tree,
        /// built here without a worker.
        /// </summary>
        public static void updateHasOnlyOneCustomSubFolder(IProject project, bool bDoCreateSubFolder, string sSubFolderFormat, bool bIsInDesignMode)
        {
            var outputProject = project as IOutputFormat;
            if (outputProject == null) return;

            if(bIsInDesignMode || !bDoCreateSubFolder || sSubFolderFormat == null || sSubFolderFormat.Length < 1)
            {
                outputProject.HasOnlyOneCustomSubFolder = true;
                return;
            }

            var musicTracksProject = project as IMusicTracks;
            if (musicTracksProject == null || musicTracksProject.Tracks == null || musicTracksProject.Tracks.Count < 1)
            {
                outputProject.HasOnlyOneCustomSubFolder = true;
                return;
            }


            // create preview tree
            var tree = CreateOutputFolderTree(bDoCreateSubFolder, project as IMusicTracks, sSubFolderFormat, bIsInDesignMode, null);
            // A null tree is treated the same as an empty one.
            if(tree == null || tree.Count < 1)
            {
                outputProject.HasOnlyOneCustomSubFolder = true;
                return;
            }

            // check if tree has max one subfolder at each level
            // Two or more top-level folders already give false, for example two artists with one
            // album each; a single top-level folder is then checked down its chain.
            var hasOnlyOneSubFolder = tree.Count == 1;
            for(int i=0;i<tree.Count && hasOnlyOneSubFolder;i++)
            {
                hasOnlyOneSubFolder = hasMaxOneSubFolder(tree[i]);
                if (!hasOnlyOneSubFolder) break;
            }

            outputProject.HasOnlyOneCustomSubFolder = hasOnlyOneSubFolder;
        }

        /// <summary>
        /// Walks down the chain of single children, returning true at a leaf and false at the first
        /// folder with two or more children. Artist &gt; 2001 &gt; Album gives true; Artist holding
        /// both 2001 and 2002 gives false.
        /// </summary>
        private static bool hasMaxOneSubFolder(TreeFolderItem item)
        {
            if (item == null || item.Folders.Count < 1) return true;
            if (item.Folders.Count > 1) return false;
            return hasMaxOneSubFolder(item.Folders[0]);
        }

    }
}
