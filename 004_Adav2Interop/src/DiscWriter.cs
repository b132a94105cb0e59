/*
 * Runs the native write and verify steps for one project and relays native progress reports to a
 * managed event. The constructor registers ProgressCallbackFunc with the native project, so the
 * event can fire during Write and Verify. FinalizePolicy and OpenTray are pushed to the same
 * native project handle, and each native call here that does not answer TRUE becomes an
 * ADAVException.
 */
using System;
using System.Runtime.InteropServices;

namespace Adav2.Interop
{
    public class DiscWriter
    {
        #region DllImports
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 ADAV_ProjectWrite(IntPtr adavProject);
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 ADAV_ProjectVerifyWrite(IntPtr adavProject);
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 ADAV_ProjectSetFinalizePolicy(IntPtr adavProject, Int32 finalizePolicy);
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 ADAV_ProjectSetWriteOpenTray(IntPtr adavProject, Int32 openTray);
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 ADAV_ProjectGetWriteOpenTray(IntPtr adavProject);

        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 ADAV_ProjectSetProgressCallback(IntPtr adavProject, Types.ProgressCallback callback, IntPtr userData);
        #endregion

        private bool finalizePolicy;
        private Interfaces.IProject project;

        /// <summary>
        /// Held in a field so the delegate handed to native code stays reachable for as long as
        /// this writer does; a delegate referenced only from native code can be garbage collected.
        /// </summary>
        private Types.ProgressCallback progressCallback;

        public event Types.ProgressCallbackHandler ProgressCallback;

        public DiscWriter(Interfaces.IProject project)
        {
            this.project = project;

            progressCallback = new Types.ProgressCallback(ProgressCallbackFunc);
            ADAV_ProjectSetProgressCallback(this.project.ADAVProjectObject, progressCallback, IntPtr.Zero);
        }

        public void Write()
        {
            if (ADAV_ProjectWrite(project.ADAVProjectObject) != (Int32)Types.Bool.TRUE)
                throw new ADAVException();
        }

        public void Verify()
        {
            if (ADAV_ProjectVerifyWrite(project.ADAVProjectObject) != (Int32)Types.Bool.TRUE)
                throw new ADAVException();
        }

        /// <summary>
        /// The getter returns the last value assigned through this writer, which is false until
        /// then, and does not query the native project. True is sent as Finalize.YES and false as
        /// Finalize.NO, so Finalize.AUTO is never passed from here.
        /// </summary>
        public bool FinalizePolicy
        {
            get { return finalizePolicy; }
            set
            {
                finalizePolicy = value;
                if (ADAV_ProjectSetFinalizePolicy(project.ADAVProjectObject,
                    finalizePolicy ? (Int32)Types.Finalize.YES : (Int32)Types.Finalize.NO) != (Int32)Types.Bool.TRUE)
                    throw new ADAVException();
            }
        }

        /// <summary>
        /// Unlike FinalizePolicy, the getter reads the native setting on every access instead of
        /// caching it.
        /// </summary>
        public bool OpenTray
        {
            get { return ADAV_ProjectGetWriteOpenTray(project.ADAVProjectObject) == (Int32)Types.Bool.TRUE; }
            set
            {
                if (ADAV_ProjectSetWriteOpenTray(project.ADAVProjectObject, 
                    value ? (Int32)Types.Bool.TRUE : (Int32)Types.Bool.FALSE) != (Int32)Types.Bool.TRUE)
                    throw new ADAVException();
            }
        }

        /// <summary>
        /// Called from native code during long operations. With no subscribers it answers TRUE.
        /// Otherwise the native action code is cast to Types.Actions (2 becomes PROJECTWRITE), and
        /// the handler's bool is passed back as TRUE or FALSE.
        /// </summary>
        public Int32 ProgressCallbackFunc(IntPtr context, IntPtr ADAVObject, Int32 action, double progress)
        {
            if (ProgressCallback != null)
            {
                if (ProgressCallback((Types.Actions)action, progress))
                    return (Int32)Types.Bool.TRUE;
                else
                    return (Int32)Types.Bool.FALSE;
            }
            return (Int32)Types.Bool.TRUE;
        }
    }
}
