/*
 * Runs Discogs searches on a native portal handle. CreateSearch gives a Search to fill in, and
 * ExecuteSearch runs it and wraps the native result set. Both methods return null when the native
 * side hands back a zero pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal.Discogs
{
    public class Discogs : Portal
    {
        public Discogs(IntPtr _Instance) : base(_Instance)
        { }

        [DllImport("portal.dll", EntryPoint = "PORTAL_Discogs_createSearch", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern IntPtr PORTAL_Discogs_createSearch(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Discogs_executeSearch", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern IntPtr PORTAL_Discogs_executeSearch(IntPtr instance, IntPtr search);

        public Search CreateSearch()
        {
            IntPtr searchPointer = PORTAL_Discogs_createSearch(instance);
            if (searchPointer != IntPtr.Zero)
            {
                return new Search(searchPointer);
            }

            return null;
        }

        public SearchResult ExecuteSearch(Search searchRequest)
        {
            // searchRequest must not be null, because its Instance is read before the native call.
            IntPtr searchResult = PORTAL_Discogs_executeSearch(instance, searchRequest.Instance);
            if (searchResult != IntPtr.Zero)
            {
                return new SearchResult(searchResult);
            }

            return null;
        }
    }
}
