/*
 * The settings page of every audio codec: the quality (bit rate of a lossy codec, sample size of a
 * lossless one), the sample rate and the channels. Each choice is written to the codec at once; the
 * codec page stores it when it is left.
 */
using System.Linq;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using MusicStudio.Codecs;

namespace MusicStudio.Controls.Codec
{
    public partial class CodecSettingsPage : CodecSettingsBase
    {
        /// <summary>
        /// The quality box lists the entries of bitRates or bytesPerSample in array order, and the
        /// other boxes list sampleRates and channels the same way, so a box's SelectedIndex is also
        /// the index into its array in Settings_SelectionChanged.
        /// </summary>
        private static readonly int[] bitRates = { 64, 96, 128, 160, 192, 256, 320 };
        private static readonly int[] bytesPerSample = { 1, 2, 3 };
        private static readonly int[] sampleRates = { 22050, 32000, 44100, 48000 };
        private static readonly int[] channels = { 1, 2 };
        /// <summary>
        /// True while OnCodecChanged refills the boxes, so the SelectionChanged events that
        /// refilling raises do not write half-set selections back to the codec.
        /// </summary>
        private bool m_bFilling;

        public CodecSettingsPage()
        {
            InitializeComponent();
            SampleRateLabel.Content = Lang._("MusicStudio.Controls.Codec.CodecSettingsPage.SampleRate", "Sample rate");
            ChannelsLabel.Content = Lang._("MusicStudio.Controls.Codec.CodecSettingsPage.Channels", "Channels");
            SampleRateBox.ItemsSource = sampleRates.Select(rate => rate + " Hz").ToList();
            ChannelsBox.ItemsSource = channels.Select(count => count == 1 ? Lang._("MusicStudio.Controls.Codec.CodecSettingsPage.Mono", "Mono")
                                                                          : Lang._("MusicStudio.Controls.Codec.CodecSettingsPage.Stereo", "Stereo")).ToList();
        }

        private CodecBase codec
        {
            get { return Codec as CodecBase; }
        }

        /// <summary>
        /// Chosen by the codec's IsLossy, so it needs a codec; both callers return early when codec
        /// is null.
        /// </summary>
        private int[] qualities
        {
            get { return codec.IsLossy ? bitRates : bytesPerSample; }
        }

        protected override void OnCodecChanged()
        {
            if (codec == null)
                return;
            m_bFilling = true;
            // The label, the offered values and the selected value all follow IsLossy, so
            // switching between a lossy and a lossless codec rebuilds the whole quality box.
            QualityLabel.Content = codec.IsLossy ? Lang._("MusicStudio.Controls.Codec.CodecSettingsPage.BitRate", "Bit rate")
                                                 : Lang._("MusicStudio.Controls.Codec.CodecSettingsPage.SampleSize", "Sample size");
            QualityBox.ItemsSource = qualities.Select(value => codec.IsLossy ? value + " kBit/s" : (value * 8) + " Bit").ToList();
            // A stored value outside the list selects the closest entry: a nominal rate of 200 is
            // 8 away from 192, closer than any other rate, so index 4 (192 kBit/s) is selected.
            QualityBox.SelectedIndex = nearest(qualities, codec.IsLossy ? codec.KBitRateNominal : codec.BytesPerSample);
            SampleRateBox.SelectedIndex = nearest(sampleRates, codec.SampleRate);
            ChannelsBox.SelectedIndex = nearest(channels, codec.Channels);
            m_bFilling = false;
        }

        /// <summary>
        /// The index of the offered value closest to the codec's.
        /// </summary>
        private static int nearest(int[] values, int value)
        {
            // OrderBy keeps the array order on equal distances, so a tie goes to the lower value:
            // 176 is 16 from both 160 and 192 and picks 160.
            return values.Select((v, i) => new { Distance = System.Math.Abs(v - value), Index = i }).OrderBy(x => x.Distance).First().Index;
        }

        private void Settings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_bFilling || codec == null)
                return;
            // Whichever box changed, all three selections are written, so the codec always matches
            // what the page shows.
            if (codec.IsLossy)
                codec.KBitRateNominal = bitRates[QualityBox.SelectedIndex];
            else
                codec.BytesPerSample = bytesPerSample[QualityBox.SelectedIndex];
            codec.SampleRate = sampleRates[SampleRateBox.SelectedIndex];
            codec.Channels = channels[ChannelsBox.SelectedIndex];
        }
    }
}
