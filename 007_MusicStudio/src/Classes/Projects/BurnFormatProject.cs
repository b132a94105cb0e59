/*
 * Burns the files of its list onto a data disc: converted with the codec the codec page chose
 * (MP3 or WMA), or as they are in mixed mode. DiscTitle is the disc's volume label.
 */
using Ash_Lang2.Interop;
using MusicStudio.Classes.Worker;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes.Projects
{
   public class BurnFormatProject : BurnProjectBase, ISelectedCodec
   {
      public BurnFormatProject(bool bIsMixedMode) : base()
      {
         IsMixedMode = bIsMixedMode;
         DiscTitle = "";
         // The size on the disc is that of the converted files, or of the files themselves.
         estimateType = bIsMixedMode ? EstimateType.FILE : EstimateType.CODEC;
      }

      /// <summary>
      /// True: the files are burned in their own format.
      /// </summary>
      public bool IsMixedMode { get; private set; }

      public string DiscTitle { get; set; }

      #region ISelectedCodec
      public ICodec Codec { get; set; }
      #endregion

      public override string ID
      {
         get { return IsMixedMode ? "burnmixed" : "burnformat"; }
      }

      public override object TracklistDescription
      {
         get { return Lang._("MusicStudio.classes.BurnFormatProject.TracklistDescription", "Please add files to be burned to a disc."); }
      }

      public override void CleanUp()
      {
         base.CleanUp();
         Codec = null;
      }

      public override IWorker CreateWorker()
      {
         return new BurnFormatWorker(this);
      }
   }
}
