/*
 * Asks for the volume, in percent, at the start and at the end of a fade over the selection.
 */
using MusicStudio.Classes;

namespace MusicStudio.Pages.Editor.Dialogs
{
    public partial class FadeInOutFactorDialog : MusicStudio.Dialogs.BaseDialog
    {
        public FadeInOutFactorDialog()
        {
            // Neither slider is set here, so both start at their layout values until the caller
            // sets the properties.
            InitializeComponent();
            Owner = AppInfo.MainWindow;
            Title = Ash_Lang2.Interop.Lang._("MusicStudio.FadeInOutFactorDialog.Title", "Fade in/out");
            FadeInLabel.Content = Ash_Lang2.Interop.Lang._("MusicStudio.FadeInOutFactorDialog.FadeIn", "Volume at the start");
            FadeOutLabel.Content = Ash_Lang2.Interop.Lang._("MusicStudio.FadeInOutFactorDialog.FadeOut", "Volume at the end");
        }

        /// <summary>
        /// Percent of the volume at the selection's start, as held by the slider, which keeps it
        /// within its range.
        /// </summary>
        public double FadeInFactor
        {
            get { return FadeInSlider.Value; }
            set { FadeInSlider.Value = value; }
        }

        /// <summary>
        /// Percent of the volume at the selection's end, read from and written to the second slider
        /// in the same way.
        /// </summary>
        public double FadeOutFactor
        {
            get { return FadeOutSlider.Value; }
            set { FadeOutSlider.Value = value; }
        }
    }
}
