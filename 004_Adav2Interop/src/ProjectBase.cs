/*
 * Base for projects that hold a native project handle and expose shared settings: destination
 * disc, write mode, project type, UDF version and write speed. Subclasses pass in a natively
 * created handle and may use the protected imports, as EraseProject does with
 * ADAV_ProjectGetVirtualDisc. SetDestDisc, UDFVersion and SetWriteSpeed throw ADAVException when
 * the native call does not report TRUE.
 */
using System;
using System.Runtime.InteropServices;

namespace Adav2.Interop
{
    public class ProjectBase : Interfaces.IProject
    {
        #region DllImports
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern Types.WriteModes ADAV_ProjectGetWriteMode(IntPtr adavProject);
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern int ADAV_ProjectSetWriteMode(IntPtr adavProject, Types.WriteModes mode);
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern int ADAV_ProjectSetType(IntPtr adavProject, int nType);
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern int ADAV_ProjectSetDestDisc(IntPtr adavProject, IntPtr adavDisc);
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr ADAV_ProjectGetVirtualDisc(IntPtr adavObject);
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention=CallingConvention.StdCall)]
        protected static extern int ADAV_ProjectSetWriteSpeed(IntPtr adavObject, double speed, int speedUnit);
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern Types.ADAVUDFVersions ADAV_ProjectGetUDFVersion(IntPtr adavProject);
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]

        private static extern Types.Bool ADAV_ProjectSetUDFVersion(IntPtr adavProject, Types.ADAVUDFVersions mode);
        #endregion

        /// <summary>
        /// Passes the disc's native handle; a null disc raises NullReferenceException before any
        /// native call.
        /// </summary>
        public void SetDestDisc(Disc disc)
        {
            if (ADAV_ProjectSetDestDisc(adavProjectObject, disc.ADAVDiscObject) != (int)Types.Bool.TRUE)
                throw new ADAVException();
        }

        private IntPtr adavProjectObject = IntPtr.Zero;

        public ProjectBase(IntPtr adavProjectObject)
        {
            this.adavProjectObject = adavProjectObject;
        }

        #region IProject member

        /// <summary>
        /// The setter lets callers replace the handle, and every later native call here uses the
        /// new value.
        /// </summary>
        public IntPtr ADAVProjectObject
        {
            get { return adavProjectObject; }
            set { adavProjectObject = value; }
        }
        #endregion

        public Types.ADAVUDFVersions UDFVersion
        {
            get
            {
                return ADAV_ProjectGetUDFVersion(adavProjectObject);
            }
            set
            {
                if (ADAV_ProjectSetUDFVersion(adavProjectObject, value) != Types.Bool.TRUE)
                    throw new ADAVException();
            }
        }


        /// <summary>
        /// Write-only; the int goes to native unchanged, and the native return value is not read.
        /// </summary>
        public int ProjectType
        {
            set { ADAV_ProjectSetType(adavProjectObject, value); }
        }

        public Types.WriteModes WriteMode
        {
            get { return ADAV_ProjectGetWriteMode(adavProjectObject); }
            set { ADAV_ProjectSetWriteMode(adavProjectObject, value); }
        }

        /// <summary>
        /// The unit enum is sent as its integer value, so XSPEED becomes 1 and MAXKBPERSEC becomes
        /// 2.
        /// </summary>
        public void SetWriteSpeed(double speed, Types.DriveSpeedUnits speedUnit)
        {
            if (ADAV_ProjectSetWriteSpeed(adavProjectObject, speed, (Int32)speedUnit) != (int)Types.Bool.TRUE)
                throw new ADAVException();
        }
    }
}
