/*
 * Builds a FreeDB query and reads back its matches. Query collects track positions through
 * AddTrack and can render itself as QueryString or QueryStringEx. FreeDB.Query turns it into a
 * QueryResponse, whose indexed QueryResult items carry genre, ID, artist, album name and year. All
 * data lives on the native side, and each getter calls portal.dll again.
 */
using System;
using System.Runtime.InteropServices;
using Peru;

namespace Portal.FreeDB
{
    public class Query : Peru.BaseObject
    {
        public Query(IntPtr instance)
            : base(instance)
        {
        }

        /// <summary>
        /// Each C# long is marshalled as a 64-bit integer for the start, length and pregap block
        /// values.
        /// </summary>
        [DllImport("portal.dll", EntryPoint = "PORTAL_FreeDB_Query_addTrack", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern int PORTAL_FreeDB_Query_AddTrack(IntPtr instance, long StartBlock, long LengthBlocks, long Pregab);

        [DllImport("portal.dll", EntryPoint = "PORTAL_FreeDB_Query_getQueryString", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern IntPtr PORTAL_FreeDB_Query_getQueryString(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_FreeDB_Query_getQueryStringEx", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern IntPtr PORTAL_FreeDB_Query_getQueryStringEx(IntPtr instance);

        public void AddTrack(long StartBlock, long LengthBlocks, long Pregap)
        {
            // The values pass through unchanged, and the native int result is dropped, so a
            // rejected track is not reported to the caller.
            PORTAL_FreeDB_Query_AddTrack(instance, StartBlock, LengthBlocks, Pregap);
        }

        public string QueryString
        {
            // Both query strings are produced by native on each read.
            get { return Utils.getStringFromIntPtr(PORTAL_FreeDB_Query_getQueryString(instance)); }
        }

        public string QueryStringEx
        {
            get { return Utils.getStringFromIntPtr(PORTAL_FreeDB_Query_getQueryStringEx(instance)); }
        }
    }

    /// <summary>
    /// Holds the matches returned by FreeDB.Query.
    /// </summary>
    public class QueryResponse : BaseObject
    {
        public QueryResponse(IntPtr instance)
: base(instance)
        {
        }

        [DllImport("portal.dll", EntryPoint = "PORTAL_FreeDB_QueryResponse_getResultCount", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern int PORTAL_FreeDB_QueryResponse_getResultCount(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_FreeDB_QueryResponse_getResult", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern IntPtr PORTAL_FreeDB_QueryResponse_getResult(IntPtr instance, int index);

        public int Count
        {
            // The match count is read from native on every access, and getResult takes indexes
            // against it.
            get { return PORTAL_FreeDB_QueryResponse_getResultCount(Instance); }
        }

        public QueryResult getResult(int index)
        {
            // The index goes to native unchecked, and a new QueryResult wraps the returned pointer
            // without a zero check.
            return new QueryResult(PORTAL_FreeDB_QueryResponse_getResult(Instance, index));
        }
    }

    /// <summary>
    /// Holds a single match. Its Genre and ID feed FreeDB.Read.
    /// </summary>
    public class QueryResult : BaseObject
    {
        public QueryResult(IntPtr instance)
: base(instance)
        {
        }

        [DllImport("portal.dll", EntryPoint = "PORTAL_FreeDB_QueryResult_getGenre", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern IntPtr PORTAL_FreeDB_QueryResult_getGenre(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_FreeDB_QueryResult_getID", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern IntPtr PORTAL_FreeDB_QueryResult_getID(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_FreeDB_QueryResult_getArtist", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern IntPtr PORTAL_FreeDB_QueryResult_getArtist(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_FreeDB_QueryResult_getAlbumName", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern IntPtr PORTAL_FreeDB_QueryResult_getAlbumName(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_FreeDB_QueryResult_getYear", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern IntPtr PORTAL_FreeDB_QueryResult_getYear(IntPtr instance);

        public string Genre
        {
            // Genre and ID together are what FreeDB.Read needs to fetch the full details for this
            // match.
            get { return Utils.getStringFromIntPtr(PORTAL_FreeDB_QueryResult_getGenre(Instance)); }
        }

        public string ID
        {
            get { return Utils.getStringFromIntPtr(PORTAL_FreeDB_QueryResult_getID(Instance)); }
        }

        public string Artist
        {
            get { return Utils.getStringFromIntPtr(PORTAL_FreeDB_QueryResult_getArtist(Instance)); }
        }

        public string AlbumName
        {
            get { return Utils.getStringFromIntPtr(PORTAL_FreeDB_QueryResult_getAlbumName(Instance)); }
        }

        public string Year
        {
            // Year comes back as a string, not a number.
            get { return Utils.getStringFromIntPtr(PORTAL_FreeDB_QueryResult_getYear(Instance)); }
        }
    }
}
