/*
 * Profile for Windows devices (WMA, .wma).
 */
namespace MusicStudio.Codecs
{
    public class WindowsFormat : CodecBase
    {
        public WindowsFormat() : base("Windows", "windows", ".wma", true)
        {
            IsDeviceFormat = true;
        }
    }
}
