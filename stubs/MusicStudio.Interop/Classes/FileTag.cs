// Stand-in for the maker's MusicStudio.Interop library: FileTag, the tags of one file (through TagLibSharp).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MusicStudio.Interop.Audio;
using MusicStudio.Interop.Exceptions;
using TagLib;

namespace MusicStudio.Interop.Classes
{
    /// <summary>
    /// Reads the tags when constructed; the properties are "" when a field is absent; Save writes them back. The
    /// format is taken from the content, so a RIFF/WAVE file written under another name is tagged as WAV.
    /// </summary>
    public class FileTag : IDisposable
    {
        public enum Caps
        {
            TRACK,
            TITLE,
            ALBUM,
            ARTIST,
            ALBUMARTIST,
            GENRE,
            YEAR,
            ARTWORK
        }

        private static readonly string[] extensions = { ".mp3", ".ogg", ".oga", ".opus", ".flac", ".m4a", ".mp4", ".aac", ".wma", ".asf", ".ape", ".wav" };

        private static readonly Dictionary<ContentType, string> mimeTypes = new Dictionary<ContentType, string>
        {
            { ContentType.Wav, "taglib/wav" }, { ContentType.Mp3, "taglib/mp3" }, { ContentType.Vorbis, "taglib/ogg" },
            { ContentType.Opus, "taglib/opus" }, { ContentType.Flac, "taglib/flac" }, { ContentType.Ape, "taglib/ape" },
            { ContentType.Mp4, "taglib/m4a" }, { ContentType.Wma, "taglib/wma" }, { ContentType.Aac, "taglib/aac" }
        };

        private static readonly Dictionary<ContentType, TagTypes> mainTags = new Dictionary<ContentType, TagTypes>
        {
            { ContentType.Wav, TagTypes.Id3v2 }, { ContentType.Mp3, TagTypes.Id3v2 }, { ContentType.Aac, TagTypes.Id3v2 },
            { ContentType.Vorbis, TagTypes.Xiph }, { ContentType.Opus, TagTypes.Xiph }, { ContentType.Flac, TagTypes.Xiph },
            { ContentType.Ape, TagTypes.Ape }, { ContentType.Mp4, TagTypes.Apple }, { ContentType.Wma, TagTypes.Asf }
        };

        private readonly string path;
        private readonly TagLib.File file;

        /// <summary>
        /// Supported by extension (names of files not yet written are passed as well).
        /// </summary>
        public static bool AreSupported(Peru.Uri file)
        {
            return file != null && AreSupported(Peru.Pathes.UriToNativePath(file));
        }

        public static bool AreSupported(string fileName)
        {
            return !string.IsNullOrEmpty(fileName) && extensions.Contains(Path.GetExtension(fileName).ToLowerInvariant());
        }

        public FileTag(Peru.Uri file)
        {
            path = Peru.Pathes.UriToNativePath(file);
            try
            {
                ContentType type = AudioFile.Detect(path);
                if (!mimeTypes.ContainsKey(type))
                    throw new UnsupportedFormatException("Unknown audio format.");
                this.file = TagLib.File.Create(path, mimeTypes[type], ReadStyle.Average);
                this.file.GetTag(mainTags[type], true);
                Tag tag = this.file.Tag;
                Title = tag.Title ?? "";
                Artist = tag.JoinedPerformers ?? "";
                AlbumArtist = tag.JoinedAlbumArtists ?? "";
                Album = tag.Album ?? "";
                Genre = tag.JoinedGenres ?? "";
                Year = tag.Year > 0 ? tag.Year.ToString() : "";
                TrackNumber = tag.Track > 0 ? tag.Track.ToString() : "";
                DiscNumber = tag.Disc > 0 ? tag.Disc.ToString() : "";
                Comment = tag.Comment ?? "";
                Composer = tag.JoinedComposers ?? "";
                Conductor = tag.Conductor ?? "";
                Lyrics = tag.Lyrics ?? "";
                Lyricist = getText("TEXT", "LYRICIST");
                OriginalArtist = getText("TOPE", "ORIGINALARTIST");
                OriginalAlbum = getText("TOAL", "ORIGINALALBUM");
                OriginalYear = getText("TDOR", "ORIGINALYEAR");
                OriginalLyricist = getText("TOLY", "ORIGINALLYRICIST");
                IsCompilation = id3 != null ? id3.IsCompilation : xiph != null && xiph.IsCompilation;
                Covers = tag.Pictures.Select(p => new CoverArtWork(
                    (int)p.Type <= (int)CoverArtWork.Types.PublisherLogotype ? (CoverArtWork.Types)p.Type : CoverArtWork.Types.Other,
                    p.Data.Data)).ToList();
            }
            catch (Exception ex)
            {
                if (this.file != null)
                    this.file.Dispose();
                throw new FileTagException("The tags of '" + path + "' cannot be read.", ex);
            }
        }

