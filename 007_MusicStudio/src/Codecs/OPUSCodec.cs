/*
 * Opus audio in an Ogg file (.opus).
 */
namespace MusicStudio.Codecs
{
    public class OPUSCodec : CodecBase
    {
        public OPUSCodec() : base("OPUS", "opus", ".opus", true)
        {
        }
    }
}
