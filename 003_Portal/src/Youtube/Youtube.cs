/*
 * YouTube portal subclass that uploads a file with a message, description and tag list in one
 * native call, returning a Video or null.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System;

using System.Runtime;

namespace Portal.Youtube
{
    /// <summary>
    /// The YouTube portal.
    /// </summary>
    public class Youtube : Portal
    {
        public Youtube(IntPtr instance) : base(instance) { }
        
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr PORTAL_Youtube_uploadVideo(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPWStr)] String pFileUri,
            [MarshalAs(UnmanagedType.LPWStr)] String pMessage,
            [MarshalAs(UnmanagedType.LPWStr)] String pDescription,
            IntPtr[] ppTags,
            Int32 nTagCount);


        public Video uploadVideo(Peru.Uri fileURI, String sMessage, String sDescription, List<String> aTags)
        {
            // Each tag is copied into unmanaged UTF-16 memory because the native call takes an
            // array of raw string pointers; a null aTags throws here, an empty list sends a
            // zero-length array.
            IntPtr[] tags = new IntPtr[aTags.Count];
            for (int i = 0; i < aTags.Count; i++)
            {
                tags[i] = Marshal.StringToCoTaskMemUni(aTags[i]);
            }

            IntPtr pPost = PORTAL_Youtube_uploadVideo(Instance, fileURI.ToString(), sMessage, sDescription, tags, tags.Length);
            
            // The tag strings are freed right after the call returns, so they are valid only for
            // the duration of the native call.
            for (int i = 0; i < tags.Length; i++)
            {
                Marshal.FreeCoTaskMem(tags[i]);
            }

            // A zero pointer is returned as null rather than wrapped.
            if (pPost != IntPtr.Zero)
                return new Video(pPost);

            return null;
        }
    }
}
