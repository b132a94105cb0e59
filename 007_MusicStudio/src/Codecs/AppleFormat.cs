/*
 * Profile for Apple devices (AAC, .m4a).
 */
namespace MusicStudio.Codecs
{
    public class AppleFormat : CodecBase
    {
        public AppleFormat() : base("Apple", "apple", ".m4a", true)
        {
            IsDeviceFormat = true;
        }
    }
}
