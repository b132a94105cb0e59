/*
 * Uncompressed PCM audio in a RIFF/WAVE file (.wav).
 */
namespace MusicStudio.Codecs
{
    public class WAVCodec : CodecBase
    {
        public WAVCodec() : base("WAV", "wav", ".wav", false)
        {
        }
    }
}
