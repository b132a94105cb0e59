/*
 * A job that writes a playlist in a format the user chooses.
 */
namespace MusicStudio.Interfaces
{
    public interface ISelectedPlaylistExtension
    {
        IExtension PlaylistExtension { get; set; }
    }
}
