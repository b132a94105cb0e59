/*
 * Passes a logging handle to the native freedb_shared.dll, sending a zero pointer when no Log is
 * given, and turns native string pointers into managed strings.
 */
using Peru;
using System;
using System.Runtime.InteropServices;

namespace FreeDB.Interop
{
    public class Utils
    {
        public const string DllName = "freedb_shared.dll";

        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern void FreeDB_setProxyLog(IntPtr pLogPtr);
        public static void setProxyLog(IntPtr pLogPtr)
        {
            Utils.FreeDB_setProxyLog(pLogPtr); 
        }
        public static void setProxyLog(Log log)
        {
            if (log != null)
            {
                Utils.FreeDB_setProxyLog(log.Instance);
            }
            else
            {
                Utils.FreeDB_setProxyLog(IntPtr.Zero);
            }
        }

        /// <summary>
        /// A zero pointer yields an empty string, not null; otherwise the Peru.String wrapper is
        /// disposed as soon as ToString has produced the result.
        /// </summary>
        internal static string getStringFromIntPtr(IntPtr stringPtr)
        {
            if (stringPtr == IntPtr.Zero)
                return string.Empty;
            using (Peru.String str = new Peru.String(stringPtr))
                return str.ToString();
        }
    }
}
