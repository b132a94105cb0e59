/*
 * Builds Track objects. One comes from an audio file through the interop AudioSource, optionally
 * reading every sample into left and right amplitude lists. The other is filled with synthetic
 * sine and cosine amplitudes for tests. Exceptions while opening or reading a file are logged and
 * never propagate to the caller.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes.Editor;
using Peru;

namespace MusicStudio.Classes
{
    public class TrackUtils
    {
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Progress callback for sample loading; its return value is handed back to
        /// FetchStreamSamples from the per-block sample callback.
        /// </summary>
        public delegate bool CreateTrackFromUriHandler(Peru.Uri uri, double fProgress);

        static public Track createTrackFromUri(Peru.Uri uri, bool bFetchStreamSamples, CreateTrackFromUriHandler callback)
        {
            // Empty URIs and folder URIs return null without opening any audio source.
            if (uri == null || uri.IsEmpty || uri.IsFolder)
                return null;

            Track trackInfo = null;
            MusicStudio.Interop.Classes.AudioSource audioSource = null;

            try
            {
                audioSource = new MusicStudio.Interop.Classes.AudioSource(uri, 44100, 2, 2, bFetchStreamSamples);
                if (audioSource != null && audioSource.IsOk)
                {
                    trackInfo = new Track(uri, 0, audioSource.Duration);

                    // stream samples are optional!
                    if (bFetchStreamSamples)
                    {
                        List<float> leftChannelList = new List<float>();
                        List<float> rightChannelList = new List<float>();

                        MusicStudio.Interop.Classes.AudioSource.FetchStreamSamplesCallbackHandler callbackSamples =
                            (MusicStudio.Interop.Classes.AudioSource audioSource_, double fProgress_, float[] aSamples_) =>
                        {
                            // Samples arrive interleaved left/right, so each pair is split across
                            // the two lists. For example, [L0, R0, L1, R1] adds L0 and L1 to left
                            // and R0 and R1 to right.
                            for (int i = 0; i < aSamples_.Length; i += 2)
                            {
                                leftChannelList.Add(aSamples_[i]);
                                rightChannelList.Add(aSamples_[i + 1]);
                            }
                            // Without a caller callback the fetch is told to keep going by
                            // returning true.
                            if (callback != null)
                                return callback(uri, fProgress_);
                            else
                                return true;
                        };

                        // fetch all samples synchronous here
                        audioSource.FetchStreamSamples(callbackSamples, TrackConstants.TrackValueInterval);

                        trackInfo.RealLeftChannelAmplitudes = leftChannelList;
                        trackInfo.RealRightChannelAmplitudes = rightChannelList;
                    }

                    // The source is disposed and nulled here on success, so the finally block
                    // disposes only when an exception skipped this.
                    audioSource.Dispose();
                    audioSource = null;
                }
            }
            catch (Exception ex)
            {
                // trackInfo is assigned before samples are fetched, so an exception during the
                // fetch still returns a track, just without amplitude lists.
                log.Info("createTrackFromUri Exception for: " + uri);
                log.Exception(ex);
            }
            finally
            {
                if (audioSource != null)
                    audioSource.Dispose();
                audioSource = null;
            }
            return trackInfo;
        }

        static public Track createTestTrackWithAmplitudeData(double fTrackStart, double fSourceStart, double fSourceEnd, double fCompleteSourceDuration, double fMaxAmplitude)
        {
            Track trackInfo = new Track(null, fSourceStart, fSourceEnd);
            trackInfo.TrackStart = fTrackStart;

            // Gives one value per TrackValueInterval over the complete source, plus one for the
            // end point. For example, a duration of 10 with an interval of 0.5 gives 21 values.
            int valueCount = (int)(fCompleteSourceDuration / TrackConstants.TrackValueInterval) + 1;

            List<float> leftChannelList = new List<float>();
            List<float> rightChannelList = new List<float>();
            for (int i = 0; i < valueCount; i++)
            {
                // The sample's time is used directly as the angle, so left and right are the sine
                // and cosine of the same phase scaled to fMaxAmplitude.
                double wave = (double)i * Classes.TrackConstants.TrackValueInterval;
                leftChannelList.Add((float)(Math.Sin(wave) * fMaxAmplitude));
                rightChannelList.Add((float)(Math.Cos(wave) * fMaxAmplitude));
            }

            trackInfo.RealLeftChannelAmplitudes = leftChannelList;
            trackInfo.RealRightChannelAmplitudes = rightChannelList;

            return trackInfo;
        }

    }
}
