/*
 * A job that encodes to the output format chosen on the codec page.
 */
namespace MusicStudio.Interfaces
{
    public interface ISelectedCodec
    {
        ICodec Codec { get; set; }
    }
}
