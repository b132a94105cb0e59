/*
 * Project built on a native erase project created from ADAV.ADAVObject. After base construction it
 * asks the native project for its virtual disc, and the returned handle is not stored.
 */
using System;

using Peru;

using System.Runtime.InteropServices;

namespace Adav2.Interop
{
    public class EraseProject: ProjectBase
    {
        #region DllImports
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr ADAV_CreateEraseProject(IntPtr adavObject);
        #endregion

        public EraseProject()
            : base(ADAV_CreateEraseProject(ADAV.ADAVObject))
        {
            ADAV_ProjectGetVirtualDisc(this.ADAVProjectObject);
        }
    }
}
