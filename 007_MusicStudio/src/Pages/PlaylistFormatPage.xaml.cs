/*
 * Lets the user choose the format of the playlist to write: one row per format the program can
 * write, with the program the system opens such files with. The choice goes straight to the
 * project; entering the page shows the project's choice, or the first format.
 */
using System.Linq;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using MusicStudio.Classes;
using MusicStudio.Interfaces;

namespace MusicStudio.Pages
{
    public partial class PlaylistFormatPage : WizardPage
    {
        public PlaylistFormatPage()
        {
            InitializeComponent();
            PageTitle = Lang._("MusicStudio.Pages.PlaylistFormatPage.Title", "Playlist format");
            HelpTopic = Constants.HelpTopic_PlaylistFormatPage;
            DescriptionText.Text = Lang._("MusicStudio.Pages.PlaylistFormatPage.Description", "Please choose the format of the playlist.");
            FormatList.ItemsSource = PlaylistExtensionFactory.Extensions;
        }

        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);
            ISelectedPlaylistExtension project = AppInfo.Project as ISelectedPlaylistExtension;
            FormatList.SelectedItem = project?.PlaylistExtension ?? PlaylistExtensionFactory.Extensions.FirstOrDefault();
        }

        public override bool CanLeavePage(bool nextPage)
        {
            return !nextPage || FormatList.SelectedItem != null;
        }

        private void FormatList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ISelectedPlaylistExtension project = AppInfo.Project as ISelectedPlaylistExtension;
            if (project != null)
            {
                project.PlaylistExtension = FormatList.SelectedItem as IExtension;
            }
        }
    }
}
