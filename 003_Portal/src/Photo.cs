using System;
using System.Runtime.InteropServices;

namespace Portal
{
    /// <summary>
    ///  The interop photo class
    /// </summary>
    public class Photo : Peru.BaseObject
    {
        public Photo(IntPtr _instance) : base(_instance)
        {
            
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr PORTAL_PhotoGetId(IntPtr instance);
        
        /// <summary>
        ///  Gets the id of the Photo
        /// </summary>
        public String Id
        {
            get { return Utils.getStringFromIntPtr(PORTAL_PhotoGetId(Instance)); }
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr PORTAL_PhotoGetName(IntPtr instance);
        
        /// <summary>
        ///  Gets the name of the Photo
        /// </summary>
        public String Name
        {
            get { return Utils.getStringFromIntPtr(PORTAL_PhotoGetName(Instance)); }
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern Int64 PORTAL_PhotoGetModifiedTime(IntPtr instance);
        
        /// <summary>
        ///  Gets the last modified time of the Photo
        /// </summary>
        public DateTime ModifiedTime
        {
            get { return Peru.Utils.getDateTimeFromPeruTime(PORTAL_PhotoGetModifiedTime(Instance)); }
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern Int64 PORTAL_PhotoGetCreatedTime(IntPtr instance);
        
        /// <summary>
        ///  Gets the created time of the Photo
        /// </summary>
        public DateTime CreatedTime
        {
            get { return Peru.Utils.getDateTimeFromPeruTime(PORTAL_PhotoGetCreatedTime(Instance)); }
        }
    }
}
