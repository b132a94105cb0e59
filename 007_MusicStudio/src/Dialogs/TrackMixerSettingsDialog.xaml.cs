/*
 * The mixing settings of the advanced track mixer: whether the tracks are brought to the list
 * tempo, whether each plays only its audible part, whether a cue sheet is written beside the mix,
 * and how long each track fades into the next. It starts with the project's values; the caller
 * takes the new ones after OK.
 */
using System.Windows;
using Ash_Lang2.Interop;
using MusicStudio.Classes.Projects;

namespace MusicStudio.Dialogs
{
    public partial class TrackMixerSettingsDialog : BaseDialog
    {
        public TrackMixerSettingsDialog(Window owner, TrackMixerProject project)
        {
            InitializeComponent();
            Owner = owner;
            Title = Lang._("MusicStudio.Dialogs.TrackMixerSettingsDialog.Title", "Mixing settings");
            AdjustTrackSpeedsCheckBox.Content = Lang._("MusicStudio.Dialogs.TrackMixerSettingsDialog.AdjustTrackSpeeds", "Bring all tracks to the tempo of the list");
            UseRecommendedTrackTimesCheckBox.Content = Lang._("MusicStudio.Dialogs.TrackMixerSettingsDialog.UseRecommendedTrackTimes", "Leave out the silence at the start and end of each track");
            DoCreateCueSheetCheckBox.Content = Lang._("MusicStudio.Dialogs.TrackMixerSettingsDialog.DoCreateCueSheet", "Write a cue sheet of the tracks beside the mix");
            FadeDurationLabel.Content = Lang._("MusicStudio.Dialogs.TrackMixerSettingsDialog.FadeDuration", "Cross-fade:");
            AdjustTrackSpeedsCheckBox.IsChecked = project.AdjustTrackSpeeds;
            UseRecommendedTrackTimesCheckBox.IsChecked = project.UseRecommendedTrackTimes;
            DoCreateCueSheetCheckBox.IsChecked = project.DoCreateCueSheet;
            FadeDurationSlider.Value = project.FadeDuration;
        }

        public bool AdjustTrackSpeeds
        {
            get { return AdjustTrackSpeedsCheckBox.IsChecked == true; }
        }

        public bool UseRecommendedTrackTimes
        {
            get { return UseRecommendedTrackTimesCheckBox.IsChecked == true; }
        }

        public bool DoCreateCueSheet
        {
            get { return DoCreateCueSheetCheckBox.IsChecked == true; }
        }

        /// <summary>
        /// Seconds.
        /// </summary>
        public double FadeDuration
        {
            get { return FadeDurationSlider.Value; }
        }
    }
}
