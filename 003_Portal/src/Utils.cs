using System;
using System.Runtime.InteropServices;

namespace Portal
{
    /// <summary>
    ///  The portal utilities
    /// </summary>
    public static class Utils
    {
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern void PORTAL_ReleaseString(IntPtr pObject);
        
        /// <summary>
        ///  Gets a string from an pIntPtr and frees it
        /// </summary>
        /// <param name="p">
        ///  Pointer to string
        /// </param>
        public static String getStringFromIntPtr(IntPtr p)
        {
            String retVal = Marshal.PtrToStringUni(p);
            PORTAL_ReleaseString(p);
            return retVal;
        }
    }
}
