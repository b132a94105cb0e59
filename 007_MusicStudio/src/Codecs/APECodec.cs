/*
 * Monkey's Audio, lossless (.ape).
 */
namespace MusicStudio.Codecs
{
    public class APECodec : CodecBase
    {
        public APECodec() : base("APE", "ape", ".ape", false)
        {
        }
    }
}
