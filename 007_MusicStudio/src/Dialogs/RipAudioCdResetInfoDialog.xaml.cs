/*
 * Asks which of the rip page's information to reset: the album values, the cover image, the
 * checked tracks' numbers and titles. The three choices are remembered for the next time.
 */
using System.Windows;
using Ash_Lang2.Interop;

namespace MusicStudio.Dialogs
{
    public partial class RipAudioCdResetInfoDialog : BaseDialog
    {
        /// <summary>
        /// The three Reset properties below read the check boxes directly, so after the dialog
        /// returns they give the user's last choice, whether or not that choice was stored.
        /// </summary>
        public RipAudioCdResetInfoDialog(Window owner)
        {
            InitializeComponent();

            this.Owner = owner;
            this.Title = Lang._("MusicStudio.Dialogs.RipAudioCdResetInfoDialog.Title", "Reset information");
            InfoText.Text = Lang._("MusicStudio.Dialogs.RipAudioCdResetInfoDialog.Text", "Which information do you want to reset?");
            CdInformationCheckBox.Content = Lang._("MusicStudio.Dialogs.RipAudioCdResetInfoDialog.CdInformation", "Artist, album, genre and year");
            CoverImageCheckBox.Content = Lang._("MusicStudio.Dialogs.RipAudioCdResetInfoDialog.CoverImage", "Cover image");
            SelectedTracksCheckBox.Content = Lang._("MusicStudio.Dialogs.RipAudioCdResetInfoDialog.SelectedTracks", "Numbers and titles of the selected tracks");
            HelpButton.Content = Lang._("MusicStudio.Dialogs.Help", "Help");

            // A choice with nothing stored yet defaults to true, so on first use all three kinds
            // of information are ticked for reset.
            CdInformationCheckBox.IsChecked = AppInfo.ValueStore.LoadBool(Constants.Registry_ResetCDInformation_CdInfo, true);
            CoverImageCheckBox.IsChecked = AppInfo.ValueStore.LoadBool(Constants.Registry_ResetCDInformation_CoverImage, true);
            SelectedTracksCheckBox.IsChecked = AppInfo.ValueStore.LoadBool(Constants.Registry_ResetCDInformation_SelectedTracks, true);

            // The choices are stored from this handler when the dialog ends, not on each click, so
            // ticking and then cancelling leaves the stored values as they were.
            this.CanClose += RipAudioCdResetInfoDialog_CanClose;
        }

        public bool ResetCdInformation
        {
            // IsChecked is a nullable bool; comparing it with true turns an undetermined (null)
            // state into false, and the other two properties do the same.
            get { return CdInformationCheckBox.IsChecked == true; }
        }

        public bool ResetCoverImage
        {
            get { return CoverImageCheckBox.IsChecked == true; }
        }

        public bool ResetSelectedTracks
        {
            get { return SelectedTracksCheckBox.IsChecked == true; }
        }

        /// <summary>
        /// The choices confirmed with OK are remembered.
        /// </summary>
        private bool RipAudioCdResetInfoDialog_CanClose(bool bIsAborted)
        {
            if (!bIsAborted)
            {
                AppInfo.ValueStore.StoreBool(Constants.Registry_ResetCDInformation_CdInfo, ResetCdInformation);
                AppInfo.ValueStore.StoreBool(Constants.Registry_ResetCDInformation_CoverImage, ResetCoverImage);
                AppInfo.ValueStore.StoreBool(Constants.Registry_ResetCDInformation_SelectedTracks, ResetSelectedTracks);
            }
            // The handler returns true whether or not it stored anything.
            return true;
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help topic named for this dialog, not the one of the current wizard page.
            App.Instance.ShowHelp(Constants.HelpTopic_ResetAudioCdInformationDialog);
        }
    }
}
