/*
 * Reads the details that FreeDB.Read fetched for one match: the track count, the artist and title
 * for each track, and a year that takes no index. Each value is requested from portal.dll on every
 * access.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal.FreeDB
{
    public class ReadResponse : Peru.BaseObject
    {
        public ReadResponse(IntPtr instance)
            : base(instance)
        {
        }

        [DllImport("portal.dll", EntryPoint = "PORTAL_FreeDB_ReadResponse_getTrackCount", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern int PORTAL_FreeDB_ReadResponse_getTrackCount(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_FreeDB_ReadResponse_getArtist", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern IntPtr PORTAL_FreeDB_ReadResponse_getArtist(IntPtr instance, int index);

        [DllImport("portal.dll", EntryPoint = "PORTAL_FreeDB_ReadResponse_getTitle", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern IntPtr PORTAL_FreeDB_ReadResponse_getTitle(IntPtr instance, int index);

        [DllImport("portal.dll", EntryPoint = "PORTAL_FreeDB_ReadResponse_getYear", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern IntPtr PORTAL_FreeDB_ReadResponse_getYear(IntPtr instance);

        public int TrackCount
        {
            get { return PORTAL_FreeDB_ReadResponse_getTrackCount(Instance); }
        }

        public string getArtist(int index)
        {
            // The index goes to native unchecked. getTitle works the same way for the track title.
            return Utils.getStringFromIntPtr(PORTAL_FreeDB_ReadResponse_getArtist(Instance, index));
        }

        public string getTitle(int index)
        {
            return Utils.getStringFromIntPtr(PORTAL_FreeDB_ReadResponse_getTitle(Instance, index));
        }

        public string Year
        {
            // Unlike the per-track getters, Year takes no index, and it is returned as a string.
            get { return Utils.getStringFromIntPtr(PORTAL_FreeDB_ReadResponse_getYear(Instance)); }
        }
    }
}
