/*
 * Profile for Android devices (MP3, .mp3).
 */
namespace MusicStudio.Codecs
{
    public class AndroidFormat : CodecBase
    {
        public AndroidFormat() : base("Android", "android", ".mp3", true)
        {
            IsDeviceFormat = true;
        }
    }
}
