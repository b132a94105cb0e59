/*
 * Asks for the volume of the selection in percent; above 100 it is amplified.
 */
using MusicStudio.Classes;

namespace MusicStudio.Pages.Editor.Dialogs
{
    public partial class ChangeVolumeDialog : MusicStudio.Dialogs.BaseDialog
    {
        public ChangeVolumeDialog(double fInitialPercent)
        {
            InitializeComponent();
            Owner = AppInfo.MainWindow;
            Title = Ash_Lang2.Interop.Lang._("MusicStudio.ChangeVolumeDialog.Title", "Volume");
            VolumeLabel.Content = Ash_Lang2.Interop.Lang._("MusicStudio.ChangeVolumeDialog.Volume", "Volume");
            // The value goes straight to the slider, which keeps it within its Minimum and
            // Maximum.
            VolumeFactor = fInitialPercent;
        }

        /// <summary>
        /// Despite its name, this is the slider position in percent, not a factor: 150 means 150
        /// percent.
        /// </summary>
        public double VolumeFactor
        {
            get { return VolumeSlider.Value; }
            set { VolumeSlider.Value = value; }
        }
    }
}
