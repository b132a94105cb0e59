/*
 * Windows Media Audio (.wma).
 */
namespace MusicStudio.Codecs
{
    public class WMACodec : CodecBase
    {
        public WMACodec() : base("WMA", "wma", ".wma", true)
        {
        }
    }
}
