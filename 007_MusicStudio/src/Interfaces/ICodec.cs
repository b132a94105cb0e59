/*
 * An output format the program can encode to: an audio codec or a device profile, with its
 * quality settings. Bit rates are in kbit/s.
 */
namespace MusicStudio.Interfaces
{
    public interface ICodec
    {
        string ID { get; }
        string Name { get; }
        bool IsDeviceFormat { get; }

        /// <summary>
        /// The extensions with dot; the first is the one new files get.
        /// </summary>
        string[] FileExtension { get; }

        int SampleRate { get; }
        int Channels { get; }
        int BytesPerSample { get; }
        int AudioQuality { get; }
        int KBitRateNominal { get; }
        int KBitRateMin { get; }
        int KBitRateMax { get; }

        /// <summary>
        /// baseKey holds %SETTING% for the name of each setting.
        /// </summary>
        void Load(string baseKey);
        void Store(string baseKey);

        /// <summary>
        /// Pack URI of the page that edits the settings; null when there is none.
        /// </summary>
        string SettingsPage { get; }

        /// <summary>
        /// Name and settings, one per part, joined by the separator.
        /// </summary>
        string ToString(string separator);
    }
}