        private TagLib.Id3v2.Tag id3
        {
            get { return file.GetTag(TagTypes.Id3v2) as TagLib.Id3v2.Tag; }
        }

        private TagLib.Ogg.XiphComment xiph
        {
            get { return file.GetTag(TagTypes.Xiph) as TagLib.Ogg.XiphComment; }
        }

        /// <summary>
        /// A field only ID3v2 and Xiph comments have.
        /// </summary>
        private string getText(string frame, string field)
        {
            if (id3 != null)
                return id3.GetTextAsString(frame) ?? "";
            if (xiph != null)
                return xiph.GetFirstField(field) ?? "";
            return "";
        }

        private void setText(string frame, string field, string value)
        {
            string[] values = string.IsNullOrEmpty(value) ? new string[0] : new[] { value };
            if (id3 != null)
                id3.SetTextFrame(frame, values);
            else if (xiph != null)
                xiph.SetField(field, values);
        }

        private static string[] list(string value)
        {
            return string.IsNullOrEmpty(value) ? new string[0] : new[] { value };
        }

        private static uint number(string value)
        {
            uint n;
            return uint.TryParse(value, out n) ? n : 0;
        }

        /// <summary>
        /// Every field in every supported format (TagLibSharp writes an ID3v2 chunk into WAV).
        /// </summary>
        public bool canHave(Caps cap)
        {
            return true;
        }

        public string Title { get; set; }
        public string Artist { get; set; }
        public string AlbumArtist { get; set; }
        public string Album { get; set; }
        public string Genre { get; set; }
        public string Year { get; set; }
        public string TrackNumber { get; set; }
        public string DiscNumber { get; set; }
        public string Comment { get; set; }
        public string Composer { get; set; }
        public string Conductor { get; set; }
        public string Lyricist { get; set; }
        public string Lyrics { get; set; }
        public string OriginalArtist { get; set; }
        public string OriginalAlbum { get; set; }
        public string OriginalYear { get; set; }
        public string OriginalLyricist { get; set; }
        public bool IsCompilation { get; set; }

        public List<CoverArtWork> Covers { get; private set; }

        /// <summary>
        /// Writes the fields and the covers (HeadCover as Other; ToBeDeleted left out) to the file.
        /// </summary>
        public void Save()
        {
            try
            {
                Tag tag = file.Tag;
                tag.Title = Title;
                tag.Performers = list(Artist);
                tag.AlbumArtists = list(AlbumArtist);
                tag.Album = Album;
                tag.Genres = list(Genre);
                tag.Year = number(Year);
                tag.Track = number(TrackNumber);
                tag.Disc = number(DiscNumber);
                tag.Comment = Comment;
                tag.Composers = list(Composer);
                tag.Conductor = Conductor;
                tag.Lyrics = Lyrics;
                setText("TEXT", "LYRICIST", Lyricist);
                setText("TOPE", "ORIGINALARTIST", OriginalArtist);
                setText("TOAL", "ORIGINALALBUM", OriginalAlbum);
                setText("TDOR", "ORIGINALYEAR", OriginalYear);
                setText("TOLY", "ORIGINALLYRICIST", OriginalLyricist);
                if (id3 != null)
                    id3.IsCompilation = IsCompilation;
                else if (xiph != null)
                    xiph.IsCompilation = IsCompilation;
                tag.Pictures = Covers.Where(c => c.Type != CoverArtWork.Types.ToBeDeleted && c.ImageData != null).Select(c => new Picture(new ByteVector(c.ImageData))
                {
                    Type = c.Type >= CoverArtWork.Types.Other && c.Type <= CoverArtWork.Types.PublisherLogotype ? (PictureType)c.Type : PictureType.Other,
                    MimeType = c.MimeType
                }).ToArray<IPicture>();
                file.Save();
            }
            catch (Exception ex)
            {
                throw new FileTagException("The tags of '" + path + "' cannot be written.", ex);
            }
        }

        public void Dispose()
        {
            file.Dispose();
        }
    }
}
