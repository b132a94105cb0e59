/*
 * Copies an audio CD: its track list comes from the source disc (the CD lookup fills it on the
 * rip page), the first run of the progress page buffers the checked tracks into temp files, the
 * second burns them onto the disc in the target drive. AreTracksBuffered tells the two runs apart,
 * and keeps the job from going on to the burn when the buffering failed.
 */
using Ash_Lang2.Interop;
using Common;
using MusicStudio.Classes.Worker;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using MusicStudio.Pages;

namespace MusicStudio.Classes.Projects
{
   public class CopyAudioCDProject : BurnAudioCDProject, ISelectedSourceDrive
   {
      public CopyAudioCDProject() : base()
      {
         canChangeTrackList = false;
      }

      public override string ID
      {
         get { return "copyaudiocd"; }
      }

      #region ISelectedSourceDrive
      public AdavDrive SelectedSourceDrive { get; set; }
      #endregion

      /// <summary>
      /// Set once every checked track is buffered; the tracks' SourceURI then name the buffers.
      /// </summary>
      public bool AreTracksBuffered { get; set; }

      public override void CleanUp()
      {
         base.CleanUp();
         AreTracksBuffered = false;
         SelectedSourceDrive = null;
      }

      /// <summary>
      /// The burn needs buffered tracks: after a failed or aborted buffering the job goes on only
      /// backwards (to buffer again) or home.
      /// </summary>
      public override bool CanLeavePage(bool nextPage, IWizardPage page)
      {
         if (nextPage && page is ProgressPage && !AreTracksBuffered)
         {
            MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                                              Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                                              Lang._("MusicStudio.classes.CopyAudioCDProject.NotBuffered", "The tracks of the audio CD were not buffered, so there is nothing to burn. Please go back and try again."));
            return false;
         }
         return base.CanLeavePage(nextPage, page);
      }

      public override IWorker CreateWorker()
      {
         return new CopyAudioCDWorker(this, AreTracksBuffered ? CopyAudioCDWorker.CopyWorkerAction.BurnCd : CopyAudioCDWorker.CopyWorkerAction.RipTracks);
      }

      public override void Load(string baseID)
      {
         base.Load(baseID);
         SelectedSourceDrive = AdavHelper.LoadSelectedDrive(ID, Constants.Registry_Drive_Setting_SelectedSource);
      }

      public override void Store(string baseID)
      {
         base.Store(baseID);
         AdavHelper.StoreSelectedDrive(ID, Constants.Registry_Drive_Setting_SelectedSource, SelectedSourceDrive);
      }
   }
}
