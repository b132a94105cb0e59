/*
 * Base of the codec settings pages the codec page shows in its frame (code only, so XAML pages can
 * derive from it). The codec page hands over the codec to edit; the page then shows its settings.
 */
using System.Windows.Controls;
using MusicStudio.Interfaces;

namespace MusicStudio.Controls.Codec
{
    public class CodecSettingsBase : Page
    {
        private ICodec m_codec;

        public ICodec Codec
        {
            get { return m_codec; }
            set
            {
                m_codec = value;
                OnCodecChanged();
            }
        }

        /// <summary>
        /// Derived pages show the settings of the new Codec here.
        /// </summary>
        protected virtual void OnCodecChanged()
        {
        }
    }
}
