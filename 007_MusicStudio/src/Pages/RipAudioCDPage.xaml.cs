/*
 * The page of the disc's tracks (rip and copy): hosts RipAudioCDControl, which reads the disc in
 * the project's source drive and looks it up when the page is entered going forward.
 */
using Ash_Lang2.Interop;
using MusicStudio.Classes;

namespace MusicStudio.Pages
{
   public partial class RipAudioCDPage : WizardPage
   {
      public RipAudioCDPage()
      {
         InitializeComponent();

         PageTitle = Lang._("MusicStudio.Pages.RipAudioCDPage.Title", "Select the tracks");
         HelpTopic = Constants.HelpTopic_RipAudioCDPage;
      }

      public override void OnEnter(bool nextPage)
      {
         base.OnEnter(nextPage);
         if (nextPage)
            RipControl.OnEnter();
      }

      public override bool CanLeavePage(bool nextPage)
      {
         return RipControl.CanLeave(nextPage);
      }

      public override void OnLeave(bool nextPage)
      {
         RipControl.OnLeave(nextPage);
         base.OnLeave(nextPage);
      }
   }
}
