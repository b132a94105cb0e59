/*
 * A CD/DVD drive as the program's lists and projects hold it: the disc library's drive, with its
 * disc (null while the drive is empty) and the name and path it is shown and remembered by. Two
 * AdavDrive objects of the same drive are equal.
 */
namespace MusicStudio.Classes
{
    public class AdavDrive
    {
        public AdavDrive(Adav2.Interop.Drive drive)
        {
            BaseDrive = drive;
        }

        public Adav2.Interop.Drive BaseDrive { get; private set; }

        /// <summary>
        /// Read again after BaseDrive.Reload(), e.g. once a disc was erased or written.
        /// </summary>
        public Adav2.Interop.Disc Disc
        {
            get { return BaseDrive.Disc; }
        }

        public bool HasDisc
        {
            get { return BaseDrive.HasDisc; }
        }

        public string Name
        {
            get { return BaseDrive.Name; }
        }

        /// <summary>
        /// The drive's native path; the projects remember the chosen drive by it.
        /// </summary>
        public string Path
        {
            get { return BaseDrive.Path; }
        }

        public override bool Equals(object obj)
        {
            return obj is AdavDrive && BaseDrive.Equals(((AdavDrive)obj).BaseDrive);
        }

        public override int GetHashCode()
        {
            return BaseDrive.GetHashCode();
        }

        public override string ToString()
        {
            return BaseDrive.ToString();
        }
    }
}
