/*
 * Common part of the output formats: the name shown on the codec page, the id its settings are
 * stored under, the extension of the files it writes and its quality settings. A lossy codec is
 * set by its bit rate, a lossless one by its sample size. Audio codecs keep their settings per job
 * in the value store and are edited on the shared settings page; device formats are fixed
 * profiles without settings.
 */
using MusicStudio.Interfaces;

namespace MusicStudio.Codecs
{
    public class CodecBase : ICodec
    {
        /// <summary>
        /// The page editing every audio codec's settings.
        /// </summary>
        private const string SettingsPageUri = "pack://application:,,,/MusicStudio;component/src/Controls/Codec/CodecSettingsPage.xaml";

        private const int DefaultSampleRate = 44100;
        private const int DefaultChannels = 2;
        private const int DefaultBytesPerSample = 2;
        private const int DefaultKBitRate = 192;

        public CodecBase(string name, string id, string fileExtension, bool isLossy)
        {
            Name = name;
            ID = id;
            FileExtension = new[] { fileExtension };
            IsLossy = isLossy;
            SampleRate = DefaultSampleRate;
            Channels = DefaultChannels;
            BytesPerSample = DefaultBytesPerSample;
            KBitRateNominal = DefaultKBitRate;
            KBitRateMin = 32;
            KBitRateMax = 320;
        }

        public string ID { get; }
        public string Name { get; }
        public bool IsDeviceFormat { get; protected set; }
        public string[] FileExtension { get; }

        /// <summary>
        /// Whether the bit rate (rather than the sample size) sets the quality.
        /// </summary>
        public bool IsLossy { get; }

        public int SampleRate { get; set; }
        public int Channels { get; set; }
        public int BytesPerSample { get; set; }
        /// <summary>
        /// 0: the encoder follows the nominal bit rate.
        /// </summary>
        public int AudioQuality { get; set; }
        public int KBitRateNominal { get; set; }
        public int KBitRateMin { get; }
        public int KBitRateMax { get; }

        public string SettingsPage
        {
            get { return IsDeviceFormat ? null : SettingsPageUri; }
        }

        /// <summary>
        /// A job without stored settings gets the defaults.
        /// </summary>
        public void Load(string baseKey)
        {
            Peru.ValueStore store = AppInfo.ValueStore;
            if (store == null || IsDeviceFormat)
                return;
            SampleRate = store.LoadInt(baseKey.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), DefaultSampleRate);
            Channels = store.LoadInt(baseKey.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), DefaultChannels);
            BytesPerSample = store.LoadInt(baseKey.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), DefaultBytesPerSample);
            AudioQuality = store.LoadInt(baseKey.Replace("%SETTING%", Constants.Registry_Codec_Setting_AudioQuality), 0);
            KBitRateNominal = store.LoadInt(baseKey.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), DefaultKBitRate);
        }

        public void Store(string baseKey)
        {
            Peru.ValueStore store = AppInfo.ValueStore;
            if (store == null || IsDeviceFormat)
                return;
            store.StoreInt(baseKey.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), SampleRate);
            store.StoreInt(baseKey.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), Channels);
            store.StoreInt(baseKey.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), BytesPerSample);
            store.StoreInt(baseKey.Replace("%SETTING%", Constants.Registry_Codec_Setting_AudioQuality), AudioQuality);
            store.StoreInt(baseKey.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), KBitRateNominal);
        }

        /// <summary>
        /// E.g. "MP3", "44100 Hz", "192 kBit/s".
        /// </summary>
        public string ToString(string separator)
        {
            string quality = IsLossy ? KBitRateNominal + " kBit/s" : (BytesPerSample * 8) + " Bit";
            return Name + separator + SampleRate + " Hz" + separator + quality;
        }

        public override string ToString()
        {
            return ToString(", ");
        }
    }
}
