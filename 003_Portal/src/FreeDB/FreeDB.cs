/*
 * FreeDB lookup over a native portal handle. CreateQuery gives a Query to fill with tracks, Query
 * sends it and returns the matches, and Read fetches a chosen match's details by ID and genre.
 * None of these methods checks a native pointer for zero before wrapping it.
 */
using System;
using System.Runtime.InteropServices;
using Peru;

namespace Portal.FreeDB
{
    public class FreeDB : Portal
    {
        public FreeDB(IntPtr _Instance) : base(_Instance)
        {
        }

        [DllImport("portal.dll", EntryPoint = "PORTAL_FreeDB_createQuery", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern IntPtr PORTAL_FreeDB_CreateQuery(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_FreeDB_query", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern IntPtr PORTAL_FreeDB_query(IntPtr instance, IntPtr query);

        [DllImport("portal.dll", EntryPoint = "PORTAL_FreeDB_read", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern IntPtr PORTAL_FreeDB_read(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string sID, [MarshalAs(UnmanagedType.LPWStr)] string sGenre);

        public Query CreateQuery()
        {
            return new Query(PORTAL_FreeDB_CreateQuery(instance));
        }

        public QueryResponse Query(Query query)
        {
            return new QueryResponse(PORTAL_FreeDB_query(Instance, query.Instance));
        }

        /// <summary>
        /// Takes ID and Genre from a match, so a QueryResult from QueryResponse can be passed
        /// straight in.
        /// </summary>
        public ReadResponse Read(QueryResult result)
        {
            return Read(result.ID, result.Genre);
        }

        public ReadResponse Read(string ID, string Genre)
        {
            return new ReadResponse(PORTAL_FreeDB_read(Instance, ID, Genre));
        }
    }
}
