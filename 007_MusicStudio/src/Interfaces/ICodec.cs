/*
 * An output format the program can encode to: an audio codec or a device profile.
 */
namespace MusicStudio.Interfaces
{
    public interface ICodec
    {
        string ID { get; }
        string Name { get; }
    }
}
