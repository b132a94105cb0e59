/*
 * A job that reads a disc: the drive holding it, chosen on the drive page.
 */
using MusicStudio.Classes;

namespace MusicStudio.Interfaces
{
    public interface ISelectedSourceDrive
    {
        AdavDrive SelectedSourceDrive { get; set; }
    }
}
