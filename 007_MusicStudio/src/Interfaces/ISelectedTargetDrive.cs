/*
 * A job that writes a disc: the drive to burn in, chosen on the drive page, and whether a
 * rewritable disc is erased first.
 */
using MusicStudio.Classes;

namespace MusicStudio.Interfaces
{
    public interface ISelectedTargetDrive
    {
        AdavDrive SelectedTargetDrive { get; set; }
        bool Erase { get; set; }
    }
}
