/*
 * Checks a project's tracks and sorts each into result lists: missing file, unsupported, wrong
 * extension, wrong cover art, control characters in tags, missing tags or OK. Before that it can
 * repair one group first. DoExecute runs at most one repair step, chosen by ExecutionStep:
 * renaming files to their correct extension, or saving tags through a nested EditFileTagsWorker.
 * Every list change is queued as an UpdateResultAction in one shared list and handed to
 * UpdateAnalyzeProject subscribers in batches; the shown code only reads the project's lists.
 * Repair results are flushed before ExecuteAnalysis reads the analyze list, and analysis results
 * are flushed at the end.
 */
using Common.Logging.Interfaces;
using System;
using System.Collections.Generic;
using Common.Logging.Classes;
using Ash_Lang2.Interop;
using System.IO;
using System.Drawing;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes.Worker
{
	public class AnalyzeAudioFilesWorker : WorkerBase
	{
		#region helper classes
		/// <summary>
		/// One queued change to a result list: add an entry to, or remove an entry from, the list
		/// named by TargetList.
		/// </summary>
		public class UpdateResultAction
		{
			#region enums
			public enum ListActions : int
			{
				LIST_ACTION_REMOVE,
				LIST_ACTION_ADD
			}
			public enum TargetLists : int
			{
				LIST_ANALYZE,
				LIST_MISSING_TAGS,
				LIST_WRONG_EXTENSION,
				LIST_WRONG_SIGNS_IN_TAGS,
				LIST_WRONG_COVERS_IN_TAGS,
				LIST_OK,
				LIST_UNSUPPORTED,
				LIST_MISSING_FILE
			}
			#endregion

			#region properties
			public TargetLists TargetList
			{
				get;
				protected set;
			}
			public ListActions ListAction
			{
				get;
				protected set;
			}
			/// <summary>
			/// In this worker, REMOVE actions carry the int index of the entry in the list the loop
			/// was reading, and ADD actions carry the MusicTrack itself, so a handler has to check
			/// the type before using it.
			/// </summary>
			public object Object
			{
				get;
				protected set;
			}
			#endregion

			#region constructors
			public UpdateResultAction(TargetLists targetList, ListActions action, object obj)
			{
				TargetList = targetList;
				ListAction = action;
				Object = obj;
			}
			#endregion

		}
		#endregion

		#region delegates
		/// <summary>
		/// Every call in this worker passes true for bUpdateNow.
		/// </summary>
		public delegate void AnalyzeResultActionHandler(List<UpdateResultAction> actionList, bool bUpdateNow);
		#endregion

		#region events
		public event AnalyzeResultActionHandler UpdateAnalyzeProject;
		#endregion

		static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		private readonly string sMoveProgressMsg = Lang._("MusicStudio.AnalyzeAudioFilesWorker.Progress.Renaming", "Renaming file: %FILE%");

		private IWorker currentWorker = null;
		private AnalyzeAudioFilesProject project = null;
		/// <summary>
		/// Shared queue of pending list changes; DoExecute clears it at the start, and both repair
		/// steps and ExecuteAnalysis append to it.
		/// </summary>
		private List<UpdateResultAction> updateAnalyzeProjectActions = new List<UpdateResultAction>();
		/// <summary>
		/// 0-based count of wrong-extension tracks handled so far in the rename loop;
		/// MoveFileProgressCallback reads it with trackCount to turn the fraction of one file into
		/// overall progress.
		/// </summary>
		private int trackIndex = -1;
		private int trackCount = 0;
		/// <summary>
		/// Name of the file being renamed, substituted for %FILE% in the rename progress message.
		/// </summary>
		private string currentTargetFile = "";

		/// <param name="project"></param>
        /// <param name="executionStep"></param>
        public AnalyzeAudioFilesWorker(AnalyzeAudioFilesProject project, AnalyzeAudioFilesProject.WorkerActions executionStep)
		{
			// ExecutionStep selects which repair DoExecute runs before the analysis; any other
			// value runs the analysis alone.
			this.ExecutionStep = executionStep;
			this.project = project;
			this.updateAnalyzeProjectActions = new List<UpdateResultAction>();
		}

		public AnalyzeAudioFilesProject.WorkerActions ExecutionStep
		{
			get;
			protected set;
		}

		#region helper
		private bool internalProgressCallback(Types.ProgressType progressType, string progressText, double progress)
		{
			if (!double.IsNaN(progress))
			{
				this.fireProgress(progressType, progressText, progress);
			}
			else
			{
				log.Warning("internalProgressCallback (analyze): parameter 'progress' of type double is 'NaN'");
				this.fireProgress(progressType, progressText, 0.0);
			}
			return !Aborted;
		}

		/// <param name="sMessage"></param>
		/// <param name="nSecondsToAutoContinue"></param>
		/// <returns></returns>
		private bool currentworker_OnAskForContinue(string sMessage, int nSecondsToAutoContinue)
		{
			// Answers every question from the nested worker with true, so the tag save continues
			// without waiting for a user.
			return true;
		}
		#endregion helper

		#region overrides
		/// <summary>
		/// The order matters: a repair step queues REMOVE/ADD actions that move fixed tracks back
		/// to the analyze list, those are flushed, and then the analysis reads the analyze list and
		/// classifies each track again. The three tag-related steps run the same save and differ
		/// only in the result list that ExecuteSaveFileTags removes saved tracks from.
		/// </summary>
		protected override void DoExecute()
		{
			this.updateAnalyzeProjectActions.Clear();

			if (this.ExecutionStep == AnalyzeAudioFilesProject.WorkerActions.ACTION_CorrectFileExtension)
			{
				ExecuteCorrectExtensions();
			}
			else if (this.ExecutionStep == AnalyzeAudioFilesProject.WorkerActions.ACTION_SaveUpdatedFileTags)
			{
				ExecuteSaveFileTags();
			}
			else if (this.ExecutionStep == AnalyzeAudioFilesProject.WorkerActions.ACTION_CorrectWrongCoverArts)
			{
				ExecuteSaveFileTags();
			}
            else if (ExecutionStep == AnalyzeAudioFilesProject.WorkerActions.ACTION_CorrectWrongSignsInFileTags)
            {
                ExecuteSaveFileTags();
            }

            // Flushing here, before the analysis, lets a subscriber apply the add-to-analyze
            // actions, so repaired tracks can be checked in the same run. The queue is cleared
            // only when a subscriber received it.
            if (this.updateAnalyzeProjectActions.Count > 0
				&& this.UpdateAnalyzeProject != null)
			{
				this.UpdateAnalyzeProject(this.updateAnalyzeProjectActions, true);
				this.updateAnalyzeProjectActions.Clear();
			}

			ExecuteAnalysis();

			this.currentWorker = null;

			GC.Collect();
			GC.WaitForPendingFinalizers();

			// Unlike the flush above, this call also happens with an empty queue, and the queue
			// stays filled until the next DoExecute.
			if (this.UpdateAnalyzeProject != null)
			{
				this.UpdateAnalyzeProject(this.updateAnalyzeProjectActions, true);
			}
		}

		/// <summary>
		/// Renames each file in the wrong-extension list to a name ending in
		/// track.CorrectFileExtension, moving it within its own folder to a target built by
		/// FilenameGenerator.GenerateTargetUri. An exception from any track ends the whole loop; it
		/// is logged, not rethrown.
		/// </summary>
		private void ExecuteCorrectExtensions()
		{
			try
			{
				log.Info("AnalyzeAudioFilesWorker: Start correcting file extensions");
				this.trackCount = project.Tracks_WrongExtension.Count;
				this.trackIndex = -1;
				// The loop walks from the last index down, so each queued REMOVE index is lower
				// than the ones queued before it, and removing in queue order never shifts an
				// index still waiting.
				for (int i = this.trackCount - 1; i > -1; i--)
				{
					MusicTrack track = project.Tracks_WrongExtension[i];
					if (track == null)
					{
						log.Warning("AnalyzeAudioFilesWorker (Ext): missing track");
						continue;
					}
					// This counter advances after the null check, so skipped null entries do not
					// move progress on, while entries skipped below for a missing extension or URI
					// still do.
					++this.trackIndex;
					if (Aborted)
					{
						break;
					}

					GC.Collect();
					GC.WaitForPendingFinalizers();

					String sExtensionToUse = track.CorrectFileExtension;
					if (sExtensionToUse == null
						|| sExtensionToUse.Length <= 0)
					{
						log.Warning("AnalyzeAudioFilesWorker (Ext): missing new extension for: " + track.Title);
						continue;
					}

					Peru.Uri curSourceUri = track.SourceURI;
					if (curSourceUri == null
						|| curSourceUri.IsEmpty
						|| curSourceUri.IsFolder)
					{
						log.Warning("AnalyzeAudioFilesWorker (Ext): missing source uri for: " + track.Title);
						continue;
					}

					String sTargetFile = curSourceUri.Filename;
					if (curSourceUri.HasFileExtension)
					{
						// A dot within the first three characters of a name longer than three
						// characters is not taken as an extension. For "01.Intro",
						// LastIndexOf('.') is 2, so the whole name is kept and the new extension
						// is appended; otherwise the old extension is stripped first.
						if (curSourceUri.Filename.LastIndexOf('.') < 3
							&& curSourceUri.Filename.Length > 3)
						{
							log.Info("AnalyzeAudioFilesWorker (Ext): Handle as missing file extension: " + curSourceUri.Filename);
							// Use as-is
						}
						else
						{
							sTargetFile = Peru.Pathes.GetFileNameWithoutExtension(curSourceUri);
						}
					}
					sTargetFile += sExtensionToUse;
					
					currentTargetFile = curSourceUri.Filename;

					Peru.Uri curSourceFolder = curSourceUri.FolderURI;
					Peru.Uri targetUri = FilenameGenerator.GenerateTargetUri(curSourceFolder, sTargetFile, true);
					curSourceFolder.Dispose(); // free copy-on-write-reference

					if (targetUri == null
						|| targetUri.IsEmpty
						|| targetUri.IsFolder)
					{
						log.Warning("AnalyzeAudioFilesWorker (Ext): Could not create new uri (with " + sExtensionToUse + ") for: " + curSourceUri);
						continue;
					}

					// Equal URIs mean the generated target is the current file, so nothing is
					// moved and no list change is queued.
					if (targetUri.ToString() != curSourceUri.ToString())
					{
						Peru.System.CopyFileProgressCallback peruCallback = new Peru.System.CopyFileProgressCallback(this.MoveFileProgressCallback);
						Peru.System.MoveFile(curSourceUri, targetUri, true, peruCallback);
						peruCallback = null;

						// The track is pointed at the new location only once the file is found
						// there.
						if (Peru.System.FileExists(targetUri))
						{
							track.SourceURI = targetUri;
							track.Filename = targetUri.Filename;
						}

						// Index i refers to project.Tracks_WrongExtension; the track itself goes
						// back to the analyze list, so ExecuteAnalysis checks it again under its
						// new name.
						this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_WRONG_EXTENSION, UpdateResultAction.ListActions.LIST_ACTION_REMOVE, i));
						this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_ANALYZE, UpdateResultAction.ListActions.LIST_ACTION_ADD, track));
					}
					else
					{
						log.Warning("AnalyzeAudioFilesWorker (Ext): new uri equals old for: " + curSourceUri);
					}

					targetUri?.Dispose(); // free copy-on-write-reference
				}
			}
			catch (Exception e)
			{
				log.Info("Error while correcting file extensions");
				log.Exception(e);
			}
			finally
			{
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
		}

		/// <param name="position"></param>
		/// <param name="maxBytes"></param>
		/// <returns></returns>
		private bool MoveFileProgressCallback(long position, long maxBytes)
		{
			// Position over maxBytes gives the fraction of the current file, e.g. 512 of 2048
			// bytes is 0.25; with maxBytes 0 the fraction stays 0. A position of 0, or no
			// listener, sends nothing. The abort state is returned to the move operation on every
			// call.
			if (HasProgressListener() && position != 0)
			{
				double dProgress = 0;
				if (maxBytes > 0)
				{
					dProgress = (double)position / (double)maxBytes;
				}
				if (double.IsNaN(dProgress))
				{
					log.Warning("MoveFileProgressCallback: parameter 'progress' of type double is 'NaN'");
					dProgress = 0;
				}
				fireProgress(Types.ProgressType.RENAMEFILE, this.sMoveProgressMsg.Replace("%FILE%", this.currentTargetFile), Utils.calculateAllProgress(dProgress, this.trackIndex, this.trackCount));
			}
			return !Aborted;
		}

		/// <summary>
		/// Runs one EditFileTagsWorker over the project as the current nested worker. Every track
		/// whose SourceURI string is among the worker's DoneFiles is then queued to leave the
		/// current step's result list and return to the analyze list. If the nested worker throws
		/// or reports no done files, nothing is queued.
		/// </summary>
		private void ExecuteSaveFileTags(bool bDoAutoRepair = true)
		{
			log.Info("Save file tags in execution step: " + Enum.GetName(typeof(AnalyzeAudioFilesProject.WorkerActions), this.ExecutionStep));

			HashSet<string> doneFiles = null;
			try
			{
				// The nested worker reports progress and questions through this worker's handlers,
				// and is kept in currentWorker so that setting Aborted reaches it.
				EditFileTagsWorker worker = new EditFileTagsWorker(project, bDoAutoRepair);
				worker.DoThrowExceptionsOnExecute = false;
				worker.OnAskForContinue += this.currentworker_OnAskForContinue;
				worker.Progress += this.internalProgressCallback;
				this.currentWorker = worker;
				this.currentWorker.Execute();
				// The loop below compares these strings with track.SourceURI.ToString(), so only
				// entries in exactly that form match.
				doneFiles = new HashSet<string>(worker.DoneFiles);
			}
			catch (Exception e)
			{
				log.Info("Error while storing file tags");
				log.Exception(e);
			}
			finally
			{
				this.currentWorker = null;
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}

			if (doneFiles == null
				|| doneFiles.Count < 1)
			{
				return;
			}

			try
			{
				// ACTION_SaveUpdatedFileTags keeps this default, the missing-tags list; the two
				// correction steps name their own list.
				AnalyzeAudioFilesWorker.UpdateResultAction.TargetLists targetList = UpdateResultAction.TargetLists.LIST_MISSING_TAGS;
				if (this.ExecutionStep == AnalyzeAudioFilesProject.WorkerActions.ACTION_CorrectWrongCoverArts)
				{
					targetList = UpdateResultAction.TargetLists.LIST_WRONG_COVERS_IN_TAGS;
				}
				else if (ExecutionStep == AnalyzeAudioFilesProject.WorkerActions.ACTION_CorrectWrongSignsInFileTags)
				{
					targetList = UpdateResultAction.TargetLists.LIST_WRONG_SIGNS_IN_TAGS;
				}

				// As in the rename loop, indices are queued from high to low; here i is a position
				// in project.Tracks.
				for (int i = project.Tracks.Count - 1; i > -1; i--)
				{
					MusicTrack track = project.Tracks[i];
					if (doneFiles.Contains(track.SourceURI.ToString()))
					{
						this.updateAnalyzeProjectActions.Add(new UpdateResultAction(targetList, UpdateResultAction.ListActions.LIST_ACTION_REMOVE, i));
						this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_ANALYZE, UpdateResultAction.ListActions.LIST_ACTION_ADD, track));
					}
				}
			}
			catch (Exception e)
			{
				log.Info("Error while storing file tags");
				log.Exception(e);
			}
			finally
			{
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
		}

		/// <summary>
		/// Reclassifies every track in the analyze list by opening an audio source, loading its
		/// tags and reading media info, then queues one result list for the track. Each track is
		/// queued for removal from the analyze list first, whatever its outcome. An exception that
		/// is not caught per track ends the loop with the tracks handled so far.
		/// </summary>
		private void ExecuteAnalysis()
		{
			try
			{
				log.Info("AnalyzeAudioFilesWorker: Start analyzing");

				String progressText = Lang._("MusicStudio.AnalyzeAudioFilesWorker.Progress.Analyzing", "Analyzing file: %FILE%");
				int cnt = project.Tracks_ForAnalysis.Count;
				for (int i = cnt - 1; i > -1; i--)
				{
					MusicTrack track = project.Tracks_ForAnalysis[i];
					this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_ANALYZE, UpdateResultAction.ListActions.LIST_ACTION_REMOVE, i));

					// Number of tracks handled before this one: with cnt 5, i 4 gives 0 and i 0
					// gives 4.
					int nProgress = cnt - (i + 1);

					String sFilename = track.Filename;
					if (sFilename == null
						|| sFilename.Length < 1)
					{
						sFilename = "...";
					}

					bool bSupportsTags = track.IsPlayable;
					bool bHasVideoStream = false;
					bool bHasImageStream = false;
					bool bHasWrongCoverArts = false;
					
					// A missing file gets only the missing-file list and no progress report.
					if (!File.Exists(Peru.Pathes.UriToNativePath(track.SourceURI)))
					{
						log.Info("File is missing: " + track.SourceURI?.ToString());
						this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_MISSING_FILE, UpdateResultAction.ListActions.LIST_ACTION_ADD, track));
						continue;
					}

					// Probing runs only when the file has no extension or its lowercased extension
					// already equals CorrectFileExtension. A mismatching file skips straight to
					// the classification below and lands in the wrong-extension list.
					if (!track.SourceURI.HasFileExtension
						|| track.SourceURI.FileExtension.ToLower() == track.CorrectFileExtension)
					{
						MusicStudio.Interop.Classes.AudioSource source = null;
						try
						{
							// A source that opens but is not IsOk leaves IsPlayable as it was;
							// only an exception sets it to false.
							source = Utils.CreateAudioSourceFromMusicTrack(track, 44100, 2, 2, false);
							if (source != null
								&& source.IsOk)
							{
								track.IsPlayable = true;
								track.Length = source.Duration;
							}
						}
						catch (Exception e2)
						{
							log.Info("AnalyzeAudioFilesWorker: Could not create audio source for: " + track.SourceURI.ToString());
							log.Exception(e2);
							track.IsPlayable = false;
						}
						finally
						{
							if (source != null)
							{
								source.Dispose();
							}
							source = null;
						}

						if (track.IsPlayable
							&& track.SupportsFileTags)
						{
							TrackFileTag tagEdit = null;
							try
							{
								tagEdit = new TrackFileTag(track, track.SourceURI);
								// Only a FileTagException marks tags as unsupported; any other
								// exception from loading escapes to the outer catch and ends the
								// analysis loop.
								tagEdit.Load(true);
								bSupportsTags = true;
							}
							catch (MusicStudio.Interop.Exceptions.FileTagException ft)
							{
								bSupportsTags = false;
								log.Info("AnalyzeAudioFilesWorker: Error loading file tags for: " + track.SourceURI.ToString());
								log.Exception(ft);
							}
							finally
							{
								if (tagEdit != null)
								{
									tagEdit.Dispose();
								}
								tagEdit = null;
							}
						}
						else
						{
							bSupportsTags = false;
						}

						if (bSupportsTags)
						{
							// Any valid cover art with WasCorrected set puts the track in the
							// cover-art list.
							foreach (KeyValuePair<MusicStudio.Interop.Classes.CoverArtWork.Types, TrackCoverArtWork> kvp in track.CoverArts)
							{
								if (kvp.Value != null
									&& kvp.Value.IsOk
									&& kvp.Value.WasCorrected)
								{
									bHasWrongCoverArts = true;
									break;
								}
							}
						}

						GC.Collect();
						// Reports the halfway point of this track's share of overall progress.
						this.internalProgressCallback(Types.ProgressType.ANALYZING, progressText.Replace("%FILE%", sFilename), Utils.calculateAllProgress(0.5, nProgress, cnt));

						// Handle special formats
						Amf2_Mediainfo.Interop.MediaFile fileInfo = MediaInfoHelper.GetMediaFileInfo(track.SourceURI);
						// Media info can overwrite CorrectFileExtension with the format's common
						// extension, so the classification compares against the detected format. A
						// playable track becomes unplayable when its extension differs.
						if (fileInfo != null)
						{
							if (fileInfo.AudioStreamCount > 0)
							{
								if (!string.IsNullOrEmpty(fileInfo.CommonFileExtension))
								{
									track.CorrectFileExtension = fileInfo.CommonFileExtension;
								}
								track.IsPlayable = track.IsPlayable && track.CorrectFileExtension == track.SourceURI.FileExtension.ToLower();
								// Without readable tags, the track's fields come from media info
								// instead: trimmed text, the file name when the title is empty,
								// and "00" when the track position is not a number.
								if (!bSupportsTags)
								{
									// Update values from file
									track.Title = fileInfo.TrackName;
									if (track.Title != null)
									{
										track.Title = track.Title.Trim();
									}
									if (track.Title == null
										|| track.Title.Length <= 0)
									{
										track.Title = track.SourceURI.Filename;
									}
									track.Artist = fileInfo.ArtistName;
									if (track.Artist != null)
									{
										track.Artist = track.Artist.Trim();
									}
									track.Album = fileInfo.AlbumName;
									if (track.Album != null)
									{
										track.Album = track.Album.Trim();
									}
									track.Genre = fileInfo.Genre;
									if (track.Genre != null)
									{
										track.Genre = track.Genre.Trim();
									}
									track.Length = fileInfo.Duration;
									int nTrackNumber = 0;
									if (Int32.TryParse(fileInfo.TrackPosition, out nTrackNumber))
									{
										track.SetTrackNumber(nTrackNumber);
									}
									else
									{
										track.TrackNumber = "00";
									}
								}
							}
							if (fileInfo.VideoStreamCount > 0)
							{
								log.Info("AnalyzeAudioFilesWorker: Found video file: " + track.SourceURI.ToString());
								bHasVideoStream = true;
							}

							Image image = null;
							// A file with neither an audio nor a video stream is tried as an
							// image; a load failure just leaves it unflagged.
							if (fileInfo.AudioStreamCount <= 0
								&& fileInfo.VideoStreamCount <= 0)
							{
								// Is image file?
								log.Info("AnalyzeAudioFilesWorker: Check is Image file: " + track.SourceURI.ToString());
								try
								{
									image = Image.FromFile(Peru.Pathes.UriToNativePath(track.SourceURI));
									if (image != null)
									{
										bHasImageStream = true;
									}
								}
								catch (Exception imageEx)
								{
									// another format
									log.Info("Is another format");
									log.Exception(imageEx);
								}
							}
							if (image != null)
							{
								image.Dispose();
							}
							image = null;

							if (fileInfo != null)
							{
								fileInfo.Dispose();
							}
							fileInfo = null;
						}

					}

					// These flags are cleared after the fields above were filled from the file, so
					// filling them does not leave the track marked as changed.
					track.Dirty = false;
					track.FileTagsChanged = false;
					GC.Collect();
					GC.WaitForPendingFinalizers();
					this.internalProgressCallback(Types.ProgressType.ANALYZING, progressText.Replace("%FILE%", sFilename), Utils.calculateAllProgress(1.0, nProgress, cnt));

					// The first match wins: image or video file, then wrong extension, then, for
					// taggable tracks, cover art, control characters, complete tags (OK) or
					// missing tags. Tracks without tag support end up as unsupported.
					if (bHasImageStream)
					{
						this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_UNSUPPORTED, UpdateResultAction.ListActions.LIST_ACTION_ADD, track));
					}
					else if (bHasVideoStream)
					{
						this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_UNSUPPORTED, UpdateResultAction.ListActions.LIST_ACTION_ADD, track));
					}
					else if (track.SourceURI.FileExtension.ToLower() != track.CorrectFileExtension)
					{
						track.IsPlayable = false;
						track.Dirty = false;
						this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_WRONG_EXTENSION, UpdateResultAction.ListActions.LIST_ACTION_ADD, track));
					}
					else if (bSupportsTags)
					{
						if (bHasWrongCoverArts)
						{
							this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_WRONG_COVERS_IN_TAGS, UpdateResultAction.ListActions.LIST_ACTION_ADD, track));
						}
						else if (this.HasTrackTagsWithControlCharacters(track))
						{
							this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_WRONG_SIGNS_IN_TAGS, UpdateResultAction.ListActions.LIST_ACTION_ADD, track));
						}
						else if (HasTrackAllNeededTags(track))
						{
							this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_OK, UpdateResultAction.ListActions.LIST_ACTION_ADD, track));
						}
						else
						{
							this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_MISSING_TAGS, UpdateResultAction.ListActions.LIST_ACTION_ADD, track));
						}
					}
					else if (!bSupportsTags
						&& !track.SupportsFileTags)
					{
						this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_UNSUPPORTED, UpdateResultAction.ListActions.LIST_ACTION_ADD, track));
					}
					else
					{
						this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_UNSUPPORTED, UpdateResultAction.ListActions.LIST_ACTION_ADD, track));
					}
					// Abort is checked only after the current track's result is queued, so the
					// last track handled always has both its removal and its result.
					if (Aborted)
					{
						break;
					}
				}

			}
			catch (Exception ex)
			{
				log.Info("Error while analyzing");
				log.Exception(ex);
			}
			finally
			{
				// Runs even when the loop ended with an exception.
				MediaInfoHelper.UnloadDll();
			}
		}

		/// <param name="track"></param>
		/// <returns></returns>
		private bool HasTrackAllNeededTags(MusicTrack track)
		{
			if (track == null)
			{
				return false;
			}

			// A field is checked only if the file's tag format can hold it (canHave). Null and
			// empty strings count as missing, and an empty artist is accepted when AlbumArtist is
			// set. For example, a format that cannot hold cover art passes without a front cover.
			string sVal = string.Empty;
			using (TrackFileTag tagEdit = new TrackFileTag(track, track.SourceURI))
			{
				if (tagEdit.canHave(MusicStudio.Interop.Classes.FileTag.Caps.TITLE))
				{
					sVal = track.Title;
					if (sVal == null || sVal.Length < 1)
					{
						return false;
					}
				}
				if (tagEdit.canHave(MusicStudio.Interop.Classes.FileTag.Caps.ARTIST))
				{
					sVal = track.Artist;
					if (sVal == null || sVal.Length < 1)
					{
						sVal = track.AlbumArtist;
						if (sVal == null || sVal.Length < 1)
						{
							return false;
						}
					}
				}
				if (tagEdit.canHave(MusicStudio.Interop.Classes.FileTag.Caps.ALBUM))
				{
					sVal = track.Album;
					if (sVal == null || sVal.Length < 1)
					{
						return false;
					}
				}
				if (tagEdit.canHave(MusicStudio.Interop.Classes.FileTag.Caps.ARTWORK))
				{
					if (track.FrontCoverArt == null)
					{
						return false;
					}
				}
				if (tagEdit.canHave(MusicStudio.Interop.Classes.FileTag.Caps.GENRE))
				{
					sVal = track.Genre;
					if (sVal == null || sVal.Length < 1)
					{
						return false;
					}
				}
				if (tagEdit.canHave(MusicStudio.Interop.Classes.FileTag.Caps.TRACK))
				{
					sVal = track.TrackNumber;
					if (sVal == null || sVal.Length < 1)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <param name="track"></param>
		/// <returns></returns>
		private bool HasTrackTagsWithControlCharacters(MusicTrack track)
		{
			if (track == null)
			{
				return false;
			}

			// Checks title, artist (or AlbumArtist when artist is empty), album, genre, track and
			// disc number, composer, conductor, lyricist and lyrics, returning true at the first
			// hit. Lyrics are checked with an extra true argument.
			string sVal = null;
			sVal = track.Title;
			if (Utils.StringContainsControlCharacters(sVal))
			{
				return true;
			}
			sVal = track.Artist;
			if (sVal == null || sVal.Length < 1)
			{
				sVal = track.AlbumArtist;
			}
			if (Utils.StringContainsControlCharacters(sVal))
			{
				return true;
			}
			sVal = track.Album;
			if (Utils.StringContainsControlCharacters(sVal))
			{
				return true;
			}
			sVal = track.Genre;
			if (Utils.StringContainsControlCharacters(sVal))
			{
				return true;
			}
			sVal = track.TrackNumber;
			if (Utils.StringContainsControlCharacters(sVal))
			{
				return true;
			}
			sVal = track.DiscNumber;
			if (Utils.StringContainsControlCharacters(sVal))
			{
				return true;
			}
			sVal = track.Composer;
			if (Utils.StringContainsControlCharacters(sVal))
			{
				return true;
			}
			sVal = track.Conductor;
			if (Utils.StringContainsControlCharacters(sVal))
			{
				return true;
			}
			sVal = track.Lyricist;
			if (Utils.StringContainsControlCharacters(sVal))
			{
				return true;
			}
			sVal = track.Lyrics;
			if (Utils.StringContainsControlCharacters(sVal, true))
			{
				return true;
			}
			return false;
		}

		#endregion overrides


		#region object properties
		/// <summary>
		/// Setting Aborted is passed on to the nested worker currently running, so an abort during
		/// a tag save stops that worker too. internalProgressCallback returns the negation, so
		/// progress callers see it.
		/// </summary>
		public override bool Aborted
		{
			get
			{
				return base.Aborted;
			}
			set
			{
				base.Aborted = value;
				if (this.currentWorker != null)
				{
					this.currentWorker.Aborted = value;
				}
			}
		}
		#endregion
	}
}
