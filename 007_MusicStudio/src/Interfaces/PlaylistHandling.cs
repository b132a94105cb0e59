/*
 * Chooses how playlists are loaded; an unset value reads as LoadTracks.
 */
namespace MusicStudio.Interfaces
{
    public enum PlaylistHandling
    {
        LoadTracks = 0,
        LoadUniqueFiles = 1
    }
}
