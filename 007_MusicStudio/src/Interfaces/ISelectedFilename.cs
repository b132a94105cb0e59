/*
 * A job that writes one file whose name the user chooses (without extension).
 */
namespace MusicStudio.Interfaces
{
    public interface ISelectedFilename : ISelectedOutputFolder
    {
        string Filename { get; set; }
    }
}
