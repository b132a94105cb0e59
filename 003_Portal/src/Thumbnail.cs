/*
 * Wraps a native thumbnail and reads its URI, pixel size and MIME type with one native call per
 * getter, so values are not cached and reflect the native object at call time.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal
{
    public class Thumbnail : Peru.BaseObject
    {
        public Thumbnail(IntPtr _Instance) : base(_Instance)
        {
            
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected extern static IntPtr PORTAL_ThumbnailGetURI(IntPtr instance);
        
        public String GetURI()
        {
            // The returned native string is copied and then released by Utils.getStringFromIntPtr,
            // so callers get an ordinary managed string.
            return Utils.getStringFromIntPtr(PORTAL_ThumbnailGetURI(Instance));
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected extern static int PORTAL_ThumbnailGetWidth(IntPtr instance);
        
        /// <summary>
        /// Width and height come back as plain ints with no conversion or validation.
        /// </summary>
        public int GetWidth()
        {
            return PORTAL_ThumbnailGetWidth(Instance);
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected extern static int PORTAL_ThumbnailGetHeight(IntPtr instance);
        
        public int GetHeight()
        {
            return PORTAL_ThumbnailGetHeight(Instance);
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected extern static IntPtr PORTAL_ThumbnailGetMimeType(IntPtr instance);
        
        public String GetMimeType()
        {
            return Utils.getStringFromIntPtr(PORTAL_ThumbnailGetMimeType(Instance));
        }
    }
}
