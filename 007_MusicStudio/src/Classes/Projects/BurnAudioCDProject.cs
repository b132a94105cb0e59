/*
 * Burns the checked tracks of its list onto an audio CD, with a pause between the tracks (none
 * in track-at-once mode). The playtime shown counts the pauses.
 */
using Ash_Lang2.Interop;
using MusicStudio.Classes.Worker;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes.Projects
{
   public class BurnAudioCDProject : BurnProjectBase
   {
      public BurnAudioCDProject() : base()
      {
         TrackPauseSeconds = 2.0;
         trackPause = true;
      }

      public double TrackPauseSeconds { get; set; }

      public override string ID
      {
         get { return "burnaudiocd"; }
      }

      public override object TracklistDescription
      {
         get { return Lang._("MusicStudio.classes.BurnAudioCDProject.TracklistDescription", "Please add files to be burned to an audio CD."); }
      }

      public override IWorker CreateWorker()
      {
         return new BurnAudioCDWorker(this);
      }
   }
}
