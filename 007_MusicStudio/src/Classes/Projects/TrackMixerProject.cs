/*
 * Project that mixes its tracks into one continuous file at a common tempo. The tempo of every
 * added track is detected in the background; the list tempo is the mean tempo of the checked
 * tracks, and with AdjustTrackSpeeds every track gets the speed factor that brings it to that
 * tempo. The worker plays the tracks one after the other, each cross-faded into the next, and can
 * write a cue sheet beside the mix. Each mode keeps its own settings; only the advanced mode lets
 * the user change the mixing settings, the normal one mixes with their defaults.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Ash_Lang2.Interop;
using MusicStudio.Classes.Worker;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
#endregion

namespace MusicStudio.Classes.Projects
{
   public class TrackMixerProject : MusicTracksProject, IBpmTrackList, ISelectedCodec, ISelectedFilename, IExtendedProjectSettings
   {
      private readonly bool m_bIsAdvanced;
      private Peru.Uri m_selectedFolder = null;
      private double m_fListSpeedBpm = -1;
      private bool m_bDisplayBpmWarning = false;

      public TrackMixerProject(bool bIsAdvanced) : base()
      {
         m_bIsAdvanced = bIsAdvanced;
         doAnayzeBeatsOnAddFiles = true;
         canReorderTracks = true;
      }

      #region IProject
      public override string ID
      {
         get { return m_bIsAdvanced ? "trackmixer_advanced" : "trackmixer"; }
      }

      public override IWorker CreateWorker()
      {
         return new TrackMixerWorker(this);
      }

      public override void CleanUp()
      {
         base.CleanUp();
         if (m_selectedFolder != null)
         {
            m_selectedFolder.Dispose();
         }
         m_selectedFolder = null;
         Codec = null;
      }

      /// <summary>
      /// Settings missing from the store fall back to a localized file name, the Music folder
      /// (an empty folder), adjusted speeds, the recommended track times, no cue sheet and a five
      /// second cross-fade.
      /// </summary>
      public override void Load(string baseID)
      {
         string sFilename = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Filename), "");
         if (sFilename.Length <= 0)
            sFilename = Lang._("MusicStudio.Classes.TrackMixerProject.DefaultFilename", "My Mix");
         Filename = Peru.System.FixInvalidCharsInFilename(sFilename, "_");
         SetSelectedFolder(AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), ""));
         AdjustTrackSpeeds = AppInfo.ValueStore.LoadBool(baseID.Replace("%SETTING%", Constants.Registry_TrackMixer_Setting_AdjustTrackSpeeds), true);
         UseRecommendedTrackTimes = AppInfo.ValueStore.LoadBool(baseID.Replace("%SETTING%", Constants.Registry_TrackMixer_Setting_UseRecommendedTrackTimes), true);
         DoCreateCueSheet = AppInfo.ValueStore.LoadBool(baseID.Replace("%SETTING%", Constants.Registry_TrackMixer_Setting_DoCreateCueSheet), false);
         FadeDuration = AppInfo.ValueStore.LoadDouble(baseID.Replace("%SETTING%", Constants.Registry_TrackMixer_Setting_FadeDuration), 5.0);
      }

      public override void Store(string baseID)
      {
         AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Filename), Filename);
         if (SelectedFolder != null && !SelectedFolder.IsEmpty)
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), SelectedFolder.ToString());
         else
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
         AppInfo.ValueStore.StoreBool(baseID.Replace("%SETTING%", Constants.Registry_TrackMixer_Setting_AdjustTrackSpeeds), AdjustTrackSpeeds);
         AppInfo.ValueStore.StoreBool(baseID.Replace("%SETTING%", Constants.Registry_TrackMixer_Setting_UseRecommendedTrackTimes), UseRecommendedTrackTimes);
         AppInfo.ValueStore.StoreBool(baseID.Replace("%SETTING%", Constants.Registry_TrackMixer_Setting_DoCreateCueSheet), DoCreateCueSheet);
         AppInfo.ValueStore.StoreDouble(baseID.Replace("%SETTING%", Constants.Registry_TrackMixer_Setting_FadeDuration), FadeDuration);
      }
      #endregion

      #region Mixing settings
      /// <summary>
      /// Brings every track to the list tempo.
      /// </summary>
      public bool AdjustTrackSpeeds { get; set; }
      /// <summary>
      /// Plays each track from where its audible part begins to where it ends, as the beat
      /// detection found them.
      /// </summary>
      public bool UseRecommendedTrackTimes { get; set; }
      /// <summary>
      /// Writes a cue sheet beside the mix, one entry per track.
      /// </summary>
      public bool DoCreateCueSheet { get; set; }
      /// <summary>
      /// Seconds each track fades into the next.
      /// </summary>
      public double FadeDuration { get; set; }
      #endregion

      #region ISelectedCodec
      public ICodec Codec { get; set; }
      #endregion

      #region ISelectedFilename
      public string Filename { get; set; }

      public Peru.Uri SelectedFolder
      {
         get { return m_selectedFolder; }
      }

      public bool SetSelectedFolder(string newFolderPathOrUri)
      {
         if (m_selectedFolder != null) m_selectedFolder.Dispose();
         m_selectedFolder = Utils.PeruUriFromString(newFolderPathOrUri);
         return true;
      }

      public bool DisplayOuputFolderOnResultPage
      {
         get { return true; }
      }
      #endregion

      #region IMusicTracks
      public override object TracklistDescription
      {
         get { return Lang._("MusicStudio.classes.TrackMixerProject.TracklistDescription", "Please add the files to be mixed, in the order they shall play."); }
      }
      #endregion

      #region IBpmTrackList
      public double ListSpeedBpm
      {
         get { return m_fListSpeedBpm; }
      }

      public bool DoDisplayTrackListBpmWarning
      {
         get { return m_bDisplayBpmWarning; }
      }

      public void ShowTrackListBpmWarning()
      {
         string sTracks = string.Join("\n", getTracksOutOfTempo().Select(track => track.TitleOrFilename));
         MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
            Lang._("MusicStudio.Messages.Information.Caption", "Information"),
            Lang._("MusicStudio.classes.TrackMixerProject.Message.BpmWarning.Text",
                   "These tracks have no tempo, or their tempo is too far from the list tempo to be adjusted; they play at their own speed:\n%TRACKS%").Replace("%TRACKS%", sTracks),
            false);
      }

      /// <summary>
      /// Checked tracks whose tempo is known to be missing, or whose speed factor to the list
      /// tempo lies outside the allowed range.
      /// </summary>
      private List<MusicTrack> getTracksOutOfTempo()
      {
         return Tracks.Where(track => track.IsChecked && !track.IsLoadingBeats
            && (track.BeatsPerMinute <= 0
                || m_fListSpeedBpm / track.BeatsPerMinute < Constants.MIN_ALLOWED_PITCH_FACTOR
                || m_fListSpeedBpm / track.BeatsPerMinute > Constants.MAX_ALLOWED_PITCH_FACTOR)).ToList();
      }

      protected override void tracks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         base.tracks_CollectionChanged(sender, e);
         if (e.NewItems != null)
         {
            foreach (MusicTrack track in e.NewItems)
               track.PropertyChanged += track_PropertyChanged;
         }
         if (e.OldItems != null)
         {
            foreach (MusicTrack track in e.OldItems)
               track.PropertyChanged -= track_PropertyChanged;
         }
         updateListSpeed();
      }

      protected override void notifyLoadingBeatValuesHasChanged()
      {
         base.notifyLoadingBeatValuesHasChanged();
         updateListSpeed();
      }

      /// <summary>
      /// A track's tempo arrives from the beat detection thread, and a new tempo resets the
      /// track's speed factor.
      /// </summary>
      private void track_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (e.PropertyName == "BeatsPerMinute" || e.PropertyName == "IsChecked")
            updateListSpeed();
      }

      /// <summary>
      /// Recomputes the list tempo and the tracks' speed factors on the UI thread, where the
      /// track list changes.
      /// </summary>
      private void updateListSpeed()
      {
         Application.Current.Dispatcher.BeginInvoke(new Action(() =>
         {
            if (Tracks == null)
               return;
            List<MusicTrack> tracksWithBpm = Tracks.Where(track => track.IsChecked && track.BeatsPerMinute > 0).ToList();
            m_fListSpeedBpm = tracksWithBpm.Count > 0 ? tracksWithBpm.Average(track => track.BeatsPerMinute) : -1;
            List<MusicTrack> tracksOutOfTempo = getTracksOutOfTempo();
            // A track's own tempo as the target gives it the factor 1; so do the tracks the
            // warning names.
            foreach (MusicTrack track in Tracks)
               track.updateSpeedFactor(AdjustTrackSpeeds && m_fListSpeedBpm > 0 && !tracksOutOfTempo.Contains(track) ? m_fListSpeedBpm : track.BeatsPerMinute);
            m_bDisplayBpmWarning = tracksOutOfTempo.Count > 0;
            OnPropertyChanged("ListSpeedBpm");
            OnPropertyChanged("DoDisplayTrackListBpmWarning");
         }));
      }
      #endregion

      #region IExtendedProjectSettings
      public bool HasExtendedSettings
      {
         get { return m_bIsAdvanced; }
      }

      /// <summary>
      /// Values are only taken from the dialog when HandleShowModal returns true.
      /// </summary>
      public void ShowExtendedSettingsDialog()
      {
         TrackMixerSettingsDialog dlg = new TrackMixerSettingsDialog(AppInfo.MainWindow, this);
         if (dlg.HandleShowModal())
         {
            AdjustTrackSpeeds = dlg.AdjustTrackSpeeds;
            UseRecommendedTrackTimes = dlg.UseRecommendedTrackTimes;
            DoCreateCueSheet = dlg.DoCreateCueSheet;
            FadeDuration = dlg.FadeDuration;
            updateListSpeed();
         }
      }
      #endregion
   }
}
