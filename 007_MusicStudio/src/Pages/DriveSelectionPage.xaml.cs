/*
 * Lets the user choose the drive a disc job reads from (READ: the project's source drive) or
 * writes to (WRITE: the project's target drive, and whether a rewritable disc is erased first;
 * a data disc also gets its title here). The page shows what disc the chosen drive holds, can
 * open and close its tray, and looks again on request, since a disc may be changed while the page
 * is shown. Going forward needs a drive with a disc that suits the job: an audio CD to read, or a
 * disc that can be written (or erased first).
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Adav2.Interop;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes;
using MusicStudio.Classes.Projects;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;

namespace MusicStudio.Pages
{
   public partial class DriveSelectionPage : WizardPage
   {
      private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
      /// <summary>
      /// Fixed at construction; it decides whether ProjectDrive uses the source or the target
      /// drive, which texts are shown and which checks checkDisc runs.
      /// </summary>
      private readonly Types.DriveType m_mode;

      public DriveSelectionPage(Types.DriveType mode)
      {
         InitializeComponent();

         m_mode = mode;
         HelpTopic = Constants.HelpTopic_DriveSelectionPage;
         // Only READ gets the source texts; any other mode gets the write texts.
         if (mode == Types.DriveType.READ)
         {
            PageTitle = Lang._("MusicStudio.Pages.DriveSelectionPage.Title.Read", "Select the source drive");
            DescriptionText.Text = Lang._("MusicStudio.Pages.DriveSelectionPage.Text.Read", "Please insert the audio CD and select the drive that holds it.");
         }
         else
         {
            PageTitle = Lang._("MusicStudio.Pages.DriveSelectionPage.Title.Write", "Select the target drive");
            DescriptionText.Text = Lang._("MusicStudio.Pages.DriveSelectionPage.Text.Write", "Please insert a writable disc and select the drive to burn with.");
         }
         EraseCheckBox.Content = Lang._("MusicStudio.Pages.DriveSelectionPage.Erase", "Erase a rewritable disc before burning");
         DiscTitleLabel.Text = Lang._("MusicStudio.Pages.DriveSelectionPage.DiscTitle", "Disc title:");
         OpenTrayButton.Content = Lang._("MusicStudio.Pages.DriveSelectionPage.OpenTray", "Open/close tray");
         RefreshButton.Content = Lang._("MusicStudio.Pages.DriveSelectionPage.Refresh", "Refresh");

         // The erase box shows only in WRITE mode. The title panel also needs a BurnFormatProject
         // as the current project when the page is built, because this visibility is set once and
         // never updated.
         EraseCheckBox.Visibility = mode == Types.DriveType.WRITE ? Visibility.Visible : Visibility.Collapsed;
         DiscTitlePanel.Visibility = mode == Types.DriveType.WRITE && AppInfo.Project is BurnFormatProject ? Visibility.Visible : Visibility.Collapsed;
      }

      /// <summary>
      /// The project's drive, both read from and written to the project.
      /// </summary>
      private AdavDrive ProjectDrive
      {
         get
         {
            // Returns null when the project does not offer the interface for the mode, so OnEnter
            // then falls back to the first listed drive.
            if (m_mode == Types.DriveType.READ)
               return AppInfo.GetProjectAs<ISelectedSourceDrive>()?.SelectedSourceDrive;
            return AppInfo.GetProjectAs<ISelectedTargetDrive>()?.SelectedTargetDrive;
         }
         set
         {
            // Unlike the getter, this has no null check, so it needs a project that offers the
            // interface matching m_mode.
            if (m_mode == Types.DriveType.READ)
               AppInfo.GetProjectAs<ISelectedSourceDrive>().SelectedSourceDrive = value;
            else
               AppInfo.GetProjectAs<ISelectedTargetDrive>().SelectedTargetDrive = value;
         }
      }

      public override void OnEnter(bool nextPage)
      {
         base.OnEnter(nextPage);

         // The stored drive is read before the list is filled. Setting SelectedItem and
         // SelectedIndex raises DriveList_SelectionChanged, which writes the chosen drive back
         // into the project.
         AdavDrive selected = ProjectDrive;
         DriveList.ItemsSource = AdavHelper.GetDrives();
         DriveList.SelectedItem = selected;
         // When the stored drive is null or not found in the new list, the selection stays at -1.
         // The first drive is then taken, and through SelectionChanged it also becomes the
         // project's drive.
         if (DriveList.SelectedIndex < 0 && DriveList.Items.Count > 0)
            DriveList.SelectedIndex = 0;

         ISelectedTargetDrive target = AppInfo.GetProjectAs<ISelectedTargetDrive>();
         // The target interface is fetched in both modes, but the erase choice is only restored in
         // WRITE mode.
         if (m_mode == Types.DriveType.WRITE && target != null)
            EraseCheckBox.IsChecked = target.Erase;
         BurnFormatProject dataProject = AppInfo.GetProjectAs<BurnFormatProject>();
         // The title is restored whenever the project is a BurnFormatProject, even when the panel
         // is hidden. Setting the text fires DiscTitleBox_TextChanged, which stores the same title
         // back.
         if (dataProject != null)
            DiscTitleBox.Text = dataProject.DiscTitle;
         updateDiscState();
      }

      public override bool CanLeavePage(bool nextPage)
      {
         // Going back is never blocked. Only going forward needs a suitable disc, checked against
         // the list's current selection, not the project's stored drive.
         if (!nextPage)
            return true;

         string sProblem = checkDisc(DriveList.SelectedItem as AdavDrive);
         if (sProblem != null)
         {
            MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                                              Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                                              sProblem);
            return false;
         }
         // ProjectDrive already holds the selected drive here, because every non-null selection
         // was written into it.
         log.Info("drive selected (" + m_mode + "): " + ProjectDrive);
         return true;
      }

      /// <summary>
      /// Why the drive's disc does not suit the job, or null when it does. The drive reads its
      /// disc again first, so a disc changed meanwhile counts.
      /// </summary>
      private string checkDisc(AdavDrive drive)
      {
         if (drive == null)
            return Lang._("MusicStudio.Pages.DriveSelectionPage.Message.NoDrive", "Please select a drive.");

         // Reloading first makes a disc inserted or removed since the last look count.
         drive.BaseDrive.Reload();
         Disc disc = drive.Disc;
         if (disc == null)
            return Lang._("MusicStudio.Pages.DriveSelectionPage.Message.NoDisc", "There is no disc in the drive. Please insert a disc.");
         // Reading needs an AudioCDDisc with at least one track, and the erase and write checks
         // below are skipped.
         if (m_mode == Types.DriveType.READ)
         {
            AudioCDDisc audioCD = disc as AudioCDDisc;
            if (audioCD == null || audioCD.TrackCount == 0)
               return Lang._("MusicStudio.Pages.DriveSelectionPage.Message.NoAudioCD", "The disc in the drive is no audio CD. Please insert an audio CD.");
            return null;
         }
         // The erase check comes first. If erasing is chosen, a disc that cannot be erased fails
         // even when it could be written as it is.
         if (EraseCheckBox.IsChecked == true && !disc.IsErasable)
            return Lang._("MusicStudio.Pages.DriveSelectionPage.Message.NotErasable", "The disc in the drive cannot be erased. Please insert a rewritable disc, or do not choose to erase it.");
         // If a disc reports IsWritable false and IsErasable true with the box unchecked, the user
         // is told to erase it. With the box checked, it passes both checks and null is returned.
         if (!disc.IsWritable && EraseCheckBox.IsChecked != true)
         {
            if (disc.IsErasable)
               return Lang._("MusicStudio.Pages.DriveSelectionPage.Message.EraseFirst", "The disc in the drive is not empty. Please insert a blank disc, or choose to erase this rewritable disc.");
            return Lang._("MusicStudio.Pages.DriveSelectionPage.Message.NotWritable", "The disc in the drive cannot be written. Please insert a blank disc.");
         }
         return null;
      }

      private void updateDiscState()
      {
         AdavDrive drive = DriveList.SelectedItem as AdavDrive;
         if (drive == null)
         {
            // With no selection, the "no drive" text appears only when the list is empty.
            // Otherwise the state text is cleared.
            DiscStateText.Text = DriveList.Items.Count == 0
               ? Lang._("MusicStudio.Pages.DriveSelectionPage.State.NoDrives", "No drive was found.")
               : "";
            return;
         }

         drive.BaseDrive.Reload();
         Disc disc = drive.Disc;
         AudioCDDisc audioCD = disc as AudioCDDisc;
         // The order decides the text. An AudioCDDisc is always reported as an audio CD, and an
         // empty disc as blank even when it is also erasable. Only a non-empty disc reaches the
         // rewritable or plain data text.
         if (disc == null)
            DiscStateText.Text = Lang._("MusicStudio.Pages.DriveSelectionPage.State.NoDisc", "No disc in the drive.");
         else if (audioCD != null)
            DiscStateText.Text = Lang._("MusicStudio.Pages.DriveSelectionPage.State.AudioCD", "Audio CD with %COUNT% tracks.").Replace("%COUNT%", audioCD.TrackCount.ToString());
         else if (disc.IsEmpty)
            DiscStateText.Text = Lang._("MusicStudio.Pages.DriveSelectionPage.State.Blank", "Blank disc.");
         else if (disc.IsErasable)
            DiscStateText.Text = Lang._("MusicStudio.Pages.DriveSelectionPage.State.Rewritable", "Rewritable disc with data.");
         else
            DiscStateText.Text = Lang._("MusicStudio.Pages.DriveSelectionPage.State.Data", "Disc with data.");
      }

      private void DriveList_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         AdavDrive drive = DriveList.SelectedItem as AdavDrive;
         // A null selection, for example while the list is refilled, leaves the project's drive as
         // it was.
         if (drive != null)
            ProjectDrive = drive;
         updateDiscState();
      }

      private void EraseCheckBox_Click(object sender, RoutedEventArgs e)
      {
         // The choice is written to the project on every click. The box is only visible in WRITE
         // mode, where the project offers ISelectedTargetDrive.
         AppInfo.GetProjectAs<ISelectedTargetDrive>().Erase = EraseCheckBox.IsChecked == true;
      }

      private void DiscTitleBox_TextChanged(object sender, TextChangedEventArgs e)
      {
         BurnFormatProject dataProject = AppInfo.GetProjectAs<BurnFormatProject>();
         // The title is stored on every text change, so the project always holds what the box
         // shows.
         if (dataProject != null)
            dataProject.DiscTitle = DiscTitleBox.Text;
      }

      /// <summary>
      /// Opens the tray of the chosen drive, or closes it when it is open.
      /// </summary>
      private void OpenTray_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         AdavDrive drive = DriveList.SelectedItem as AdavDrive;
         if (drive == null)
            return;
         try
         {
            // IsOpen decides the direction, so one command both opens and closes the tray.
            if (drive.BaseDrive.IsOpen())
               drive.BaseDrive.Close();
            else
               drive.BaseDrive.Open();
         }
         catch (ADAVException exc)
         {
            // A failed tray action is only logged. The disc state below is still refreshed, so the
            // page shows what the drive now reports.
            log.Exception(exc);
         }
         updateDiscState();
      }

      private void RefreshButton_Click(object sender, RoutedEventArgs e)
      {
         // updateDiscState reloads the drive, so this picks up a disc changed while the page is
         // shown.
         updateDiscState();
      }
   }
}
