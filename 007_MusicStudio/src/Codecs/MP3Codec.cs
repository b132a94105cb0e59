/*
 * MPEG-1 Layer III audio (.mp3).
 */
namespace MusicStudio.Codecs
{
    public class MP3Codec : CodecBase
    {
        public MP3Codec() : base("MP3", "mp3", ".mp3", true)
        {
        }
    }
}
