/*
 * Exposes a video upload on a native Dailymotion portal handle, passing the file location, message
 * and description to portal.dll as UTF-16 strings.
 */
using System;
using System.Runtime.InteropServices;
using Peru;

namespace Portal.Dailymotion
{
    public class Dailymotion : Portal
    {
        public Dailymotion(IntPtr instance)
            : base(instance)
        {
        }

        [DllImport("portal.dll", EntryPoint = "PORTAL_Dailymotion_uploadVideo", CallingConvention = CallingConvention.StdCall)]
        protected static extern int PORTAL_Dailymotion_uploadVideo(System.IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)]string pFileUri, [MarshalAs(UnmanagedType.LPWStr)] string pMessage, [MarshalAs(UnmanagedType.LPWStr)] string pDescription);

        public bool uploadVideo(Peru.Uri fileURI, string sMessage, string sDescription)
        {
            // This is true only when the native result equals PORTAL_TRUE; any other value reads
            // as false. fileURI is turned into text with ToString, so a null fileURI throws
            // NullReferenceException.
            return PORTAL_Dailymotion_uploadVideo(this.Instance, fileURI.ToString(), sMessage, sDescription) == Types.PORTAL_TRUE;
        }
    }
}
