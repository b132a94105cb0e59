// Stand-in for the maker's native audio engine: file formats told from the content, and the decoders that read them
// (WAV, MP3, Ogg Vorbis and Opus here; the first audio stream of any other file through the ffmpeg program).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using NLayer;
using NVorbis;

namespace MusicStudio.Interop.Audio
{
    internal enum ContentType
    {
        Unknown,
        Wav,
        Mp3,
        Vorbis,
        Opus,
        Flac,
        Ape,
        Mp4,
        Wma,
        Aac
    }

    internal static class AudioFile
    {
        /// <summary>
        /// The format of a file, from its first bytes (an ID3v2 tag in front is skipped).
        /// </summary>
        public static ContentType Detect(string path)
        {
            byte[] head = new byte[64];
            int length;
            long offset = 0;
            using (FileStream stream = File.OpenRead(path))
            {
                length = stream.Read(head, 0, head.Length);
                if (length >= 10 && ascii(head, 0, 3) == "ID3")
                {
                    offset = 10 + (head[6] << 21 | head[7] << 14 | head[8] << 7 | head[9]);
                    stream.Position = offset;
                    length = stream.Read(head, 0, head.Length);
                }
            }
            if (length < 12)
                return ContentType.Unknown;
            if (ascii(head, 0, 4) == "RIFF" && ascii(head, 8, 4) == "WAVE")
                return ContentType.Wav;
            if (ascii(head, 0, 4) == "OggS")
            {
                string page = ascii(head, 0, length);
                if (page.Contains("OpusHead"))
                    return ContentType.Opus;
                return page.Contains("vorbis") ? ContentType.Vorbis : ContentType.Unknown;
            }
            if (ascii(head, 0, 4) == "fLaC")
                return ContentType.Flac;
            if (ascii(head, 0, 4) == "MAC ")
                return ContentType.Ape;
            if (ascii(head, 4, 4) == "ftyp")
                return ContentType.Mp4;
            if (head[0] == 0x30 && head[1] == 0x26 && head[2] == 0xB2 && head[3] == 0x75)
                return ContentType.Wma;
            if (head[0] == 0xFF && (head[1] & 0xE0) == 0xE0)
                return (head[1] & 0x06) == 0 ? ContentType.Aac : ContentType.Mp3;
            return offset > 0 ? ContentType.Mp3 : ContentType.Unknown;
        }

        private static string ascii(byte[] data, int offset, int count)
        {
            return Encoding.ASCII.GetString(data, offset, count);
        }

        /// <summary>
        /// A CD track URI of an emulated drive (<c>TrackNN.cda</c>) is read from the same folder's <c>TrackNN.wav</c>.
        /// </summary>
        public static string ResolveCdTrack(string path)
        {
            if (path.EndsWith(".cda", StringComparison.OrdinalIgnoreCase))
                return path.Substring(0, path.Length - 4) + ".wav";
            return path;
        }

        /// <summary>
        /// A decoder for the file; throws when it cannot be read or its format cannot be decoded. Of a format not
        /// decoded here, ffmpeg writes the first audio stream to a temporary WAV file, deleted with the reader.
        /// </summary>
        public static SampleReader Open(string path)
        {
            path = ResolveCdTrack(path);
            switch (Detect(path))
            {
                case ContentType.Wav:
                    return new WavReader(File.OpenRead(path));
                case ContentType.Mp3:
                    return new Mp3Reader(path);
                case ContentType.Vorbis:
                    return new VorbisFileReader(path);
                case ContentType.Opus:
                    return new OpusReader(File.OpenRead(path));
                default:
                    string wav = Path.GetTempFileName();
                    try
                    {
                        Ffmpeg("-i", path, "-map", "0:a:0", "-f", "wav", wav);
                        return new WavReader(new FileStream(wav, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose));
                    }
                    catch
                    {
                        File.Delete(wav);
                        throw;
                    }
            }
        }

