// Stand-in for the maker's MusicStudio.Interop library: AudioFormat, an output file format, a device's capture format and a size estimate.
using System;
using System.IO;
using MusicStudio.Interop.Audio;

namespace MusicStudio.Interop.Classes
{
    public class AudioFormat : IDisposable
    {
        private enum Encoding
        {
            None,
            Pcm,
            Vorbis,
            Opus,
            Ffmpeg,
            Flac
        }

        private readonly string path;
        private readonly Encoding encoding;
        private readonly double audioQuality;
        private readonly int bitRateNominal;
        private SampleWriter writer;

        /// <summary>
        /// Describes the file to write; nothing is written before AudioEncoder.Encode. The encoder is chosen by the
        /// file's extension: .ogg/.oga Ogg Vorbis, .opus Ogg Opus, .wav PCM; .mp3 MP3, .aac .m4a .mp4 AAC, .wma WMA and
        /// .flac FLAC through ffmpeg; .ape cannot be encoded (ffmpeg has no APE encoder), so its PCM is written in a
        /// RIFF/WAVE container under the requested name.
        /// </summary>
        public AudioFormat(Peru.Uri file, int sampleRate, int channels, int bytesPerSample, double audioQuality,
            int bitRateNominal, int bitRateMin, int bitRateMax)
            : this(sampleRate, channels, bytesPerSample)
        {
            this.audioQuality = audioQuality;
            this.bitRateNominal = bitRateNominal;
            path = Peru.Pathes.UriToNativePath(file);
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".wav":
                case ".ape":
                    encoding = Encoding.Pcm;
                    break;
                case ".mp3":
                case ".aac":
                case ".m4a":
                case ".mp4":
                case ".wma":
                    encoding = Encoding.Ffmpeg;
                    break;
                case ".flac":
                    encoding = Encoding.Flac;
                    break;
                case ".ogg":
                case ".oga":
                    encoding = Encoding.Vorbis;
                    break;
                case ".opus":
                    encoding = Encoding.Opus;
                    break;
            }
        }

        /// <summary>
        /// A capture format of an input device (no file).
        /// </summary>
        internal AudioFormat(int sampleRate, int channels, int bytesPerSample)
        {
            SampleRate = sampleRate;
            Channels = channels;
            BytesPerSample = bytesPerSample;
        }

        private bool lossy
        {
            get { return encoding == Encoding.Vorbis || encoding == Encoding.Opus || encoding == Encoding.Ffmpeg; }
        }

        public bool IsOk
        {
            get
            {
                return encoding != Encoding.None && SampleRate > 0 && Channels > 0 && BytesPerSample >= 1 && BytesPerSample <= 4
                    && (!lossy || bitRateNominal > 0 || (encoding == Encoding.Vorbis && audioQuality > 0 && audioQuality <= 1));
            }
        }

        public bool IsOpened
        {
            get { return writer != null; }
        }

        public int SampleRate { get; }

        public int Channels { get; }

        internal int BytesPerSample { get; }

        /// <summary>
        /// Bit/s: the nominal bit rate for Ogg Vorbis/Opus, MP3, AAC and WMA, else PCM's rate × channels × bytes × 8.
        /// </summary>
        public int BitRate
        {
            get
            {
                if (lossy && bitRateNominal > 0)
                    return bitRateNominal;
                return SampleRate * Channels * BytesPerSample * 8;
            }
        }

        /// <summary>
        /// The rate the encoder is fed with (Opus always runs at 48 kHz).
        /// </summary>
        internal int EncodeSampleRate
        {
            get { return encoding == Encoding.Opus ? 48000 : SampleRate; }
        }

        /// <summary>
        /// The bytes the encoder writes for the given length.
        /// </summary>
        public long getEstimatedFileSize(double seconds)
        {
            if (!lossy)
                return (long)((double)SampleRate * Channels * BytesPerSample * seconds) + 44;
            return (long)(BitRate * seconds / 8);
        }

        /// <summary>
        /// Creates the file and its encoder.
        /// </summary>
        internal void Open()
        {
            Close();
            FileStream stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
            try
            {
                switch (encoding)
                {
                    case Encoding.Vorbis:
                        float quality = audioQuality > 0 && audioQuality <= 1 ? (float)audioQuality : VorbisWriter.QualityForBitRate(bitRateNominal);
                        writer = new VorbisWriter(stream, SampleRate, Channels, quality);
                        break;
                    case Encoding.Opus:
                        writer = new OpusWriter(stream, SampleRate, Channels, bitRateNominal);
                        break;
                    case Encoding.Ffmpeg:
                    case Encoding.Flac:
                        writer = new FfmpegWriter(stream, path, SampleRate, Channels, BytesPerSample, BitRate);
                        break;
                    default:
                        writer = new WavWriter(stream, SampleRate, Channels, BytesPerSample);
                        break;
                }
            }
            catch
            {
                stream.Dispose();
                throw;
            }
        }

        internal void Write(float[] buffer, int count)
        {
            writer.Write(buffer, count);
        }

        /// <summary>
        /// Finishes the file (header sizes, last Ogg page); idempotent.
        /// </summary>
        public void Close()
        {
            if (writer == null)
                return;
            SampleWriter w = writer;
            writer = null;
            w.Dispose();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
