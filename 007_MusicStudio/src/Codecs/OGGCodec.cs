/*
 * Ogg Vorbis audio (.ogg).
 */
namespace MusicStudio.Codecs
{
    public class OGGCodec : CodecBase
    {
        public OGGCodec() : base("OGG", "ogg", ".ogg", true)
        {
        }
    }
}
