/*
 * Computes tempo and recommended start and end times for queued tracks on a background thread.
 * AddTrack and RemoveTrack change the queue from other threads under a lock on the list. DoWork
 * processes the head track and keeps it in the queue until its result is written. It stops when
 * the queue is empty or cancellation is requested.
 */
using Common.Logging.Interfaces;
using System;
using System.Collections.Generic;
using Common;
using Common.Logging.Classes;
using MusicStudio.Interop.Classes;

namespace MusicStudio.Classes.Worker
{
	public class BeatFinderWorker : AshBackgroundWorker
	{
		static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		private List<MusicTrack> aTracks = new List<MusicTrack>();

		public BeatFinderWorker()
		{
			WorkerSupportsCancellation = true;
			this.DoWork += this.BeatFinderWorker_DoWork;
		}

		/// <param name="track"></param>
		public void AddTrack(MusicTrack track)
		{
			// Adding a track that is already queued does nothing; a new one is marked
			// IsLoadingBeats.
			if (track == null)
			{
				return;
			}
			lock (this.aTracks)
			{
				if (!this.aTracks.Contains(track))
				{
					track.IsLoadingBeats = true;
					this.aTracks.Add(track);
				}
			}
		}

		/// <param name="track"></param>
		public void RemoveTrack(MusicTrack track)
		{
			if (track == null)
			{
				return;
			}
			lock (this.aTracks)
			{
				this.aTracks.Remove(track);
			}
		}

		#region background worker
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BeatFinderWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			MusicTrack curTrack = null;
			MusicStudio.Interop.Classes.AudioSource source = null;
			while (true)
			{
				curTrack = null;
				double dBPM = 0;
				double dStart = 0;
				// These defaults are stored when the source cannot be opened or the analysis
				// throws: 0 BPM, start 0, end -1.
				double dEnd = -1;
				if (CancellationPending)
				{
					e.Cancel = true;
					return;
				}
				lock (this.aTracks)
				{
					if (this.aTracks.Count <= 0)
					{
						break;
					}
					curTrack = this.aTracks[0];
				}
				if (curTrack == null || !curTrack.IsPlayable)
				{
					// Sleep
					System.Threading.Thread.Sleep(10);
					continue;
				}

				try
				{
					source = Utils.CreateAudioSourceFromMusicTrack(curTrack, 44100, 2, 2, true);
					if (CancellationPending)
					{
						e.Cancel = true;
						break;
					}

					if (source != null
						&& source.IsOk)
					{
						using (BeatFinder beatFinder = new BeatFinder(source, this.beatFinderProgressCallback, -1, -1, false))
						{
							dBPM = beatFinder.BeatsPerMinute;
							dStart = beatFinder.RecommendedStartTime;
							dEnd = beatFinder.RecommendedEndTime;
						}
					}
				}
				catch (Exception ex)
				{
					log.Info("BeatFinderWorkercksWorker - Error while analyzing file: " + curTrack.SourceURI.ToString());
					log.Exception(ex);
					dBPM = 0.0f;
					dStart = 0;
					dEnd = -1;
				}
				finally
				{
					if (source != null)
					{
						source.Dispose();
					}
					source = null;
				}

				// Results are written only when no cancellation is pending and the analyzed track
				// is still at the head, so a track replaced at the head meanwhile keeps its old
				// values.
				if (!CancellationPending)
				{
					lock (this.aTracks)
					{
						if (this.aTracks.Count > 0 && this.aTracks[0] == curTrack)
						{
							// It is still there? Not replaced?
							this.aTracks.RemoveAt(0);
							curTrack.BeatsPerMinute = dBPM;
							curTrack.RecommendedStartTime = dStart;
							curTrack.RecommendedEndTime = dEnd;
						}
					}
				}
			}
		}

		/// <summary>
		/// Once cancellation is requested, this returns false to BeatFinder on each progress
		/// report.
		/// </summary>
		private bool beatFinderProgressCallback(double fProgress)
		{
			return !CancellationPending;
		}
		#endregion background worker

	}
}
