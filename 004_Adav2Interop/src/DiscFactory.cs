/*
 * Classifies a native disc handle into one of the managed disc types. GetDiscFromDrive opens the
 * disc in a drive and hands the resulting handle to GetDiscFromDisc, which asks the native side
 * which components the disc has and picks the matching subclass.
 */
using System;
using System.Runtime.InteropServices;
using Peru;

namespace Adav2.Interop
{
	internal class DiscFactory
	{
        #region DllImports
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern int ADAV_DiscHasDataComponent(IntPtr adavDisc);
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern int ADAV_DiscHasAudioComponent(IntPtr adavDisc);
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr ADAV_DriveOpenDisc(IntPtr adavDrive);
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern int ADAV_DiscIsEmpty(IntPtr adavDisc);
        #endregion

        /// <summary>
        /// Mixed mode must be tested before the single-component cases, because a disc with both
        /// components would otherwise match the data branch first. Returns null for a zero handle
        /// and for a disc that has neither component and is not reported empty.
        /// </summary>
        public static Disc GetDiscFromDisc(IntPtr adavDisc, Peru.Uri uri)
        {
            if (adavDisc != IntPtr.Zero)
            {
                bool bHasDataComponent = ADAV_DiscHasDataComponent(adavDisc) == 1;
                bool bHasAudioComponent = ADAV_DiscHasAudioComponent(adavDisc) == 1;
                if (bHasDataComponent && bHasAudioComponent)
                    return new MixedModeDisc(adavDisc, uri);
                if (bHasDataComponent)
                    return new DataDisc(adavDisc, uri);
                if (bHasAudioComponent)
                    return new AudioCDDisc(adavDisc, uri);
                if (ADAV_DiscIsEmpty(adavDisc) == 1)
                    return new EmptyDisc(adavDisc, uri);
            }
            
            return null;
		}

        public static Disc GetDiscFromDrive(IntPtr adavDrive, Peru.Uri uri)
        {
            return GetDiscFromDisc(ADAV_DriveOpenDisc(adavDrive), uri);
        }
	}
}
