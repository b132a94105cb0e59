/*
 * Tells a cover box what to search the web for.
 */
namespace MusicStudio.Interfaces
{
    public interface ICoverSearchDataProvider
    {
        string Artist { get; }
        string AlbumName { get; }
    }
}
