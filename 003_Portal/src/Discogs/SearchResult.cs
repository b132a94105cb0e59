/*
 * Reads Discogs search results from native handles. SearchResult gives the item count and
 * per-index items, and each SearchResultItem gives a title and a cover image address. Nothing is
 * cached: every property or indexer access calls portal.dll again and builds a new wrapper or
 * string.
 */
using System;
using System.Runtime.InteropServices;
using Peru;

namespace Portal.Discogs
{
    public class SearchResult : BaseObject
    {
        public SearchResult(IntPtr instance) : 
            base(instance)
        {
        }

        [DllImport("portal.dll", EntryPoint = "PORTAL_Discogs_SearchResult_getItemCount", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern int PORTAL_Discogs_SearchResult_getItemCount(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Discogs_SearchResult_getItemAt", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Discogs_SearchResult_getItemAt(IntPtr instance, int nIndex);

        /// <summary>
        /// Read from native on every access.
        /// </summary>
        public int Count
        {
            get { return PORTAL_Discogs_SearchResult_getItemCount(instance); }
        }

        /// <summary>
        /// Delegates to GetResult, so an index with no item gives null and the managed side raises
        /// no exception.
        /// </summary>
        public SearchResultItem this[int i]
        {
            get { return GetResult(i); }
        }

        public SearchResultItem GetResult(int nIndex)
        {
            IntPtr ipItem = PORTAL_Discogs_SearchResult_getItemAt(instance, nIndex);
            if (ipItem != IntPtr.Zero)
            {
                return new SearchResultItem(ipItem);
            }

            return null;
        }
    }

    public class SearchResultItem : BaseObject
    {
        public SearchResultItem(IntPtr instance) : 
            base(instance)
        {
        }

        [DllImport("portal.dll", EntryPoint = "PORTAL_Discogs_SearchResultItem_getTitle", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Discogs_SearchResultItem_getTitle(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Discogs_SearchResultItem_getImageUrl", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Discogs_SearchResultItem_getImageUrl(IntPtr instance);

        public string Title
        {
            // No zero-pointer check is made here, unlike in CoverImage; the raw result goes
            // straight to the string helper.
            get { return Utils.getStringFromIntPtr(PORTAL_Discogs_SearchResultItem_getTitle(instance)); }
        }

        public string CoverImage
        {
            get 
            {
                // A zero pointer means the item has no image address and gives null.
                IntPtr ipUri = PORTAL_Discogs_SearchResultItem_getImageUrl(instance);
                if (ipUri == IntPtr.Zero)
                    return null;

                return Utils.getStringFromIntPtr(ipUri); 
            }
        }

        public Peru.Uri CoverImageUri
        {
            get 
            {
                string sUri = CoverImage;
                // Both null and the empty string give null, so a Peru.Uri is built only from at
                // least one character. For example, a CoverImage of "" returns null here.
                if (sUri == null || sUri.Length < 1)
                    return null;

                return new Peru.Uri(sUri); 
            }
        }
    }
}
