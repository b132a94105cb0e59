/*
 * The album a disc job works on: filled by the CD lookup, edited on the rip page and stamped onto
 * the ripped tracks. Implementers raise PropertyChanged, the page binds these values.
 */
namespace MusicStudio.Interfaces
{
    public interface IAlbumInformation
    {
        string Artist { get; set; }
        string AlbumName { get; set; }
        string Genre { get; set; }
        string Year { get; set; }

        /// <summary>
        /// Empties the four values, before a new disc is read.
        /// </summary>
        void Reset();
    }
}
