using System;
using System.Runtime.InteropServices;

namespace Portal
{
    /// <summary>
    ///  The interop album class
    /// </summary>
    public class Album : Peru.BaseObject
    {
        public Album(ListItem item) : base(item.Instance)
        { 
            item.OwnsInstance = false;
        }

        public Album(IntPtr _instance) : base(_instance)
        {

        }
        
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr PORTAL_AlbumGetId(IntPtr instance);

        /// <summary>
        ///  Gets the id of the album
        /// </summary>
        public String Id
        {
            get { return Utils.getStringFromIntPtr(PORTAL_AlbumGetId(Instance)); }
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr PORTAL_AlbumGetName(IntPtr instance);

        /// <summary>
        ///  Gets the name of the album
        /// </summary>
        public String Name
        {
            get { return Utils.getStringFromIntPtr(PORTAL_AlbumGetName(Instance)); }
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern Int64 PORTAL_AlbumGetModifiedTime(IntPtr instance);

        /// <summary>
        ///  Gets the last modified time of the album
        /// </summary>
        public DateTime ModifiedTime
        {
            get { return Peru.Utils.getDateTimeFromPeruTime(PORTAL_AlbumGetModifiedTime(Instance)); }
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern Int64 PORTAL_AlbumGetCreatedTime(IntPtr instance);

        /// <summary>
        ///  Gets the created time of the album
        /// </summary>
        public DateTime CreatedTime
        {
            get { return Peru.Utils.getDateTimeFromPeruTime(PORTAL_AlbumGetCreatedTime(Instance)); }
        }
    }
}
