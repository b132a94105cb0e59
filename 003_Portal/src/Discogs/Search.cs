/*
 * Holds the criteria of a Discogs search as a native object; the title and artist setters write
 * into it before Discogs.ExecuteSearch runs it.
 */
using System;
using System.Runtime.InteropServices;
using Peru;

namespace Portal.Discogs
{
    public class Search : BaseObject
    {
        public Search(IntPtr instance)
            :base(instance)
        {
        }

        [DllImport("portal.dll", EntryPoint = "PORTAL_Discogs_Search_setTitle", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern int PORTAL_Discogs_Search_setTitle(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)]string sTitle);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Discogs_Search_setArtist", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern int PORTAL_Discogs_Search_setArtist(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)]string sArtist);

        /// <summary>
        /// The native int result is dropped, so a rejected value is not reported to the caller.
        /// SetArtist does the same.
        /// </summary>
        public void SetTitle(string title)
        {
            PORTAL_Discogs_Search_setTitle(instance, title);
        }

        public void SetArtist(string artist)
        {
            PORTAL_Discogs_Search_setArtist(instance, artist);
        }
    }
}
