/*
 * Wraps one native drive handle. It reads the name, revision and path once at construction,
 * controls the tray, lists read speeds and lazily builds a Disc for the loaded medium. HasDisc
 * probes the drive and asks DiscFactory to classify the disc, caching the result in a field that
 * Disc reads and that ClearDisc or Reload reset. Drives compare and hash by their native path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using Peru;

namespace Adav2.Interop
{
    public class Drive : ADAVObject, ICloneable
	{
        #region DllImports
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr ADAV_DriveGetNameW(IntPtr adavDrive);
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr ADAV_DriveGetPathW(IntPtr adavDrive);
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr ADAV_DriveGetRevisionW(IntPtr adavDrive);
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern int ADAV_DriveCheckDisc(IntPtr adavDrive, int timeOutMillis, IntPtr progress);
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern int ADAV_DriveOpenTray(IntPtr adavDrive);
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern int ADAV_DriveCloseTray(IntPtr adavDrive);
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern int ADAV_DriveCanCloseTray(IntPtr adavDrive);
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern int ADAV_DriveIsTrayOpen(IntPtr adavDrive);
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern int ADAV_DriveLockTray(IntPtr adavDrive);
        [DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        private static extern int ADAV_DriveUnlockTray(IntPtr adavDrive);
		[DllImport(Utils.ADAV_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr ADAV_DriveGetReadSpeedList(IntPtr adavDrive, int mediumType, int speedUnit);
		#endregion

        /// <summary>
        /// Native handle used by every call in this class; it is also passed to the base
        /// constructor.
        /// </summary>
        private IntPtr adavDrive = IntPtr.Zero;

        private string name = "";
        private string revision = "";
        private string path = "";
        private Peru.Uri uri;

        /// <summary>
        /// Cached result of the last successful probe; null means the next HasDisc or Disc access
        /// probes the drive again.
        /// </summary>
        private Disc disc = null;

        public Drive(IntPtr adavDrive)
            : base(adavDrive, true)
        {
            this.adavDrive = adavDrive;

            name = Utils.GetStringFromIntPtr(ADAV_DriveGetNameW(adavDrive));
            revision = Utils.GetStringFromIntPtr(ADAV_DriveGetRevisionW(adavDrive));
            path = Utils.GetStringFromIntPtr(ADAV_DriveGetPathW(adavDrive));

            // The same URI is handed to every Disc created for this drive.
            uri = Peru.Pathes.NativePathToUri(path + "/");
        }

        public void ClearDisc()
        {
            disc = null;
        }
		
		/// <summary>
		/// Each access with no cached disc waits up to 1000 ms for the drive, and only a TRUE
		/// answer leads to classification. If the factory returns null, nothing is cached, so each
		/// later access repeats the probe and its wait.
		/// </summary>
		public bool HasDisc
		{
			get
			{
                if (disc == null)
                {
                    if (ADAV_DriveCheckDisc(adavDrive, 1000, IntPtr.Zero) == (Int32)Types.Bool.TRUE)
                        disc = DiscFactory.GetDiscFromDrive(adavDrive, uri);
                }
                if (disc != null)
                    return true;
                else
                    return false;
			}
		}

        /// <summary>
        /// Open, Close, Lock and Unlock throw ADAVException when the native call does not return
        /// TRUE. CanClose and IsOpen only report whether it returned TRUE.
        /// </summary>
        public void Open()
        {
            if (ADAV_DriveOpenTray(adavDrive) != (Int32)Types.Bool.TRUE)
                throw new ADAVException();
        }

        public void Close()
        {
            if (ADAV_DriveCloseTray(adavDrive) != (Int32)Types.Bool.TRUE)
                throw new ADAVException();
        }

        public bool CanClose()
        {
            return (ADAV_DriveCanCloseTray(adavDrive) == (Int32)Types.Bool.TRUE);
        }

        public bool IsOpen()
        {
            return (ADAV_DriveIsTrayOpen(adavDrive) == (Int32)Types.Bool.TRUE);
        }

        public void Lock()
        {
            if (ADAV_DriveLockTray(adavDrive) != (Int32)Types.Bool.TRUE)
                throw new ADAVException();
        }

        public void Unlock()
        {
            if (ADAV_DriveUnlockTray(adavDrive) != (Int32)Types.Bool.TRUE)
                throw new ADAVException();
        }

		/// <summary>
		/// The Name of the Drive
		/// </summary>
		public string Name
		{
			get
			{
				return name;
			}
		}
				
        public Peru.Uri URI
        {
            get
            {
                return uri;
            }
		}

        /// <summary>
        /// The Os native path of the Drive
        /// </summary>
		public string Path
		{
			get
			{
				return path;
			}
		}

        /// <summary>
        /// The Revision of the Drive
        /// </summary>
		public string Revision
		{
			get
			{
				return revision;
			}
		}

        /// <summary>
        /// Goes through HasDisc, so reading this property can trigger a drive probe.
        /// </summary>
        public Disc Disc
        {
            get
            {
                if (this.HasDisc)
                    return this.disc;
                else
                    return null;
            }
        }

        /// <summary>
        /// Same effect as ClearDisc: the next disc access probes the drive again.
        /// </summary>
        public void Reload()
        {
            this.disc = null;
        }

		/// <summary>
		/// The native list is read as doubles up to a 0.0 terminator and returned as a read-only
		/// collection.
		/// </summary>
		public ReadOnlyCollection<double> GetReadSpeeds(Types.MediumType mediumType, Types.DriveSpeedUnits speedUnits)
		{
			IntPtr p = ADAV_DriveGetReadSpeedList(adavDrive, (int)mediumType, (int)speedUnits);
			List<double> l = Utils.GetDoublesFromIntPtr(p);
			return l.AsReadOnly();
		}
		
		public IntPtr ADAVDriveObject
		{
			get
			{
				return adavDrive;
			}
		}

        /// <summary>
        /// Equality and GetHashCode both use Path alone, so two Drive objects over the same path
        /// compare equal and hash alike, whatever their cached disc.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Drive))
                return false;
            return Path.Equals(((Drive)obj).Path);
        }

        public override int GetHashCode()
        {
            return (Path.GetHashCode());
        }

        public override string ToString()
        {
            return "[" + Path + "] " + Name + " (" + Revision + ")";
        }

        #region ICloneable member

        /// <summary>
        /// Builds a new Drive over the same native handle and re-reads the name, revision and path;
        /// the cached disc is not carried over.
        /// </summary>
        public object Clone()
        {
            return new Drive(this.adavDrive);
        }
        #endregion

    }
}
