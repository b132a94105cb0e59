/*
 * The further settings of the normalize job: the loudness the files are brought to, and whether
 * the original files go to the recycle bin once normalised. It starts with the project's values;
 * the caller takes the new ones after OK.
 */
using System.Windows;
using Ash_Lang2.Interop;
using MusicStudio.Classes.Projects;

namespace MusicStudio.Dialogs
{
    public partial class NormalizeExtendedSettingsDialog : BaseDialog
    {
        public NormalizeExtendedSettingsDialog(Window owner, NormalizeProject project)
        {
            InitializeComponent();
            Owner = owner;
            Title = Lang._("MusicStudio.Dialogs.NormalizeExtendedSettingsDialog.Title", "Normalize settings");
            TargetVolumeLabel.Content = Lang._("MusicStudio.Dialogs.NormalizeExtendedSettingsDialog.TargetVolume", "Target volume:");
            TargetVolumeHint.Text = Lang._("MusicStudio.Dialogs.NormalizeExtendedSettingsDialog.TargetVolumeHint", "89 dB is the usual loudness of music (ReplayGain); a quiet file is raised only as far as it does not distort.");
            DeleteOriginalFilesCheckBox.Content = Lang._("MusicStudio.Dialogs.NormalizeExtendedSettingsDialog.DeleteOriginalFiles", "Move the original files to the recycle bin");
            TargetVolumeSlider.Value = project.TargetVolumeDB;
            DeleteOriginalFilesCheckBox.IsChecked = project.DeleteOriginalFiles;
        }

        /// <summary>
        /// dB.
        /// </summary>
        public double TargetVolume
        {
            get { return TargetVolumeSlider.Value; }
        }

        public bool DeleteOriginalFiles
        {
            get { return DeleteOriginalFilesCheckBox.IsChecked == true; }
        }
    }
}
