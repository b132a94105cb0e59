/*
 * Turns a list of track URIs into Track objects on a background thread, reporting per-file
 * progress through OnReportProgress and honouring cancellation. startAsync packs the URIs, the
 * insert position and the fade durations into a WorkerInput. The DoWork handler loads each URI as
 * a Track and collects the tracks, together with the URIs that failed, into a WorkerResult. That
 * result also carries the position and fade values back to the caller. A progress listener that
 * returns false aborts the run, and OnDoWork clears the abort flag at the start of every run so
 * the worker can be reused.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Peru;

namespace MusicStudio.Classes.Editor
{
    public class LoadItemsBackgroundWorker : Common.AshBackgroundWorker
    {
        /// <summary>
        /// Set when a progress listener refuses to continue; it is checked alongside
        /// CancellationPending because the abort is raised from inside createTrackFromUri.
        /// </summary>
        private bool m_bAborted = false;
        public class WorkerResult
        {
            public WorkerResult(WorkerInput input)
            {
                InsertPosition = input.InsertPosition;
                ErrorUris = new List<string>();
                Tracks = new List<Track>();

                FadeInDuration = input.FadeInDuration;
                FadeOutDuration = input.FadeOutDuration;
            }
            public List<string> ErrorUris { get; set; }
            public List<Track> Tracks { get; set; }
            public double InsertPosition { get; set; }
            public double FadeInDuration { get; set; }
            public double FadeOutDuration { get; set; }
        }
        public class WorkerInput
        {
            public List<string> InputUris { get; set; }
            public double InsertPosition { get; set; }
            public double FadeOutDuration { get; set; }
            public double FadeInDuration { get; set; }
        }

        public void startAsync(List<string> tracks, double fInsertPosition, double fFadeInDuration, double fFadeOutDuration)
        {
            WorkerInput input = new WorkerInput();
            input.InputUris = tracks;
            input.InsertPosition = fInsertPosition;
            input.FadeInDuration = fFadeInDuration;
            input.FadeOutDuration = fFadeOutDuration;
            RunWorkerAsync(input);
        }

        public event TrackUtils.CreateTrackFromUriHandler OnReportProgress;
        public LoadItemsBackgroundWorker()
        {
            m_bAborted = false;
            this.WorkerReportsProgress = true;
            this.WorkerSupportsCancellation = true;

            // Registered once here, so every RunWorkerAsync runs worker_loadItemsBackground.
            DoWork += new DoWorkEventHandler(worker_loadItemsBackground);
        }
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            m_bAborted = false;

            base.OnDoWork(e);
        }

        /// <summary>
        /// Passed to TrackUtils.createTrackFromUri as its progress callback; when the listener
        /// returns false, cancellation is requested and the abort flag is set, so the current file
        /// stops loading and the loop stops at its next check.
        /// </summary>
        public bool worker_loadItemsBackgroundProgress(Peru.Uri uri, double fProgress)
        {
            if (OnReportProgress != null)
            {
                if (!OnReportProgress(uri, fProgress))
                {
                    this.CancelAsync();
                    m_bAborted = true;
                }
            }
            return !m_bAborted && !this.CancellationPending;
        }
        private void worker_loadItemsBackground(object sender, DoWorkEventArgs e)
        {
            Common.AshBackgroundWorker worker = (Common.AshBackgroundWorker)sender;
            WorkerInput input = e.Argument as WorkerInput;
            // Only startAsync builds the expected input; any other argument ends the run with an
            // exception.
            if (input == null)
            {
                throw new ArgumentException("Input argument is not of type WorkerInput");
            }

            WorkerResult result = new WorkerResult(input);
            foreach (string sUri in input.InputUris)
            {
                if (worker.CancellationPending || m_bAborted)
                {
                    e.Cancel = true;
                    break;
                }

                Peru.Uri uri = Utils.PeruUriFromString(sUri);
                Track track = TrackUtils.createTrackFromUri(uri, true, worker_loadItemsBackgroundProgress);
                // The temporary Uri is disposed as soon as createTrackFromUri returns.
                uri.Dispose();

                // Checked again after loading, so a track that finished after a cancel is dropped
                // rather than added.
                if (worker.CancellationPending || m_bAborted)
                {
                    e.Cancel = true;
                    break;
                }
                else if (track == null)
                {
                    // A null track counts as a failed load; its URI is kept for the caller, and
                    // loading carries on with the next one.
                    result.ErrorUris.Add(sUri);
                }
                else
                {
                    result.Tracks.Add(track);
                }
            }
            // Assigned even after a cancel, holding whatever was loaded before it.
            e.Result = result;
        }
    }
}
