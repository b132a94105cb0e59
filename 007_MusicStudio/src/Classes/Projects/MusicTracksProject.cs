/*
 * Manages a wizard project's track list: AddFiles starts a background worker that turns each
 * requested file into a MusicTrack, checks it can be opened, reads its tags and passes it to the
 * TrackLoaded subscriber, which decides whether it is accepted. trackListLock guards duplicate
 * detection across the visible Tracks and the _pendingTracksToAdd list that is still being loaded.
 * Changes to the Tracks collection keep the running totals for playtime and estimated output size
 * up to date. Beat detection runs on a second worker fed by the add-files thread. CleanUp and
 * Dispose cancel all workers, wait for the converters to finish and then empty the lists on the UI
 * thread.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using Common.Logging;
using MusicStudio.Classes.Worker;
using MusicStudio.Interfaces;
using Peru;
using System.Windows.Threading;
using Common;
using Common.Classes;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Ash_Lang2.Interop;
using MusicStudio.Interop;
using MusicStudio.Interop.Classes;
using LangID2.Interop;
#endregion
namespace MusicStudio.Classes.Projects
{
   public abstract class MusicTracksProject : BaseBindingItem, IProject, IMusicTracks
   {
      /// <summary>
      /// One shared logger for all project instances.
      /// </summary>
      private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
      /// <summary>
      /// Set once the main window starts closing. From then on, completion handlers raise no
      /// further notifications.
      /// </summary>
      private bool shutDown = false;
      public abstract object TracklistDescription { get; }
      public abstract string ID { get; }
      public abstract IWorker CreateWorker();
      public abstract void Load(string baseID);
      public abstract void Store(string baseID);
      public event System.EventHandler<AddFilesFinishedEventArgs> AddFilesFinished;
      protected ObservableCollection<MusicTrack> tracks = null;
      /// <summary>
      /// Non-null only while an add run is in progress. IsAddingFiles reads this field, and
      /// addFilesWorker_RunWorkerCompleted clears it.
      /// </summary>
      private AddFilesWorker addFilesWorker = null;
      /// <summary>
      /// Raised by CleanUp and CancelAddFilesProgress next to CancelAsync, so that addFile, which
      /// runs on the worker thread, can stop in the middle of a file instead of only between files.
      /// </summary>
      private bool m_bDoCancelAddFileWorker = false;
      /// <summary>
      /// The add and remove calls in the completion handlers are what let IsPreConverting and the
      /// wait loop in CleanUp see the converters finish.
      /// </summary>
      private List<TrackConverterWorker> convertWorkerList;
      protected bool editFileTags = false;
      protected double completeDuration = 0.0;
      protected bool canReorderTracks = false;
      protected bool trackPause = false;
      protected bool doAddAllFiles = false;
      protected bool doAnayzeBeatsOnAddFiles = false;
      protected bool canChangeTrackList = true;
      protected object trackListLock = new object();
      /// <summary>
      /// Tracks already claimed by the worker but not yet accepted. Without this list, a file
      /// listed twice in the same run would pass the duplicate check twice.
      /// </summary>
      protected List<MusicTrack> _pendingTracksToAdd;
      private System.ComponentModel.CancelEventHandler _mainWindowClosingCallback;
      /// <summary>
      /// Guards bpmWorker, which the add-files thread creates and the completion handler disposes.
      /// </summary>
      private object bpmLocker = new object();
      protected BeatFinderWorker bpmWorker;
      /// <summary>
      /// Running sum of track sizes. Its meaning depends on estimateType: codec estimates for
      /// CODEC, source file sizes for FILE, and it stays unused for NONE.
      /// </summary>
      private long estimatedFileSize = 0;
      protected EstimateType estimateType = EstimateType.NONE;
      public MusicTracksProject() : base()
      {
         // The handler is kept in a field so DisposeInstance can unsubscribe the same delegate
         // instance.
         _mainWindowClosingCallback = new CancelEventHandler(MainWindow_MainWindowClosing);
         AppInfo.MainWindow.MainWindowClosing += _mainWindowClosingCallback;
         tracks = new ObservableCollection<MusicTrack>();
         // Subscribed before anything is added, so every track contributes to the totals.
         tracks.CollectionChanged += tracks_CollectionChanged;
         convertWorkerList = new List<TrackConverterWorker>();
         _pendingTracksToAdd = new List<MusicTrack>();
         this.AllowShuffleTracks = false;
         this.HandlePlaylists = PlaylistHandling.LoadTracks;
         this.CloseAppWithoutMessage = true;
      }
      ~MusicTracksProject()
      {
         this.Dispose();
      }

      public EstimateType EstimateType
      {
         get { return estimateType; }
      }
      /// <summary>
      /// Refuses to close the main window while files are still being added. shutDown is set either
      /// way, so later completion events are no longer reported even if the close was refused.
      /// </summary>
      private void MainWindow_MainWindowClosing(object sender, CancelEventArgs e)
      {
         if (IsAddingFiles) { e.Cancel = true; }
         else { e.Cancel = false; }
         shutDown = true;
      }
      /// <summary>
      /// Recomputes every track's codec estimate from scratch, for example after the codec changes.
      /// Tracks are only touched when the project implements ISelectedCodec and a codec is chosen;
      /// otherwise the total stays 0. The change is announced only in CODEC mode.
      /// </summary>
      public void updateEstimatedSize()
      {
         estimatedFileSize = 0;
         foreach (MusicTrack track in Tracks)
         {
            if (this is ISelectedCodec)
            {
               ICodec codec = (this as ISelectedCodec).Codec;
               if (codec != null)
               {
                  track.EstimatedFileSize = calcEstimatedFileSize(track, codec);
                  estimatedFileSize += track.EstimatedFileSize;
               }
            }
         }
         if (this.EstimateType == EstimateType.CODEC) OnPropertyChanged("EstimatedFileSize");
      }
      /// <summary>
      /// Estimates the output size by opening a temporary file with the codec's first extension and
      /// an AudioFormat built from its settings. The kbit rates are scaled to bits, so 128 becomes
      /// 128000. The format is then asked for the size at the track's length. If anything throws,
      /// the source file size is used instead. The temporary file is always deleted and disposed
      /// again.
      /// </summary>
      private static long calcEstimatedFileSize(MusicTrack track, ICodec codec)
      {
         long result = 0;
         string temp_ext = codec.FileExtension[0];
         Peru.Uri cur_file_uri = null;
         AudioFormat test_fmt = null;
         try
         {
            cur_file_uri = Peru.System.CreateTempFile("ms", temp_ext);
            test_fmt = new AudioFormat(cur_file_uri, codec.SampleRate, codec.Channels, 
               codec.BytesPerSample, codec.AudioQuality, codec.KBitRateNominal * 1000, 
               codec.KBitRateMin * 1000, codec.KBitRateMax * 1000);
            result = test_fmt.getEstimatedFileSize(track.Length);
         }
         catch (Exception e)
         {
            log.Warning("tracks_CollectionChanged - Exception (" + e.GetType().ToString() + "): " + e.Message);
            result = track.FileSize;
         }
         finally
         {
            if (test_fmt != null) test_fmt.Dispose();
            test_fmt = null;
            if (cur_file_uri != null)
            {
               if (Peru.System.FileExists(cur_file_uri)) Peru.System.DeleteFile(cur_file_uri);
               cur_file_uri.Dispose();
            }
            cur_file_uri = null;
         }
         // Forces a collection after each estimate, so that native objects which were only dropped
         // are finalized now.
         System.GC.Collect();
         System.GC.WaitForPendingFinalizers();
         return result;
      }

      /// <summary>
      /// Keeps CompleteDuration and the size total in step with the collection. A Replace runs both
      /// branches, adding the new items and then subtracting the old ones. With trackPause, every
      /// track adds 2.0 to the duration. For example, two 180-second tracks give 364, and removing
      /// one gives 182.
      /// </summary>
      protected virtual void tracks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         if ((e.Action == NotifyCollectionChangedAction.Add) ||
             (e.Action == NotifyCollectionChangedAction.Replace)
            )
         {
            foreach (MusicTrack track in e.NewItems)
            {
               this.completeDuration = this.completeDuration + track.Length;
               if (this.trackPause) this.completeDuration = this.completeDuration + 2.0;

               // The added size is computed here and stored on the track, so that a later removal
               // can subtract exactly that amount.
               if (this.EstimateType == EstimateType.CODEC && (this as ISelectedCodec)?.Codec != null)
               {
                  ICodec codec = (this as ISelectedCodec).Codec;
                  track.EstimatedFileSize = calcEstimatedFileSize(track, codec);
                  estimatedFileSize += track.EstimatedFileSize;
               }
               else if (this.EstimateType == EstimateType.FILE)
               {
                  estimatedFileSize += track.FileSize;
               }
            }
         }
         if ((e.Action == NotifyCollectionChangedAction.Remove) ||
             (e.Action == NotifyCollectionChangedAction.Replace)
            )
         {
            foreach (MusicTrack track in e.OldItems)
            {
               this.completeDuration = this.completeDuration - track.Length;
               if (this.trackPause) this.completeDuration = this.completeDuration - 2.0;

               // Clamped at zero, so rounding or pause changes between adding and removing cannot
               // produce a negative playtime.
               if (this.completeDuration < 0.0) this.completeDuration = 0.0;
               if (this.EstimateType == EstimateType.CODEC)
               {
                  estimatedFileSize -= track.EstimatedFileSize;
                  if (estimatedFileSize < 0) estimatedFileSize = 0;
               }
               else if (this.EstimateType == EstimateType.FILE)
               {
                  estimatedFileSize -= track.FileSize;
                  if (estimatedFileSize < 0) estimatedFileSize = 0;
               }
            }
         }
         // Clear() on the collection raises Reset without old items, so the totals are simply
         // zeroed rather than subtracted track by track.
         if (e.Action == NotifyCollectionChangedAction.Reset)
         {
            estimatedFileSize = 0;
            this.completeDuration = 0.0;
         }
         this.OnPropertyChanged("CompleteDuration");
         if (this.EstimateType == EstimateType.CODEC || this.EstimateType == EstimateType.FILE) this.OnPropertyChanged("EstimatedFileSize");
      }

      #region IMusicTracks
      public bool IsPreConverting
      {
         get { return convertWorkerList.Count > 0; }
      }

      protected virtual void notifyLoadingBeatValuesHasChanged()
      {
         this.OnPropertyChanged("IsLoadingBeatValues");
      }
      /// <summary>
      /// True while a beat worker exists and has not been asked to cancel. The lock matters because
      /// the add-files thread may be creating the worker at the same moment.
      /// </summary>
      public bool IsLoadingBeatValues
      {
         get
         {
            bool result = false;
            lock (bpmLocker)
            {
               if (bpmWorker != null && !bpmWorker.CancellationPending) result = true;
            }
            return result;
         }
      }
      /// <summary>
      /// Only requests cancellation. The worker disposes itself and clears the field in
      /// bpmWorker_RunWorkerCompleted.
      /// </summary>
      protected void stopLoadingBeatValues()
      {
         lock (bpmLocker)
         {
            if (bpmWorker != null) bpmWorker.CancelAsync();
         }
      }
      public bool IsAddingFiles
      {
         get
         {
            if (addFilesWorker != null) return true;
            return false;
         }
      }
      public virtual bool CanReorderTracks
      {
         get { return canReorderTracks; }
      }
      public virtual System.Windows.Style TrackListViewItemStyle { get; set; }
      #endregion

      #region IProject
      /// <summary>
      /// Shuts down all background work and empties the lists. The add worker and the beat worker
      /// are only asked to cancel. The converters are aborted and then polled every 10 ms until
      /// their completion handlers have removed them all, so this call blocks until then. The
      /// clearing runs through the UI dispatcher because the bound ObservableCollection must be
      /// changed on that thread.
      /// </summary>
      public virtual void CleanUp()
      {
         if (this.addFilesWorker != null)
         {
            this.m_bDoCancelAddFileWorker = true;
            this.addFilesWorker.CancelAsync();
         }
         this.stopLoadingBeatValues();
         // cancel all conversion worker
         if (convertWorkerList.Count > 0)
         {
            lock (convertWorkerList)
            {
               foreach (TrackConverterWorker trackConverterWorker in convertWorkerList)
               {
                  trackConverterWorker.TrackConverter.Aborted = true;
                  trackConverterWorker.CancelAsync();
               }
            }
         }
         // wait till alle conversion workers are finished
         while (convertWorkerList.Count > 0)
         {
            Thread.Sleep(10);
         }

         Application.Current.Dispatcher.Invoke(delegate
         {
            this.tracks.Clear();
            this._pendingTracksToAdd.Clear();
         });
      }

      public virtual bool CanLeavePage(bool nextPage, IWizardPage page)
      {
         return true;
      }

      public virtual void OnEnterPage(bool nextPage, IWizardPage page)
      {
      }

      public virtual void OnEnteredPage(bool nextPage, IWizardPage page)
      {
      }

      public virtual void OnLeavePage(bool nextPage, IWizardPage page)
      {
      }
      #endregion

      #region AddfileWorker
      /// <summary>
      /// Starts one background run over aFiles. sRootURI is the folder the output paths are made
      /// relative to. The cancel flag is reset first, because a previous cancel would otherwise
      /// make addFile refuse every file.
      /// </summary>
      public void AddFiles(string sRootURI, List<AddFileInfo> aFiles)
      {
         m_bDoCancelAddFileWorker = false;
         addFilesWorker = new AddFilesWorker();
         addFilesWorker.WorkerSupportsCancellation = true;
         addFilesWorker.UserData = aFiles;
         addFilesWorker.RootURI = sRootURI;
         addFilesWorker.DoWork += new DoWorkEventHandler(addFilesWorker_DoWork);
         addFilesWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(addFilesWorker_RunWorkerCompleted);
         addFilesWorker.RunWorkerAsync();
      }
      public void CancelAddFilesProgress()
      {
         if (this.addFilesWorker != null)
         {
            this.m_bDoCancelAddFileWorker = true;
            this.addFilesWorker.CancelAsync();
         }
      } 
      #endregion

      #region public methods
      public virtual ObservableCollection<MusicTrack> Tracks
      {
         get
         {
            return tracks;
         }
         protected set
         {
            tracks = value;
         }
      }
      #endregion

      #region private methods
      /// <summary>
      /// Runs on the worker thread. Each file is counted as added (result &gt; 0), failed (&lt; 0)
      /// or refused (0). Refusals are not recorded once a cancel is requested, so files skipped by
      /// a cancel don't appear as refused. Cancellation is checked only between files.
      /// </summary>
      private void addFilesWorker_DoWork(object sender, DoWorkEventArgs e)
      {
         AddFilesWorker worker = sender as AddFilesWorker;
         if (worker != null)
         {
            Peru.Uri rootUri = Utils.PeruUriFromString(worker.RootURI);
            List<AddFileInfo> inputFiles = worker.UserData as List<AddFileInfo>;
            foreach (AddFileInfo inputFile in inputFiles)
            {
               if (worker.CancellationPending)
               {
                  e.Cancel = true;
                  break;
               }
               int res = addFile(rootUri, inputFile);
               if (res > 0)
                  worker.AddedFiles.Add(inputFile.OriginalUri);
               else if (res < 0)
                  worker.FailedFiles.Add(inputFile.OriginalUri);
               else if (!this.m_bDoCancelAddFileWorker)
                  worker.RefusedFiles.Add(inputFile.OriginalUri);
               System.GC.Collect();
               System.GC.WaitForPendingFinalizers();
            }
            rootUri.Dispose();
         }
         else
         {
            log.Warning("MusicTracksProject.addFilesWorker_DoWork: worker = null");
         }
      }
      /// <summary>
      /// Reports the run's added, failed and refused lists unless the app is shutting down. It then
      /// always disposes the worker and clears the field, which makes IsAddingFiles false.
      /// </summary>
      private void addFilesWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
      {
         if (!this.shutDown)
         {
            AddFilesFinishedEventArgs args = new AddFilesFinishedEventArgs(sender as AddFilesWorker);
            OnAddFilesFinished(args);
            args = null;
         }
         if (this.addFilesWorker != null)
         {
            this.addFilesWorker.Dispose();
         }
         this.addFilesWorker = null;
         System.GC.Collect();
         System.GC.WaitForPendingFinalizers();
      }
      /// <summary>
      /// Returns 1 if the track was accepted, 0 if it was skipped (duplicate, cancelled or turned
      /// down by OnTrackLoaded), and -1 if it could not be loaded. Tracks with a start offset
      /// bypass the duplicate check, because several segments of one file are expected.
      /// </summary>
      private int addFile(Peru.Uri root, AddFileInfo file)
      {
         MusicTrack newTrack = new MusicTrack();
         newTrack.SourceURI = file.Uri;
         newTrack.Filename = file.Uri.Filename;
         newTrack.FileSize = Peru.System.GetFileSize(file.Uri);
         if (file.SourceStartOffset > 0.0) newTrack.SourceStartTime = file.SourceStartOffset;
         if (file.Duration > 0.0) newTrack.SourceDuration = file.Duration;

         bool bAlreadyInPendingList = false;
         if (file.SourceStartOffset <= 0.0)
         {
            string sourceUriString = file.Uri.ToString();
            // The same lock is taken again later to remove the track from the pending list, so a
            // concurrent add always sees either the pending entry or the final track.
            lock (trackListLock)
            {
               foreach (MusicTrack track in this.Tracks)
               {
                  if (track.SourceURI != null && track.SourceURI.ToString().Equals(sourceUriString))
                  {
                     bAlreadyInPendingList = true;
                     break;
                  }
               }
               if (!bAlreadyInPendingList)
               {
                  foreach (MusicTrack pendingTrack in this._pendingTracksToAdd)
                  {
                     if (pendingTrack.SourceURI != null && pendingTrack.SourceURI.ToString().Equals(sourceUriString))
                     {
                        bAlreadyInPendingList = true;
                        break;
                     }
                  }
               }
               if (!bAlreadyInPendingList) this._pendingTracksToAdd.Add(newTrack);
            }
         }

         if (bAlreadyInPendingList || this.m_bDoCancelAddFileWorker)
         {
            // A cancelled track leaves the pending list again (a duplicate was never put on it),
            // so a later run does not refuse it as a duplicate.
            lock (trackListLock)
            {
               this._pendingTracksToAdd.Remove(newTrack);
            }
            return 0;
         }

         Peru.Uri truncatedRoot = root;
         // Without a root, the file's own URI is used as the base for the relative path.
         if (truncatedRoot == null)
         {
            // Strip path from file-uri, as there is no filter
            truncatedRoot = file.Uri;
         }

         Peru.Uri targetPath = Pathes.GetParentFolderUri(file.Uri);
         targetPath.MakeRelative(truncatedRoot);
         string dp = targetPath.ToString();
         targetPath.Dispose();
         // Collapses repeated parent steps to a single one. For example, "../../../x" becomes
         // "../../x" on the first pass and "../x" on the second.
         while (dp.Contains("../../"))
         {
            // Relative path ist /f1/f2: (File: /f1/f2/f3/f4/track.mp3)
            // Correct now output directory becomes '../../src' which is incorrect (src only one subfolder higher but currenctly two as we
            // are in f1/f2.
            dp = dp.Replace("../../", "../");
         }
         // Replace changes every "../" in the string, so "../x" ends up as "./x".
         if (dp.StartsWith("../")) dp = dp.Replace("../", "./");

         newTrack.TargetPath = dp;

         // Test if file can be loaded 
         newTrack.IsPlayable = false;
         bool testResult = false;
         // With doAddAllFiles the load test still runs, which fills in length and tags, but its
         // result is ignored, so unreadable files are accepted as well.
         if (this.doAddAllFiles)
         {
            log.Info("Add all track - True");
            testLoadTrack(newTrack);
            testResult = true;
         }
         else
         {
            testResult = testLoadTrack(newTrack);
         }
         // Values supplied with the file only fill gaps. Tags already read from the file take
         // precedence.
         if (!string.IsNullOrEmpty(file.Title) && string.IsNullOrEmpty(newTrack.Title)) newTrack.Title = file.Title;
         if (!string.IsNullOrEmpty(file.Album) && string.IsNullOrEmpty(newTrack.Album)) newTrack.Album = file.Album;
         if (!string.IsNullOrEmpty(file.Artist) && string.IsNullOrEmpty(newTrack.Artist)) newTrack.Artist = file.Artist;

         if (this.m_bDoCancelAddFileWorker)
         {
            lock (trackListLock)
            {
               this._pendingTracksToAdd.Remove(newTrack);
            }
            return 0;
         }

         int iResult = -1;
         // A track that failed the load test is never offered to OnTrackLoaded, and it leaves the
         // method with -1.
         lock (trackListLock)
         {
            if (testResult)
            {
               // mark track as not dirty
               newTrack.Dirty = false;
               if (OnTrackLoaded(newTrack))
               {
                  iResult = 1;
               }
               else
               {
                  // skip
                  iResult = 0;
               }
            }
            this._pendingTracksToAdd.Remove(newTrack);
         }
         return iResult;
      }

      /// <summary>
      /// Disposes the finished beat worker under the lock, so testLoadTrack creates a new one for
      /// the next track. The change is announced only when the worker finished normally.
      /// </summary>
      private void bpmWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
      {
         lock (bpmLocker)
         {
            if (bpmWorker != null) bpmWorker.Dispose();
            bpmWorker = null;
            if (!this.shutDown && !e.Cancelled) notifyLoadingBeatValuesHasChanged();
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
         }
      }

      /// <summary>
      /// Opens the track once to learn its length and whether it plays, then reads its file tags.
      /// The result is false if the source cannot be opened or if reading the tags throws. For a
      /// segment with a start time but no duration, the whole source duration is used as the
      /// duration.
      /// </summary>
      private bool testLoadTrack(MusicTrack track)
      {
         bool result = false;
         AudioSource source = null;
         try
         {
            track.IsPlayable = true;
            source = Utils.CreateAudioSourceFromMusicTrack(track, 44100, 2, 2, doAnayzeBeatsOnAddFiles);
            if (source != null && source.IsOk)
            {
               track.Length = source.Duration;
               if ((track.SourceStartTime > 0.0d) && (track.SourceDuration <= 0.0d)) track.SourceDuration = source.Duration;
               if (doAnayzeBeatsOnAddFiles)
               {
                  // Reuses a running beat worker by queueing the track. Otherwise a new worker is
                  // created and started, and the change is announced.
                  lock (bpmLocker)
                  {
                     if (bpmWorker != null) // is working 
                     {
                        bpmWorker.AddTrack(track);
                     }
                     else
                     {
                        // Create a new worker 
                        bpmWorker = new BeatFinderWorker();
                        bpmWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bpmWorker_RunWorkerCompleted);
                        bpmWorker.AddTrack(track);
                        bpmWorker.RunWorkerAsync();
                        notifyLoadingBeatValuesHasChanged();
                     }
                  }
               }
               result = true;
            }
            else
            {
               track.IsPlayable = false;
            }
         }
         catch (Exception e)
         {
            // source is set to null after disposing, so the finally block does not dispose it a
            // second time.
            if (source != null) source.Dispose();
            source = null;
            log.Info("AddFile: Could not create audio source");
            log.Exception(e);
            track.IsPlayable = false;
            result = false;
         }
         finally
         {
            if (source != null) source.Dispose();
            source = null;
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
         }
         // Tags are skipped after a cancel. Tracks that don't support tags count as loaded.
         if (track.IsPlayable && !this.m_bDoCancelAddFileWorker)
         {
            if (track.SupportsFileTags)
            {
               TrackFileTag fileTag = null;
               try
               {
                  fileTag = new TrackFileTag(track, track.SourceURI);
                  fileTag.Load(this.CanEditFileTags);
                  result = true;
               }
               catch (Exception e)
               {
                  log.Info("AddFile: Could not read file tags");
                  log.Exception(e);
                  result = false;
               }
               finally
               {
                  if (fileTag != null) fileTag.Dispose();
                  fileTag = null;
                  System.GC.Collect();
                  System.GC.WaitForPendingFinalizers();
               }
            }
            else
            {
               result = true;
            }
         }
         return result;
      }
      /// <summary>
      /// Acceptance depends on a subscriber. With none, every track is refused. With several, C#
      /// returns only the last subscriber's result.
      /// </summary>
      protected virtual bool OnTrackLoaded(MusicTrack track)
      {
         if (TrackLoaded != null)
         {// Invoke Event
            return TrackLoaded(track);
         }
         return false;
      }
      public event Types.TrackLoaded TrackLoaded = null;
      protected virtual void OnAddFilesFinished(AddFilesFinishedEventArgs args)
      {
         if (args != null)
         {
            if (this.AddFilesFinished != null)
            {
               this.AddFilesFinished(this, args);
            }
         }
      }

      /// <summary>
      /// Removing the worker here is what ends the wait loop in CleanUp. When the last converter is
      /// gone, the shared temporary memory is released.
      /// </summary>
      private void trackConverterWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
      {
         lock (convertWorkerList)
         {
            convertWorkerList.Remove(sender as TrackConverterWorker);
         }
         if (convertWorkerList.Count < 1) MusicStudio.Interop.MusicStudio.ClearTempDataMemoryManager();
         System.GC.Collect();
         System.GC.WaitForPendingFinalizers();
      }
      /// <summary>
      /// Runs the conversion, then writes the track's tags into the converted temporary file. An
      /// aborted converter removes its own worker from the list right away.
      /// </summary>
      private void trackConverterWorker_DoWork(object sender, DoWorkEventArgs e)
      {
         TrackConverter trackConverter = (sender as TrackConverterWorker).UserData as TrackConverter;
         if (trackConverter != null)
         {
            trackConverter.Execute();
            // Save file tags to target file:
            if (trackConverter.Track.SupportsFileTags)
            {
               TrackFileTag fileTag = new TrackFileTag(trackConverter.Track, trackConverter.Track.TempSourceURI);
               try
               {
                  fileTag.Store(true);
               }
               finally
               {
                  fileTag.Dispose();
               }
            }
            if (trackConverter.Aborted)
            {
               lock (convertWorkerList)
               {
                  convertWorkerList.Remove(sender as TrackConverterWorker);
               }
               trackConverter = null;
               System.GC.Collect();
               System.GC.WaitForPendingFinalizers();
            }
         }
         else
         {
            log.Warning("MusicTracksProject.trackConverterWorker_RunWorkerCompleted: worker = null");
         }
      }
      #endregion

      #region IProject properties
      public virtual bool CanEditFileTags
      {
         get { return this.editFileTags; }
      }
      public virtual double CompleteDuration
      {
         get { return completeDuration; }
      }
      public virtual long EstimatedSize
      {
         get { return estimatedFileSize; }
      }
      public virtual bool CanChangeTrackList
      {
         get { return canChangeTrackList; }
      }
      #endregion

      public virtual bool DoAddAllFiles
      {
         get { return doAddAllFiles; }
      }

      public bool AllowShuffleTracks { get; protected set; }
      public PlaylistHandling HandlePlaylists { get; protected set; }

      #region dispose pattern
      /// <summary>
      /// The Synchronized attribute below locks the instance, so concurrent Dispose calls run one
      /// at a time, and the flag makes later calls do nothing.
      /// </summary>
      private bool m_bIsDisposed = false;
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      protected void DisposeInstance()
      {
         if (!m_bIsDisposed)
         {
            if (_mainWindowClosingCallback != null) AppInfo.MainWindow.MainWindowClosing -= _mainWindowClosingCallback;
            _mainWindowClosingCallback = null;
            // Unsubscribed before CleanUp clears the tracks, so the Reset from Clear no longer
            // updates the totals.
            tracks.CollectionChanged -= tracks_CollectionChanged;
            CleanUp();
            this.tracks = null;
            this.convertWorkerList = null;
            this._pendingTracksToAdd = null;
         }
         m_bIsDisposed = true;
      }
      public virtual void Dispose()
      {
         DisposeInstance();
         System.GC.SuppressFinalize(this);
      }
      #endregion

      #region MessageDialog-Parameter
      /// <summary>
      /// Settings are kept per project by prefixing the key with ID, giving for example
      /// "normalize.X". An empty name skips the lookup and returns true.
      /// </summary>
      public bool ShowMessageDialogForProject(string sMessageTypRegistryName)
      {
         if (string.IsNullOrEmpty(sMessageTypRegistryName)) return true;
         return AppInfo.DoShowMessageDialog(ID + "." + sMessageTypRegistryName, true);
      }
      public void SetShowMessageDialogForProject(string sMessageTypRegistryName, bool bValue)
      {
         if (string.IsNullOrEmpty(sMessageTypRegistryName)) return;
         AppInfo.SetShowMessageDialog(ID + "." + sMessageTypRegistryName, bValue);
      }
      public bool CloseAppWithoutMessage { get; set; }
      #endregion

   }
}
