/*
 * Represents a folder path inside a disc's data layout and adds subfolders and files through the
 * native disc handle. Each Folder keeps its path and handle. Creating one for any path other than
 * "/" creates that folder on the disc at once, and child paths are built by combinePathes.
 */
using System;

using System.Runtime.InteropServices;

namespace Adav2.Interop
{
    public class Folder
    {
        #region DllImports
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern Types.Bool ADAV_DiscDataCreateFolderW(IntPtr adavDisc,
            [MarshalAs(UnmanagedType.LPWStr)] string sDiscPath);
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern Types.Bool ADAV_DiscDataAddFileW(IntPtr adavDisc,
            [MarshalAs(UnmanagedType.LPWStr)] string sSourcePath,
            [MarshalAs(UnmanagedType.LPWStr)] string sDiscPath);
        #endregion

        private string m_sPath;
        private IntPtr m_adavDisc;

        internal Folder(string sPath, IntPtr adavDisc)
        {
            m_sPath = sPath;
            m_adavDisc = adavDisc;

            // The root "/" is not created natively; any other path is, and a FALSE result raises
            // ADAVException.
            if (!m_sPath.Equals("/"))
                if (ADAV_DiscDataCreateFolderW(adavDisc, sPath) == Types.Bool.FALSE)
                    throw new ADAVException();
        }

        public string Path
        {
            get { return m_sPath; }
        }

        /// <summary>
        /// Joins with exactly one slash: ("/", "docs") gives "/docs", and ("/docs", "a.txt") gives
        /// "/docs/a.txt".
        /// </summary>
        private static string combinePathes(string a, string b)
        {
            if (a.EndsWith("/"))
                return a + b;
            return a + "/" + b;
        }

        public Folder CreateFolder(string sSubFolderName)
        {
            return new Folder(combinePathes(m_sPath, sSubFolderName), m_adavDisc);
        }

        public void AddFile(string sNativeFilePath, string sNameOnDisc)
        {
            if (ADAV_DiscDataAddFileW(m_adavDisc, sNativeFilePath, combinePathes(m_sPath, sNameOnDisc)) == Types.Bool.FALSE)
                throw new ADAVException();
        }
    }
}
