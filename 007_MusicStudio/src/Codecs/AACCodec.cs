/*
 * AAC audio in an MPEG-4 file (.m4a).
 */
namespace MusicStudio.Codecs
{
    public class AACCodec : CodecBase
    {
        public AACCodec() : base("AAC", "aac", ".m4a", true)
        {
        }
    }
}
