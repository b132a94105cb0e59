// Stand-in for the maker's Amf2_Mediainfo library: MediaFile, the streams, tags and real format of one media file
// (the format told from the first bytes, the rest read through TagLibSharp).
using System;
using System.IO;
using System.Linq;
using System.Text;
using TagLib;

namespace Amf2_Mediainfo.Interop
{
    /// <summary>
    /// The file is read as what its content is, whatever its extension; content of no known kind has no streams.
    /// Throws when the file cannot be read.
    /// </summary>
    public class MediaFile : IDisposable
    {
        private readonly TagLib.File file;

        public MediaFile(string nativePath)
        {
            string format = detect(nativePath);
            CommonFileExtension = "";
            if (format == null)
                return;
            file = TagLib.File.Create(nativePath, "taglib/" + format, ReadStyle.Average);
            ICodec[] codecs = file.Properties == null ? new ICodec[0] : file.Properties.Codecs.Where(c => c != null).ToArray();
            AudioStreamCount = codecs.Count(c => (c.MediaTypes & MediaTypes.Audio) != 0);
            VideoStreamCount = codecs.Count(c => (c.MediaTypes & MediaTypes.Video) != 0);
            if (VideoStreamCount > 0 && format == "m4a")
                format = "mp4";
            else if (VideoStreamCount > 0 && format == "wma")
                format = "wmv";
            CommonFileExtension = "." + format;
        }

        /// <summary>
        /// The TagLibSharp name of the format from the first bytes (an ID3v2 tag in front is skipped); null when unknown.
        /// </summary>
        private static string detect(string path)
        {
            byte[] head = new byte[64];
            int length;
            bool id3 = false;
            using (FileStream stream = System.IO.File.OpenRead(path))
            {
                length = stream.Read(head, 0, head.Length);
                if (length >= 10 && ascii(head, 0, 3) == "ID3")
                {
                    id3 = true;
                    stream.Position = 10 + (head[6] << 21 | head[7] << 14 | head[8] << 7 | head[9]) + ((head[5] & 0x10) != 0 ? 10 : 0);
                    length = stream.Read(head, 0, head.Length);
                }
            }
            if (length < 12)
                return id3 ? "mp3" : null;
            string text = ascii(head, 0, length);
            if (text.StartsWith("RIFF") && text.Substring(8, 4) == "WAVE")
                return "wav";
            if (text.StartsWith("OggS"))
                return text.Contains("OpusHead") ? "opus" : text.Contains("vorbis") ? "ogg" : null;
            if (text.StartsWith("fLaC"))
                return "flac";
            if (text.StartsWith("MAC "))
                return "ape";
            if (text.Substring(4, 4) == "ftyp")
                return "m4a";
            if (head.Take(8).SequenceEqual(new byte[] { 0x30, 0x26, 0xB2, 0x75, 0x8E, 0x66, 0xCF, 0x11 }))
                return "wma";
            if (head[0] == 0xFF && (head[1] & 0xE0) == 0xE0)
                return (head[1] & 0x06) == 0 ? "aac" : "mp3";
            return id3 ? "mp3" : null;
        }

        private static string ascii(byte[] data, int offset, int count)
        {
            return Encoding.ASCII.GetString(data, offset, count);
        }

        public int AudioStreamCount { get; private set; }

        public int VideoStreamCount { get; private set; }

        /// <summary>
        /// The extension the content has (with dot, lower case); "" when unknown.
        /// </summary>
        public string CommonFileExtension { get; private set; }

        public string TrackName
        {
            get { return file == null ? "" : file.Tag.Title ?? ""; }
        }

        public string ArtistName
        {
            get { return file == null ? "" : file.Tag.JoinedPerformers ?? ""; }
        }

        public string AlbumName
        {
            get { return file == null ? "" : file.Tag.Album ?? ""; }
        }

        public string Genre
        {
            get { return file == null ? "" : file.Tag.JoinedGenres ?? ""; }
        }

        /// <summary>
        /// The track number alone; "" when there is none.
        /// </summary>
        public string TrackPosition
        {
            get { return file == null || file.Tag.Track == 0 ? "" : file.Tag.Track.ToString(); }
        }

        /// <summary>
        /// Seconds.
        /// </summary>
        public double Duration
        {
            get { return file == null || file.Properties == null ? 0 : file.Properties.Duration.TotalSeconds; }
        }

        public void Dispose()
        {
            if (file != null)
                file.Dispose();
        }
    }
}
