/*
 * Base of the projects that burn their track list onto a disc: the target drive chosen on the
 * drive page (remembered per project by the drive's path), whether a rewritable disc is erased
 * first, and the write mode the disc project is burned with.
 */
using MusicStudio.Interfaces;

namespace MusicStudio.Classes.Projects
{
   public abstract class BurnProjectBase : MusicTracksProject, ISelectedTargetDrive
   {
      public BurnProjectBase() : base()
      {
         ProjectWriteMode = Adav2.Interop.Types.WriteModes.ADAV_WRITEMODE_AUTO;
         canReorderTracks = true;
      }

      public Adav2.Interop.Types.WriteModes ProjectWriteMode { get; set; }

      #region ISelectedTargetDrive
      public AdavDrive SelectedTargetDrive { get; set; }
      public bool Erase { get; set; }
      #endregion

      public override void CleanUp()
      {
         base.CleanUp();
         SelectedTargetDrive = null;
      }

      /// <summary>
      /// The remembered target drive if it is still there, else the first drive.
      /// </summary>
      public override void Load(string baseID)
      {
         SelectedTargetDrive = AdavHelper.LoadSelectedDrive(ID, Constants.Registry_Drive_Setting_SelectedTarget);
      }

      public override void Store(string baseID)
      {
         AdavHelper.StoreSelectedDrive(ID, Constants.Registry_Drive_Setting_SelectedTarget, SelectedTargetDrive);
      }
   }
}