        /// <summary>
        /// Runs the ffmpeg program (output files are overwritten); throws with its messages when it fails.
        /// </summary>
        public static void Ffmpeg(params string[] arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("ffmpeg", "-nostdin -v error -y "
                + string.Join(" ", arguments.Select(a => "\"" + a.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(info))
            {
                string errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidDataException("ffmpeg failed: " + errors.Trim());
            }
        }
    }

    /// <summary>
    /// RIFF/WAVE: PCM 8/16/24/32-bit integer or 32/64-bit float (also in WAVE_FORMAT_EXTENSIBLE).
    /// </summary>
    internal class WavReader : SampleReader
    {
        private readonly Stream stream;
        private readonly int bytesPerSample;
        private readonly bool isFloat;
        private readonly long dataStart;
        private readonly long dataEnd;
        private byte[] raw = new byte[0];

        public WavReader(Stream stream)
        {
            this.stream = stream;
            try
            {
                BinaryReader reader = new BinaryReader(stream);
                stream.Position = 12;
                int format = 0;
                while (true)
                {
                    string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    long size = reader.ReadUInt32();
                    if (id.Length < 4)
                        throw new InvalidDataException("The WAV file has no data.");
                    long next = stream.Position + size + (size & 1);
                    if (id == "fmt ")
                    {
                        format = reader.ReadUInt16();
                        Channels = reader.ReadUInt16();
                        SampleRate = reader.ReadInt32();
                        reader.ReadInt32();
                        reader.ReadUInt16();
                        bytesPerSample = reader.ReadUInt16() / 8;
                        if (format == 0xFFFE && size >= 40)
                        {
                            stream.Position += 8;
                            format = reader.ReadUInt16();
                        }
                    }
                    else if (id == "data")
                    {
                        dataStart = stream.Position;
                        dataEnd = Math.Min(dataStart + size, stream.Length);
                        break;
                    }
                    stream.Position = next;
                }
                isFloat = format == 3;
                if ((format != 1 && !isFloat) || Channels < 1 || SampleRate < 1 || bytesPerSample < 1 || bytesPerSample > 8
                    || (isFloat && bytesPerSample != 4 && bytesPerSample != 8) || (!isFloat && bytesPerSample > 4))
                    throw new InvalidDataException("Unsupported WAV format.");
                Length = (dataEnd - dataStart) / (bytesPerSample * Channels);
                stream.Position = dataStart;
            }
            catch
            {
                stream.Dispose();
                throw;
            }
        }

        public override int Read(float[] buffer, int offset, int count)
        {
            int frameBytes = bytesPerSample * Channels;
            count -= count % Channels;
            int bytes = (int)Math.Min((long)count * bytesPerSample, (dataEnd - stream.Position) / frameBytes * frameBytes);
            if (bytes <= 0)
                return 0;
            if (raw.Length < bytes)
                raw = new byte[bytes];
            int got = 0;
            while (got < bytes)
            {
                int n = stream.Read(raw, got, bytes - got);
                if (n == 0)
                    break;
                got += n;
            }
            int samples = got / bytesPerSample;
            for (int i = 0; i < samples; i++)
                buffer[offset + i] = sample(i * bytesPerSample);
            return samples - samples % Channels;
        }

        private float sample(int p)
        {
            switch (bytesPerSample)
            {
                case 1:
                    return (raw[p] - 128) / 128f;
                case 2:
                    return (short)(raw[p] | raw[p + 1] << 8) / 32768f;
                case 3:
                    return (raw[p] << 8 | raw[p + 1] << 16 | raw[p + 2] << 24) / 2147483648f;
                case 4:
                    return isFloat ? BitConverter.ToSingle(raw, p) : BitConverter.ToInt32(raw, p) / 2147483648f;
                default:
                    return (float)BitConverter.ToDouble(raw, p);
            }
        }

        public override void Skip(long frames)
        {
            stream.Position = Math.Min(dataEnd, stream.Position + frames * bytesPerSample * Channels);
        }

        public override void Dispose()
        {
            stream.Dispose();
        }
    }

    /// <summary>
    /// MPEG audio through NLayer.
    /// </summary>
    internal class Mp3Reader : SampleReader
    {
        private readonly MpegFile file;

        public Mp3Reader(string path)
        {
            file = new MpegFile(path);
            SampleRate = file.SampleRate;
            Channels = file.Channels;
            Length = file.Length / (Channels * sizeof(float));
        }

        public override int Read(float[] buffer, int offset, int count)
        {
            return file.ReadSamples(buffer, offset, count - count % Channels);
        }

        public override void Skip(long frames)
        {
            file.Position = Math.Min(file.Length, file.Position + frames * Channels * sizeof(float));
        }

        public override void Dispose()
        {
            file.Dispose();
        }
    }

    /// <summary>
    /// Ogg Vorbis through NVorbis.
    /// </summary>
    internal class VorbisFileReader : SampleReader
    {
        private readonly VorbisReader reader;

        public VorbisFileReader(string path)
        {
            reader = new VorbisReader(path);
            SampleRate = reader.SampleRate;
            Channels = reader.Channels;
            Length = reader.TotalSamples;
        }

        public override int Read(float[] buffer, int offset, int count)
        {
            return reader.ReadSamples(buffer, offset, count - count % Channels);
        }

        public override void Skip(long frames)
        {
            reader.SamplePosition = Math.Min(Length, reader.SamplePosition + frames);
        }

        public override void Dispose()
        {
            reader.Dispose();
        }
    }
}
