/*
 * Brings each track of a NormalizeProject to the project's loudness and writes it in the project's
 * codec. A track is first decoded into a temporary WAV file, whose RMS level and peak are measured
 * (the first half of the track's share of the progress). The gain that takes the RMS level to the
 * target - TargetVolumeDB on the ReplayGain scale, where 89 dB is an RMS level of -14 dBFS - but
 * no further than the peak reaching full scale is then applied while the WAV file is encoded: a
 * timeline of that one file with a fade of constant value (the second half). The target name, the
 * tags, the recycling of the original, failed files and aborts are handled as in
 * ConvertAudioWorker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes.Editor;
using MusicStudio.Classes.Projects;
using MusicStudio.Interop.Classes;

namespace MusicStudio.Classes.Worker
{
    public class NormalizeWorker : WorkerBase
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// The target level of a full-scale RMS level (0 dBFS).
        /// </summary>
        private const double FullScaleDB = 103.0;

        private readonly NormalizeProject project;
        private int trackIndex;
        private int trackCount;
        private string currentTargetFile = "";

        public NormalizeWorker(NormalizeProject project)
        {
            this.DoThrowExceptionsOnExecute = false;
            this.project = project;
        }

        protected override void DoExecute()
        {
            if (project == null)
            {
                throw new ArgumentNullException("NormalizeWorker - project = null");
            }
            if (project.Codec == null)
            {
                throw new ArgumentNullException("NormalizeWorker - codec = null");
            }

            List<MusicTrack> tracks = project.Tracks.ToList();
            trackCount = tracks.Count;
            for (trackIndex = 0; trackIndex < trackCount && !Aborted; trackIndex++)
            {
                MusicTrack track = tracks[trackIndex];
                currentTargetFile = FilenameGenerator.Generate(track, project.OutputFormat) + project.Codec.FileExtension[0];
                // No folder selected: next to the source file.
                Peru.Uri folder = project.SelectedFolder == null || project.SelectedFolder.IsEmpty ? track.SourceURI.ParentFolderURI : Utils.ClonePeruUri(project.SelectedFolder);
                Peru.Uri target = FilenameGenerator.GenerateTargetUri(folder, currentTargetFile, true);
                folder.Dispose();
                bool bWritten = false;
                try
                {
                    normalize(track, target);
                    bWritten = !Aborted;
                    if (!bWritten)
                    {
                        break;
                    }
                    if (FileTag.AreSupported(currentTargetFile))
                    {
                        using (TrackFileTag tag = new TrackFileTag(track, target))
                        {
                            tag.Store(true);
                        }
                    }
                    if (project.DeleteOriginalFiles && track.SourceURI.ToString() != target.ToString())
                    {
                        if (Peru.System.FileExists(track.SourceURI))
                        {
                            Peru.System.DeleteFileToRecycleBin(track.SourceURI);
                        }
                        track.SourceURI = target;
                    }
                    DoneFiles.Add(track.SourceURI.ToString());
                }
                catch (Exception ex)
                {
                    log.Info("NormalizeWorker - Error while normalizing");
                    log.Exception(ex);
                    FailedFiles.Add(track.SourceURI.ToString());
                    LastError = ex;
                    LastErrorUserMessage = Lang._("MusicStudio.Error.CouldNotProcessAllFiles.NormalizeWorker", "Could not normalize all files. Please check the Log for details.");
                    if (!Aborted)
                    {
                        string question = Lang._("MusicStudio.ContinueOnErrorQuestion.NormalizeWorker", "Could not normalize the file '%FILENAME%', because the system reported the error:\n%ERROR%\nContinue with the remaining files?");
                        if (!DoAskForContinue(question.Replace("%FILENAME%", track.SourceURI.Filename).Replace("%ERROR%", ex.Message) + "\n", 30, true))
                        {
                            throw;
                        }
                    }
                }
                finally
                {
                    // A file not written to the end is removed again.
                    if (!bWritten && Peru.System.FileExists(target))
                    {
                        Peru.System.DeleteFile(target);
                    }
                    target.Dispose();
                }
            }
        }

        private void normalize(MusicTrack track, Peru.Uri target)
        {
            Peru.Uri wavFile = Peru.System.CreateTempFile("ms", ".wav");
            try
            {
                string analyzingText = Lang._("MusicStudio.NormalizeWorker.Progress.Analyzing", "Analyzing: %TRACKNAME%").Replace("%TRACKNAME%", currentTargetFile);
                TrackConverter decoder = new TrackConverter(track, new Codecs.WAVCodec(), wavFile, false);
                decoder.ConvertCallback = (progress, streamIndex) => reportProgress(Types.ProgressType.ANALYZING, analyzingText, progress / 2);
                decoder.Execute();
                if (Aborted)
                {
                    return;
                }

                double fDuration;
                double fGain = measureGain(Peru.Pathes.UriToNativePath(wavFile), out fDuration);
                // The track XML keeps two decimals: the times are rounded up, so the whole file
                // plays at the gain, and the gain down, so nothing clips.
                fDuration = Math.Ceiling(fDuration * 100) / 100;
                fGain = Math.Max(0.01, Math.Floor(fGain * 100) / 100);
                log.Info("NormalizeWorker: gain " + fGain + " for " + track.SourceURI);
                string trackXml;
                using (Track timeline = new Track(wavFile, 0, fDuration))
                {
                    timeline.TrackModifier.Add(new TrackModifierFade { Timestamp = 0, Duration = fDuration, StartValue = fGain, EndValue = fGain });
                    trackXml = TrackXmlWriter.createXmlFromTracklist(new List<Track> { timeline });
                }

                string convertingText = Lang._("MusicStudio.trackconverting.progresstext.converting", "Converting: %TRACKNAME%").Replace("%TRACKNAME%", currentTargetFile);
                using (AudioSource source = new AudioSource(trackXml, project.Codec.SampleRate, project.Codec.Channels, project.Codec.BytesPerSample))
                {
                    TrackConverter encoder = new TrackConverter(source, project.Codec, target, false);
                    encoder.ConvertCallback = (progress, streamIndex) => reportProgress(Types.ProgressType.CONVERTING, convertingText, 0.5 + progress / 2);
                    encoder.Execute();
                }
            }
            finally
            {
                Peru.System.DeleteFile(wavFile);
                wavFile.Dispose();
            }
        }

        /// <summary>
        /// fraction is the share of the current track done; NaN counts as 0.
        /// </summary>
        private bool reportProgress(Types.ProgressType type, string text, double fraction)
        {
            fireProgress(type, text, Utils.calculateAllProgress(double.IsNaN(fraction) ? 0 : fraction, trackIndex, trackCount));
            return !Aborted;
        }

        /// <summary>
        /// The gain for a 16-bit PCM WAV file (1 for silence), and its length in seconds.
        /// </summary>
        private double measureGain(string wavPath, out double fDuration)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(wavPath)))
            {
                int nChannels = 0, nSampleRate = 0, nBits = 0;
                long dataSize;
                reader.BaseStream.Position = 12;
                while (true)
                {
                    string sChunk = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    long size = reader.ReadUInt32();
                    if (sChunk == "data")
                    {
                        dataSize = Math.Min(size, reader.BaseStream.Length - reader.BaseStream.Position);
                        break;
                    }
                    long next = reader.BaseStream.Position + size + (size & 1);
                    if (sChunk == "fmt ")
                    {
                        reader.ReadInt16();
                        nChannels = reader.ReadInt16();
                        nSampleRate = reader.ReadInt32();
                        reader.ReadBytes(6);
                        nBits = reader.ReadInt16();
                    }
                    reader.BaseStream.Position = next;
                }
                if (nBits != 16 || nChannels <= 0 || nSampleRate <= 0)
                {
                    throw new InvalidDataException("Not a 16-bit PCM WAV file: " + wavPath);
                }

                long nSamples = dataSize / 2;
                double fSquares = 0;
                int nPeak = 0;
                for (long i = 0; i < nSamples; i++)
                {
                    int sample = reader.ReadInt16();
                    fSquares += (double)sample * sample;
                    nPeak = Math.Max(nPeak, Math.Abs(sample));
                }
                fDuration = nSamples / nChannels / (double)nSampleRate;
                if (nPeak == 0)
                {
                    return 1.0;
                }
                double fRmsDB = 20 * Math.Log10(Math.Sqrt(fSquares / nSamples) / 32768.0);
                double fGain = Math.Pow(10, (project.TargetVolumeDB - FullScaleDB - fRmsDB) / 20);
                return Math.Min(fGain, 32768.0 / nPeak);
            }
        }
    }
}
