/*
 * Wraps the Discogs search and cover download used by the dialogs, plus the album row type used
 * for CD matches. FreeDBAlbumResult and DiscogsResult are bindable rows: the first trims its
 * values and never holds null, and the second is fixed once it is constructed.
 * QueryDiscogsForReleases gets a result through DoPerformDiscogsSearch, copies each item's title
 * and cover URL into DiscogsResult rows, and disposes every portal object it received.
 * DownloadCoverImageToCache and ClearCoverImageCache both use an image manager bound to one cache
 * subfolder, so they act on the same store.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common.Logging.Interfaces;
using Common.Logging.Classes;
using FreeDB.Interop;

namespace MusicStudio.Classes
{
    public static class DiscInfoHelper
    {
        #region Declarations

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Every image manager here uses this subfolder name, so downloading and clearing work on
        /// the same cache.
        /// </summary>
        private static readonly string COVER_CACHE_SUB_DIR = Codeman.ApplicationNameNoSpace + ".cover.cache";

        #endregion
        
        /// <summary>
        /// Represents a freedb.org album result
        /// Is simplifed to hold your image for binding in this class
        /// </summary>
        public class FreeDBAlbumResult : BaseBindingItem
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="sTitle">The album title</param>
            public FreeDBAlbumResult(string sTitle)
            {
                // A null title keeps the empty-string default.
                if(sTitle != null) 
                    m_title = sTitle.Trim();
            }

            public FreeDBAlbumResult()
            {
            }

            /// <summary>
            /// The defaults are empty strings, and every setter turns null into "" and trims the
            /// value, so bindings never see null. For example, setting Artist to "  Foo " stores
            /// "Foo".
            /// </summary>
            private string m_genre =    "";
            private string m_id =       "";
            private string m_artist =   "";
            private string m_title =    "";
            private string m_year =     "";

            /// <summary>
            /// Gets or sets the Genre of the album.
            /// </summary>
            /// <value>The Genre.</value>
            public string Genre
            {
                get { return m_genre; }
                set { m_genre = value == null ? "" : value.Trim(); }
            }

            /// <summary>
            /// Gets or sets the freedb.org id of the album.
            /// </summary>
            /// <value>The id.</value>
            public string ID
            {
                get { return m_id; }
                set { m_id = value == null ? "" : value.Trim(); }
            }

            /// <summary>
            /// Gets or sets the artist of the album.
            /// </summary>
            /// <value>The artist.</value>
            public string Artist
            {
                get { return m_artist; }
                set { m_artist = value == null ? "" : value.Trim(); }
            }

            /// <summary>
            /// Gets or sets the album name
            /// </summary>
            /// <value>The freedb.org album name.</value>
            public string AlbumName
            {
                get { return m_title; }
                set { m_title = value == null ? "" : value.Trim(); }
            }

            /// <summary>
            /// Gets or sets the release year
            /// </summary>
            /// <value>The release year of the album.</value>
            public string Year
            {
                get { return m_year; }
                set { m_year = value == null ? "" : value.Trim(); }
            }

            /// <summary>
            /// returns the album + artist, if it exists
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                // Always joins the two parts with " - ", so a result without an artist shows as "
                // - Title".
                return this.Artist + " - " + this.AlbumName;
            }
        }

        /// <summary>
        /// Represents a cover search result.
        /// Is simplifed to hold your image for binding in this class
        /// </summary>
        public class DiscogsResult : BaseBindingItem
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="title">The album title</param>
            /// <param name="onlineCoverImage">URI path to online image (NULL)</param>
            public DiscogsResult(string title, string onlineCoverImage = "")
            {
                init(title, onlineCoverImage);
            }

            /// <summary>
            /// Copies only the title and the cover URL out of the portal item, so the row stays
            /// usable after the caller disposes the item.
            /// </summary>
            public DiscogsResult(Portal.Discogs.SearchResultItem item)
            {
                init(item.Title, item.CoverImage);
            }

            /// <summary>
            /// Notifications are raised here because the auto-properties raise none of their own.
            /// </summary>
            private void init(string title, string onlineCoverImage)
            {
                this.Title = title;
                this.OnlineCoverImage = onlineCoverImage;

                OnPropertyChanged("Title");
                OnPropertyChanged("OnlineCoverImage");
            }

            /// <summary>
            /// Gets or sets the name of the title.
            /// </summary>
            /// <value>The name of the track.</value>
            public string Title
            {
                get;
                // The protected setters leave the row fixed after construction, except for
                // subclasses.
                protected set;
            }

            /// <summary>
            /// Gets or sets the URI path to online cover image.
            /// </summary>
            public string OnlineCoverImage
            {
                get;
                protected set;
            }

            /// <summary>
            /// returns the title
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                return this.Title;
            }
        }

        #region Static methods

        /// <summary>
        /// Queries the discogs for releases.
        /// </summary>
        /// <param name="queryString">The query string.</param>
        /// <returns></returns>
        public static List<DiscogsResult> QueryDiscogsForReleases(string queryString)
        {
            List<DiscogsResult> result = new List<DiscogsResult>();

            // The whole query text is sent as the artist, with an empty title. A null search
            // result makes this method return null instead of an empty list; that covers no text,
            // no portal, an error and zero hits.
            using (Portal.Discogs.SearchResult searchResult = DoPerformDiscogsSearch(queryString, ""))
            {
                if (searchResult == null)
                    return null;

                // The count is read once before the loop.
                for (int number = 0, count = searchResult.Count; number < count; number++)
                {
                    // Each item is disposed right after its data is copied, and null items are
                    // skipped.
                    using (Portal.Discogs.SearchResultItem searchResultItem = searchResult[number])
                    {
                        if (searchResultItem == null)
                            continue;

                        result.Add(new DiscogsResult(searchResultItem));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Downloads a cover image to user cache
        /// </summary>
        /// <param name="sOnlineCoverUri">online cover image uri path</param>
        /// <returns></returns>
        public static string DownloadCoverImageToCache(string sOnlineCoverUri)
        {
            string sCoverUriPath = null;
            Portal.Discogs.ImageManager imageManager = null;

            try
            {
                // Each call creates its own manager and disposes it in finally, so nothing holds
                // the cache between downloads.
                imageManager = new Portal.Discogs.ImageManager(COVER_CACHE_SUB_DIR);
                if (imageManager == null)
                {
                    log.Info("Discogs-Warning: No ImageManager");
                    return null;
                }

                // Converts the online URI into the string for the cached image and passes that
                // string back unchanged.
                sCoverUriPath = imageManager.GetImageUriString(sOnlineCoverUri);
            }
            catch (System.Exception ex)
            {
                // Any failure is logged and the method returns null, which the cover dialog treats
                // as no image.
                log.Info("Discogs-Exception (DownloadCoverImageToCache):");
                log.Exception(ex);
            }
            finally
            {
                if (imageManager != null)
                {
                    imageManager.Dispose();
                    imageManager = null;
                }
            }

            return sCoverUriPath;
        }

        /// <summary>
        /// Clears Disogs cover image cache
        /// </summary>
        /// <returns></returns>
        public static bool ClearCoverImageCache()
        {
            // Clears through a manager on the same subfolder the downloads use. The method returns
            // true whenever ClearCache does not throw.
            using (Portal.Discogs.ImageManager imageManager = new Portal.Discogs.ImageManager(COVER_CACHE_SUB_DIR))
            {
                if (imageManager == null)
                    return false;

                imageManager.ClearCache();
            }

            return true;
        }
        #endregion

        #region Private static methods
        private static Portal.Discogs.SearchResult DoPerformDiscogsSearch(string artist, string title)
        {
            // A null or empty artist ends the search before any portal is created.
            if (artist == null || artist.Length < 1)
            {
                log.Info("Discogs-Error: No artist");
                return null;
            }

            if (title == null)
                title = "";

            // The portal is looked up by the name "discogs" and must cast to the Discogs type;
            // otherwise the method returns null.
            Portal.Discogs.Discogs discogs = Portal.PortalManager.CreatePortalByName("discogs") as Portal.Discogs.Discogs;
            if (discogs == null)
            {
                log.Info("Discogs-Error: No portal instance");
                return null;
            }

            Portal.Discogs.Search search = discogs.CreateSearch();
            if (search == null)
            {
                // The portal is disposed here because this early return happens before the try
                // block.
                discogs.Dispose();
                log.Info("Discogs-Error: No search created");
                return null;
            }

            search.SetArtist(artist);
            search.SetTitle(title);

            // The search parameters are logged before the search runs.
            string searchInfos = "Discogs: SearchInfos\n";
            searchInfos += "Artist: " + artist + "\n";
            searchInfos += "Title: " + title + "\n";
            log.Info(searchInfos);

            Portal.Discogs.SearchResult searchResult = null;

            try
            {
                // An exception from the search is logged and the method continues with a null
                // result.
                searchResult = discogs.ExecuteSearch(search);
            }
            catch (System.Exception ex)
            {
                log.Info("Discogs-Exception:");
                log.Exception(ex);

                if (searchResult != null)
                {
                    searchResult.Dispose();
                    searchResult = null;
                }
            }
            finally
            {
                // The search and the portal are always disposed once the search ends, whether it
                // succeeded or not. The caller receives the result object and must dispose it.
                if (search != null)
                {
                    search.Dispose();
                    search = null;
                }
                if (discogs != null)
                {
                    discogs.Dispose();
                    discogs = null;
                }
                // A result with no entries is disposed and replaced by null, so callers get either
                // null or a non-empty result. For example, Count 0 gives null and Count 3 returns
                // the object.
                if (searchResult != null && searchResult.Count < 1)
                {
                    searchResult.Dispose();
                    searchResult = null;
                }
            }

            if (searchResult == null)
            {
                log.Info("Discogs: Found NO results!");
            }
            else
            {
                log.Info("Discogs: Found " + searchResult.Count.ToString() + " results!");
            }

            return searchResult;
        } 
        #endregion
    }
}
