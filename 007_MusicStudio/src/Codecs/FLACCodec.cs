/*
 * Free Lossless Audio Codec (.flac).
 */
namespace MusicStudio.Codecs
{
    public class FLACCodec : CodecBase
    {
        public FLACCodec() : base("FLAC", "flac", ".flac", false)
        {
        }
    }
}
