/*
 * Holds the settings of the video-to-music wizard: the output folder, a filename, the chosen codec
 * and the track XML. CreateWorker hands this project to a Video2MusicWorker. Load reads the output
 * folder from the value store, and Store writes it back. Both use a key made by replacing
 * %SETTING% in the given base ID. The folder is a disposable Peru.Uri owned by this object, and
 * replacing it or cleaning up disposes the old one. Dispose, whether called directly or from the
 * finalizer, runs CleanUp at most once.
 */
using System;

using Peru;

using Common;
using MusicStudio.Classes.Worker;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes.Projects
{
    public class Video2MusicProject : IProject, IDisposable, ISelectedFilename, ISelectedCodec
    {
        /// <summary>
        /// Owned here; every path that replaces or clears it disposes the old instance first.
        /// </summary>
        private Peru.Uri m_selectedFolder = null;
        public Video2MusicProject()
        {
            CloseAppWithoutMessage = true;
        }

        public virtual string ID
        {
            get { return "video2music"; }
        }
        public virtual void CleanUp()
        {
            // Disposing before nulling releases the folder Uri, and the null check makes a
            // repeated CleanUp harmless.
            if (m_selectedFolder != null) { m_selectedFolder.Dispose(); }
            m_selectedFolder = null;

            Codec = null;
            TrackXml = null;
        }
        public bool CanLeavePage(bool nextPage, IWizardPage page)
        {
            return true;
        }
        public void OnEnterPage(bool nextPage, IWizardPage page)
        {
        }
        public void OnEnteredPage(bool nextPage, IWizardPage page)
        {
        }
        public void OnLeavePage(bool nextPage, IWizardPage page)
        {
        }
        /// <summary>
        /// Each call builds a new worker that is given this project instance.
        /// </summary>
        public virtual IWorker CreateWorker()
        {
            return new Video2MusicWorker(this);
        }
        /// <summary>
        /// The finalizer goes through Dispose, so the folder Uri is released even when no caller
        /// disposed the project.
        /// </summary>
        ~Video2MusicProject()
        {
            Dispose();
        }

        public string Filename { get; set; }
        public Peru.Uri SelectedFolder
        {
            get { return m_selectedFolder; }
        }

        public bool SetSelectedFolder(string newFolderPathOrUri)
        {
            if (m_selectedFolder != null) { m_selectedFolder.Dispose(); }
            // Always returns true; the parsed folder replaces the old one, and an empty string
            // from Load is passed through as well.
            m_selectedFolder = Utils.PeruUriFromString(newFolderPathOrUri);
            return true;
        }


        public ICodec Codec { get; set; }
        public string TrackXml { get; set; }
        public virtual void Load(string baseID)
        {
            // Filename is reset on every load and is never written by Store.
            Filename = "";

            // A missing setting loads as an empty string, which is then handed to
            // SetSelectedFolder.
            string folder = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            SetSelectedFolder(folder);
        }
        public virtual void Store(string baseID)
        {
            // An unset or empty folder is stored as an empty string, so an older path does not
            // stay in the value store.
            if (SelectedFolder != null && !SelectedFolder.IsEmpty)
            {
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), SelectedFolder.ToString());
            }
            else
            {
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            }
        }

		/// <summary>
		/// Diese Funktion gibt alle allozierten Ressourcen wieder frei.
		/// </summary>
		protected bool m_bIsDisposed = false;
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected void DisposeInstance()
		{
			// The flag makes CleanUp run at most once, and the Synchronized attribute locks the
			// instance so concurrent Dispose calls cannot run it together.
			if (!m_bIsDisposed)
			{
				CleanUp();
			}

			m_bIsDisposed = true;
		}

		/// <summary>
		/// Diese Funktion gibt alle allozierten (unmanagten) Resourcen wieder frei.
		/// </summary>
		public virtual void Dispose()
		{
			// gibt alle allozierten Ressourcen wieder frei
			DisposeInstance();

			// sagt dem Garbage Collector das es dieses Object nicht mehr abbauen muss
			GC.SuppressFinalize(this);
		}

        #region IProject Members


        public bool CloseAppWithoutMessage
        {
            get;
            set;
        }
        #endregion

        #region IBaseWizardProject Members


        /// <summary>
        /// Always true for this project.
        /// </summary>
        public bool DisplayOuputFolderOnResultPage
        {
            get { return true; }
        }
        #endregion
    }
}
