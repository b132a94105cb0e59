/*
 * Backs a cover search dialog: it queries Discogs for releases that match the typed text, lists
 * them, and downloads the chosen release's cover into a cache before showing it. Both operations
 * share one BackgroundWorker field, and a new request is ignored while that field is set. The
 * DoWork handlers clear the field when they finish, and the completion handlers update the bound
 * properties. IsLoading, m_isLoadingReleases and the image size together decide the status text
 * shown under the cover.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using System.Threading;

using MusicStudio.Interop;
using Ash_Lang2.Interop;

using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Peru;

namespace MusicStudio.Classes
{    
    /// <summary>
    /// BaseBindingItem supplies OnPropertyChanged for binding notifications and IsInDesignMode for
    /// sample data.
    /// </summary>
    class CoverSearchDialogContext : BaseBindingItem
    {
        #region Delegates

        /// <summary>
        /// The message handlers receive is already localized for display.
        /// </summary>
        public delegate void WorkerErrorEventHandler(object sender, string errorMessage);

        #endregion

        #region Events

        /// <summary>
        /// Raised from the worker thread when the search text is empty, so a handler that touches
        /// UI has to pass the work to the dispatcher.
        /// </summary>
        public event WorkerErrorEventHandler OnWorkerError = null;

        #endregion

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public CoverSearchDialogContext()
        {
            // The collection is created once and only cleared afterwards, so bindings to
            // SearchResults keep the same instance.
            m_searchResults = new ObservableCollection<DiscInfoHelper.DiscogsResult>();
            CurrentSelectedCoverUriString = null;

            // In design mode the dialog shows a sample search text in the loading state. Because
            // m_isLoadingReleases is false, the status reads "Loading image...".
            if (IsInDesignMode)
            {
                this.CurrentSearchString = "Artist Album name";

                this.m_isLoadingReleases = false;
                this.IsLoading = true;
            }
        }

        ~CoverSearchDialogContext()
        {
            if (m_LoadingWorker != null)
            {
                m_LoadingWorker.CancelAsync();

                while (m_LoadingWorker != null)
                    Thread.Sleep(50);
            }

            m_currentCoverImage = null;
            m_currentCoverImageSize = System.Drawing.Size.Empty;
            m_searchResults = null;
        }

        /// <summary>
        /// Starts async searching for covers on Discogs (Portal)
        /// </summary>
        public void DoLoadSearchResultsAsync()
        {
            // Only one operation can run at a time. A call made while the worker field is set
            // returns without queuing, so a search started during an image load is dropped.
            if (m_LoadingWorker != null)
                return;

            m_LoadingWorker = new BackgroundWorker();
            m_LoadingWorker.WorkerSupportsCancellation = true;
            m_LoadingWorker.DoWork += new DoWorkEventHandler(LoadSearchResults_DoWork);
            m_LoadingWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(LoadSearchResults_RunWorkerCompleted);

            // Old results and the old size are cleared before the worker starts, so the view shows
            // the searching state at once. Setting IsLoading to true also clears the current image
            // and the selected URI.
            m_searchResults.Clear();
            m_isLoadingReleases = true;
            CurrentCoverImageSize = System.Drawing.Size.Empty;
            IsLoading = true;

            // The context itself is passed as the argument, and DoWork reads the search text from
            // it.
            m_LoadingWorker.RunWorkerAsync(this);
        }

        public void DoGetSelectedCoverImageAsync(string sCoverUriToLoad)
        {
            // Uses the same one-at-a-time guard. A cover picked during a running load is picked up
            // later only through CurrentCoverToLoad, which the completion handler checks.
            if (m_LoadingWorker != null)
                return;

            m_LoadingWorker = new BackgroundWorker();
            m_LoadingWorker.WorkerSupportsCancellation = true;
            m_LoadingWorker.DoWork += new DoWorkEventHandler(GetSelectedCoverImage_DoWork);
            m_LoadingWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(GetSelectedCoverImage_RunWorkerCompleted);

            m_isLoadingReleases = false;
            CurrentCoverImageSize = System.Drawing.Size.Empty;
            IsLoading = true;
            // Records which URI this load is for. The completion handler compares it with
            // CurrentCoverToLoad to detect a newer selection.
            CurrentLoadedCover = sCoverUriToLoad;

            m_LoadingWorker.RunWorkerAsync(sCoverUriToLoad);
        }

        #region Loading covers (Discogs) Threadworker functions

        private void LoadSearchResults_DoWork(object sender, DoWorkEventArgs e)
        {
            // A null result tells the completion handler that nothing arrived.
            e.Result = null;

            CoverSearchDialogContext oContext = e.Argument as CoverSearchDialogContext;
            if (oContext == null)
                throw new Exception("Missing context in LoadSearchResults worker");

            string sSearchText = oContext.CurrentSearchString;

            // For null or empty text, the worker reports a localized error and ends without a
            // query. The completion handler then gets a null result and only resets the loading
            // flags.
            if (sSearchText == null || sSearchText.Length < 1)
            {
                if (oContext.OnWorkerError != null)
                    oContext.OnWorkerError(sender, Lang._("MusicStudio.CoverSearchDialog.Message.EnterArtistOrAlbumName.Text",
                                                          "Please enter at least the searched artist or album name."));

                // Clearing the field here, before the completion handler runs, is what lets the
                // next request start.
                m_LoadingWorker.Dispose();
                m_LoadingWorker = null;
                return;
            }

            // The query returns null when the search failed or found nothing, and a list
            // otherwise.
            e.Result = DiscInfoHelper.QueryDiscogsForReleases(sSearchText);

            GC.Collect();
            GC.WaitForPendingFinalizers();
            m_LoadingWorker.Dispose();
            m_LoadingWorker = null;
        }

        private void LoadSearchResults_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled run leaves all state unchanged, and so does a run whose DoWork ended
            // before a newer operation started, which now owns the loading state.
            if (e.Cancelled || (m_LoadingWorker != null && m_LoadingWorker != sender))
                return;

            this.IsLoading = false;
            m_isLoadingReleases = false;

            // A null list leaves the already cleared results empty. This covers a failed search, a
            // search with no hits and an empty search text.
            List<DiscInfoHelper.DiscogsResult> offerList = e.Result as List<DiscInfoHelper.DiscogsResult>;
            if (offerList == null)
                return;

            // Runs on the thread that started the worker, so the bound collection changes there.
            // Null entries are skipped.
            m_searchResults.Clear();
            foreach(DiscInfoHelper.DiscogsResult result in offerList)
            {
                if(result != null)
                    m_searchResults.Add(result);
            }
            offerList = null;

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        private void GetSelectedCoverImage_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = null;

            // The result is a cache location string, or null when the download failed.
            string sCoverUri = e.Argument as string;
            e.Result = DiscInfoHelper.DownloadCoverImageToCache(sCoverUri);

            GC.Collect();
            GC.WaitForPendingFinalizers();
            m_LoadingWorker.Dispose();
            m_LoadingWorker = null;
        }

        private void GetSelectedCoverImage_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A newer operation started after this DoWork ended owns the loading state.
            if (e.Cancelled || (m_LoadingWorker != null && m_LoadingWorker != sender))
                return;

            // Applies the image only if no other cover was selected in the meantime; otherwise the
            // result is dropped and the newer cover is loaded below.
            if (CurrentLoadedCover == CurrentCoverToLoad)
            {
                Peru.Uri imageUri = null;

                try
                {
                    // The result is stored before the null check. A null result means the download
                    // failed; the size then stays empty, so the status reads "No image".
                    this.CurrentSelectedCoverUriString = e.Result as string;
                    if (this.CurrentSelectedCoverUriString == null)
                    {
                        this.IsLoading = false;
                        return;
                    }

                    imageUri = new Peru.Uri(CurrentSelectedCoverUriString);
                    if (imageUri != null)
                    {
                        // Only a non-empty URI that does not point at a folder is read. Any other
                        // URI leaves the default image in place.
                        if (!imageUri.IsEmpty && !imageUri.IsFolder)
                        {
                            byte[] imageData = MusicStudio.Interop.Classes.CoverArtWork.loadImageData(imageUri);
                            // Decodes the bytes with Constants.MAX_ONLINE_LOADED_COVER_SIZE as the
                            // limit argument. The size text then uses the decoded bitmap's pixel
                            // size, whatever its dpi.
                            CurrentCoverImage = ImageHelper.byteArrayToBitmap(imageData, Constants.MAX_ONLINE_LOADED_COVER_SIZE);
                            CurrentCoverImageSize = ImageHelper.getPixelSize(CurrentCoverImage);

                            imageData = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors while reading or decoding are logged and leave the default image
                    // shown.
                    log.Info("Exception in GetSelectedCoverImage_RunWorkerCompleted");
                    log.Exception(ex);
                }
                finally
                {
                    // The URI object is disposable and is released whether loading succeeded or
                    // not.
                    if (imageUri != null)
                    {
                        imageUri.Dispose();
                        imageUri = null;
                    }
                }
            }

            // Clearing IsLoading makes the view re-read both the image and the size text.
            this.IsLoading = false;

            GC.Collect();
            GC.WaitForPendingFinalizers();

            // Starts one more load when the selection changed. For example, if the user clicks
            // release A and then B, A's result is dropped and B's load starts here. The worker
            // field is already null at this point, so the guard lets the call through.
            if (CurrentLoadedCover != CurrentCoverToLoad)
            {
                log.Info("GetSelectedCoverImage_RunWorkerCompleted: Reload other release cover");

                DoGetSelectedCoverImageAsync(CurrentCoverToLoad);
            }            
        }

        #endregion

        #region Declarations

        private string m_currentSearchString;
        private bool m_isLoading;
        /// <summary>
        /// While IsLoading is true, this flag tells a release search apart from an image load and
        /// picks the status text.
        /// </summary>
        private bool m_isLoadingReleases;
        /// <summary>
        /// Empty means no image is shown. The field is reset at the start of each operation.
        /// </summary>
        private System.Drawing.Size m_currentCoverImageSize = System.Drawing.Size.Empty;
        /// <summary>
        /// When this is null, the getter falls back to the default CD image resource.
        /// </summary>
        private System.Windows.Media.ImageSource m_currentCoverImage;
        private ObservableCollection<DiscInfoHelper.DiscogsResult> m_searchResults;
        /// <summary>
        /// Both operations share this field; a non-null value means one of them is running.
        /// </summary>
        private BackgroundWorker m_LoadingWorker;
        
        #endregion

        #region Properties

        public string CurrentSearchString
        {
            get { return m_currentSearchString; }
            set
            {
                m_currentSearchString = value;
                this.OnPropertyChanged("CurrentSearchString");
            }
        }
        
        public bool IsLoading
        {
            get { return m_isLoading; }
            set
            {
                // An unchanged value returns early, so no notifications fire.
                if (m_isLoading == value)
                    return;

                m_isLoading = value;
                // Starting a load clears the previous image and URI directly in their fields. The
                // three notifications then make the view re-read the image and the status text.
                if (value)
                {
                    m_currentCoverImage = null;
                    CurrentSelectedCoverUriString = null;
                }
                this.OnPropertyChanged("IsLoading");
                this.OnPropertyChanged("CurrentCoverImage");
                this.OnPropertyChanged("CurrentCoverImageSizeText");
            }
        }

        public ImageSource CurrentCoverImage
        {
            get
            {
                // Falls back to the application resource "MusicStudio.Style.AudioCDCoverImage"
                // while no image is loaded.
                if (m_currentCoverImage == null || BaseBindingItem.IsInDesignMode)
                    return Application.Current.Resources["MusicStudio.Style.AudioCDCoverImage"] as ImageSource;
                    
                return m_currentCoverImage;
            }
            set
            {
                if (m_currentCoverImage == value)
                    return;

                m_currentCoverImage = value;
                this.OnPropertyChanged("CurrentCoverImage");
            }
        }

        public System.Drawing.Size CurrentCoverImageSize
        {
            get { return m_currentCoverImageSize; }
            set
            {
                if (m_currentCoverImageSize == value)
                    return;

                m_currentCoverImageSize = value;
                this.OnPropertyChanged("CurrentCoverImageSize");
                this.OnPropertyChanged("CurrentCoverImageSizeText");
            }
        }
        
        public string CurrentCoverImageSizeText
        {
            get
            {
                // Loading states are checked before the size. During a search the text reads
                // "Searching...", and after a 600 by 600 image has loaded it reads "Size: 600 x
                // 600".
                if (m_isLoading)
                {
                    if (m_isLoadingReleases)
                        return Lang._("MusicStudio.Dialogs.CoverSearchDialog.Label.SearchingReleases", "Searching...");

                    return Lang._("MusicStudio.Dialogs.CoverSearchDialog.Label.LoadingImage", "Loading image...");
                }

                if (m_currentCoverImageSize == null || m_currentCoverImageSize.IsEmpty)
                    return Lang._("MusicStudio.Dialogs.CoverSearchDialog.Label.NoImage", "No image");

                // The placeholders are replaced inside the localized template, so a translation
                // may put width and height in a different order.
                return Lang._("MusicStudio.Dialogs.CoverSearchDialog.Label.Size", "Size: %WIDTH% x %HEIGHT%")
                            .Replace("%WIDTH%", string.Format("{0:F0}", m_currentCoverImageSize.Width))
                            .Replace("%HEIGHT%", string.Format("{0:F0}", m_currentCoverImageSize.Height));
            }
        }

        public ObservableCollection<DiscInfoHelper.DiscogsResult> SearchResults
        {
            get 
            {
                if (IsInDesignMode)
                {
                    m_searchResults.Add(new DiscInfoHelper.DiscogsResult("Search Result 1", ""));
                    m_searchResults.Add(new DiscInfoHelper.DiscogsResult("Search Result 2", ""));                    
                    m_searchResults.Add(new DiscInfoHelper.DiscogsResult("Search Result 3", ""));                    
                }
                return m_searchResults; 
            }
        }

        /// <summary>
        /// Set from the download result, and cleared whenever IsLoading becomes true.
        /// </summary>
        public string CurrentSelectedCoverUriString { get; set; }

        /// <summary>
        /// Holds the cover the user wants shown. It is compared with CurrentLoadedCover after each
        /// load.
        /// </summary>
        public string CurrentCoverToLoad { get; set; }

        /// <summary>
        /// Holds the URI of the image load that started last.
        /// </summary>
        public string CurrentLoadedCover { get; set; }

        #endregion
    }
}
