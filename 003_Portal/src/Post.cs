using System;
using System.Runtime.InteropServices;

namespace Portal
{
    /// <summary>
    ///  The interop post class
    /// </summary>
    public class Post : Peru.BaseObject
    {
        public Post(IntPtr _Instance) : base(_Instance)
        {
            
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Post_GetId(IntPtr instance);

        /// <summary>
        ///  Gets the id of the post
        /// </summary>
        public String Id
        {
            get { return Utils.getStringFromIntPtr(PORTAL_Post_GetId(Instance)); }
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Post_GetMessage(IntPtr instance);
        
        /// <summary>
        ///  Gets the message of the post
        /// </summary>
        public String Message
        {
            get { return Utils.getStringFromIntPtr(PORTAL_Post_GetMessage(Instance)); }
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern Int64 PORTAL_Post_GetCreationTime(IntPtr instance);
        
        /// <summary>
        ///  Gets the creation time of the post
        /// </summary>
        public DateTime CreationTime
        {
            get { return Peru.Utils.getDateTimeFromPeruTime(PORTAL_Post_GetCreationTime(Instance)); }
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern Int64 PORTAL_Post_GetUpdateTime(IntPtr instance);
        
        /// <summary>
        ///  Gets the update time of the post
        /// </summary>
        public DateTime UpdateTime
        {
            get { return Peru.Utils.getDateTimeFromPeruTime(PORTAL_Post_GetUpdateTime(Instance)); }
        }
    }
}
