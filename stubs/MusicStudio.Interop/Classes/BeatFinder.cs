// Stand-in for the maker's MusicStudio.Interop library: BeatFinder, the tempo and the audible span of a source.
using System;
using System.Collections.Generic;
using MusicStudio.Interop.Audio;

namespace MusicStudio.Interop.Classes
{
    /// <summary>
    /// Analyses in the constructor, on the caller's thread: energy per 10 ms block, its rises (onsets),
    /// autocorrelation of the onsets over the lags of 60–200 BPM; the best lag gives the tempo. The audible part lies
    /// between the first and the last block whose peak is above -40 dBFS.
    /// </summary>
    public class BeatFinder : IDisposable
    {
        public delegate bool BeatFinderProgressCallback(double progress);

        private const double Audible = 0.01;

        public BeatFinder(AudioSource source, BeatFinderProgressCallback progress, double fromSeconds, double toSeconds, bool flag)
        {
            BeatsPerMinute = 0;
            RecommendedStartTime = 0;
            RecommendedEndTime = -1;
            if (source == null || !source.IsOk)
                return;
            List<double> energy = new List<double>();
            List<float> peaks = new List<float>();
            source.Close();
            try
            {
                SampleReader reader = source.Reader;
                int blockFrames = Math.Max(1, reader.SampleRate / 100);
                long first = fromSeconds > 0 ? (long)(fromSeconds * reader.SampleRate) : 0;
                long last = toSeconds > 0 ? (long)(toSeconds * reader.SampleRate) : source.LengthFrames;
                reader.Skip(first);
                float[] block = new float[blockFrames * reader.Channels];
                for (long done = first; last <= 0 || done < last; done += blockFrames)
                {
                    int read = reader.ReadFully(block, 0, block.Length);
                    if (read == 0)
                        break;
                    double sum = 0;
                    float peak = 0;
                    for (int i = 0; i < read; i++)
                    {
                        sum += block[i] * block[i];
                        peak = Math.Max(peak, Math.Abs(block[i]));
                    }
                    energy.Add(sum);
                    peaks.Add(peak);
                    if (progress != null && energy.Count % 100 == 0 && !progress(last > first ? Math.Min(1.0, (done - first) / (double)(last - first)) : 0.0))
                        return;
                }
            }
            finally
            {
                source.Close();
            }
            int start = peaks.FindIndex(p => p > Audible);
            if (start >= 0)
            {
                RecommendedStartTime = Math.Max(0, fromSeconds) + start * 0.01;
                RecommendedEndTime = Math.Max(0, fromSeconds) + (peaks.FindLastIndex(p => p > Audible) + 1) * 0.01;
            }
            BeatsPerMinute = tempo(energy);
            if (progress != null)
                progress(1.0);
        }

        /// <summary>
        /// Onsets (energy rises) smoothed over ±20 ms, autocorrelated over the lags of 60–200 BPM (10 ms blocks); the
        /// shortest lag whose peak reaches 80 % of the best one wins (so a beat is not taken for two), refined
        /// between its neighbours.
        /// </summary>
        private static double tempo(List<double> energy)
        {
            int n = energy.Count;
            double[] onsets = new double[n];
            for (int i = 1; i < n; i++)
                onsets[i] = Math.Max(0, energy[i] - energy[i - 1]);
            double[] smooth = new double[n];
            for (int i = 0; i < n; i++)
                for (int k = -2; k <= 2; k++)
                    if (i + k >= 0 && i + k < n)
                        smooth[i] += onsets[i + k] * (3 - Math.Abs(k));
            double[] r = new double[102];
            for (int lag = 29; lag < r.Length && lag < n; lag++)
            {
                for (int i = lag; i < n; i++)
                    r[lag] += smooth[i] * smooth[i - lag];
                r[lag] /= n - lag;
            }
            double best = 0;
            for (int lag = 30; lag <= 100; lag++)
                best = Math.Max(best, r[lag]);
            for (int lag = 30; lag <= 100 && best > 0; lag++)
            {
                if (r[lag] >= 0.8 * best && r[lag] >= r[lag - 1] && r[lag] >= r[lag + 1])
                {
                    double curve = r[lag - 1] - 2 * r[lag] + r[lag + 1];
                    double shift = curve < 0 ? 0.5 * (r[lag - 1] - r[lag + 1]) / curve : 0;
                    return 6000.0 / (lag + shift);
                }
            }
            return 0;
        }

        public double BeatsPerMinute { get; private set; }

        public double RecommendedStartTime { get; private set; }

        public double RecommendedEndTime { get; private set; }

        public void Dispose()
        {
        }
    }
}
