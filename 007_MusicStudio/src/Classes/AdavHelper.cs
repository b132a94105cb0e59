/*
 * Burning and erasing through the disc library, the list of drives it found at start-up, and
 * the drive a project remembers.
 * BurnProgressCallback is one slot for the one burn or erase that runs at a time: the worker sets
 * it before and clears it after; every progress report of the library goes to its current value,
 * and its answer false makes the library stop with the ABORTED error.
 */
using System.Collections.Generic;
using Adav2.Interop;
using Ash_Lang2.Interop;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes
{
    public static class AdavHelper
    {
        private static volatile Adav2.Interop.Types.ProgressCallbackHandler burnProgressCallback;

        public static Adav2.Interop.Types.ProgressCallbackHandler BurnProgressCallback
        {
            get { return burnProgressCallback; }
            set { burnProgressCallback = value; }
        }

        /// <summary>
        /// The drives the library enumerated at start-up, in its order.
        /// </summary>
        public static List<AdavDrive> GetDrives()
        {
            List<AdavDrive> drives = new List<AdavDrive>();
            for (int i = 0; i < ADAV.DriveCount; i++)
            {
                drives.Add(new AdavDrive(ADAV.GetDrive(i)));
            }
            return drives;
        }

        /// <summary>
        /// The drive a project remembered under the setting (source or target) if it is still
        /// there, else the first drive, else null.
        /// </summary>
        public static AdavDrive LoadSelectedDrive(string sProjectID, string sSetting)
        {
            string sPath = AppInfo.ValueStore.LoadString(driveSettingName(sProjectID, sSetting), "");
            List<AdavDrive> drives = GetDrives();
            return drives.Find(drive => drive.Path == sPath) ?? (drives.Count > 0 ? drives[0] : null);
        }

        /// <summary>
        /// Remembers the drive's path under the setting; nothing without a drive.
        /// </summary>
        public static void StoreSelectedDrive(string sProjectID, string sSetting, AdavDrive drive)
        {
            if (drive != null)
                AppInfo.ValueStore.StoreString(driveSettingName(sProjectID, sSetting), drive.Path);
        }

        private static string driveSettingName(string sProjectID, string sSetting)
        {
            return Constants.Registry_Drive_Settings.Replace("%PROJECTID%", sProjectID).Replace("%SETTING%", sSetting);
        }

        /// <summary>
        /// Erases the disc in the drive; afterwards the drive reads its disc again. Throws
        /// ADAVException.
        /// </summary>
        public static void EraseAndReloadDisc(Drive drive)
        {
            EraseProject eraseProject = new EraseProject();
            eraseProject.SetDestDisc(drive.Disc);
            DiscEraser eraser = new DiscEraser(eraseProject);
            eraser.ProgressCallback += forwardProgress;
            eraser.Erase();
            System.GC.KeepAlive(eraser);
            drive.Reload();
        }

        /// <summary>
        /// Writes the disc project onto the disc in the target drive; afterwards the drive reads
        /// its disc again. Throws ADAVException (ABORTED when BurnProgressCallback said stop).
        /// </summary>
        public static void BurnProjectToTargetDisc(Adav2.Interop.Interfaces.IProject discProject, ISelectedTargetDrive target)
        {
            discProject.SetDestDisc(target.SelectedTargetDrive.Disc);
            DiscWriter writer = new DiscWriter(discProject);
            writer.ProgressCallback += forwardProgress;
            writer.Write();
            System.GC.KeepAlive(writer);
            target.SelectedTargetDrive.BaseDrive.Reload();
        }

        /// <summary>
        /// The text to show the user for a failed burn or erase. The library's log text is only
        /// logged by the callers.
        /// </summary>
        public static string GetUserErrorMessageForAdavException(ADAVException exc, string adavLogText)
        {
            string key = "MusicStudio.AdavHelper.Error." + exc.ErrorCode;
            switch (exc.ErrorCode)
            {
                case Adav2.Interop.Types.Results.NODISCINDRIVE:
                case Adav2.Interop.Types.Results.NODESTDISC:
                    return Lang._(key, "There is no disc in the drive. Please insert a disc and try again.");
                case Adav2.Interop.Types.Results.DISCNOTWRITABLE:
                case Adav2.Interop.Types.Results.DISCNOTEMPTY:
                    return Lang._(key, "The disc in the drive cannot be written. Please insert a blank disc, or choose to erase a rewritable disc.");
                case Adav2.Interop.Types.Results.DISCNOTERASABLE:
                    return Lang._(key, "The disc in the drive cannot be erased.");
                case Adav2.Interop.Types.Results.NOTENOUGHSPACEONDESTDISC:
                    return Lang._(key, "There is not enough space on the disc. Please remove some files or insert a disc with more space.");
                case Adav2.Interop.Types.Results.BUFFERUNDERRUN:
                    return Lang._(key, "The drive ran out of data while writing (buffer underrun). Please try again at a lower speed.");
                case Adav2.Interop.Types.Results.DEVICE:
                case Adav2.Interop.Types.Results.DEVICECANNOTWRITE:
                    return Lang._(key, "The drive cannot write this disc.");
                default:
                    return Lang._("MusicStudio.AdavHelper.Error.General", "The disc could not be written: %ERROR%").Replace("%ERROR%", exc.Message);
            }
        }

        private static bool forwardProgress(Adav2.Interop.Types.Actions action, double progress)
        {
            Adav2.Interop.Types.ProgressCallbackHandler callback = burnProgressCallback;
            return callback == null || callback(action, progress);
        }
    }
}
