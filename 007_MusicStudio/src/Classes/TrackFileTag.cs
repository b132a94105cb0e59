/*
 * Reads and writes the tags of one file for a MusicTrack through the engine's FileTag. The file is
 * opened on first use and released by Dispose. Load fills the track's tag fields (and, on request,
 * its covers, one per picture type) and leaves the track unchanged in the sense of
 * FileTagsChanged; Store writes the same fields (and the usable covers) into the file.
 */
using System;
using System.IO;
using System.Linq;
using MusicStudio.Interop.Classes;
using MusicStudio.Interop.Exceptions;

namespace MusicStudio.Classes
{
    public class TrackFileTag : IDisposable
    {
        private readonly MusicTrack m_track;
        private readonly Peru.Uri m_file;
        private FileTag m_tag;

        public TrackFileTag(MusicTrack track, Peru.Uri file)
        {
            m_track = track;
            m_file = file;
        }

        /// <summary>
        /// Throws FileTagException when the tags cannot be read.
        /// </summary>
        private FileTag tag
        {
            get
            {
                if (m_tag == null)
                    m_tag = new FileTag(m_file);
                return m_tag;
            }
        }

        /// <summary>
        /// With bLoadCovers the track's covers are replaced by the file's pictures. Throws
        /// FileTagException when the tags cannot be read.
        /// </summary>
        public void Load(bool bLoadCovers)
        {
            FileTag fileTag = tag;
            m_track.TrackNumber = fileTag.TrackNumber;
            m_track.Title = fileTag.Title;
            m_track.Artist = fileTag.Artist;
            m_track.Album = fileTag.Album;
            m_track.AlbumArtist = fileTag.AlbumArtist;
            m_track.Genre = fileTag.Genre;
            m_track.Year = fileTag.Year;
            m_track.Comment = fileTag.Comment;
            m_track.DiscNumber = fileTag.DiscNumber;
            m_track.Composer = fileTag.Composer;
            m_track.Conductor = fileTag.Conductor;
            m_track.Lyricist = fileTag.Lyricist;
            m_track.Lyrics = fileTag.Lyrics;
            m_track.OriginalArtist = fileTag.OriginalArtist;
            m_track.OriginalAlbum = fileTag.OriginalAlbum;
            m_track.OriginalYear = fileTag.OriginalYear;
            m_track.OriginalLyricist = fileTag.OriginalLyricist;
            m_track.IsCompilation = fileTag.IsCompilation;
            if (bLoadCovers)
            {
                m_track.CoverArts.Clear();
                foreach (CoverArtWork picture in fileTag.Covers.Where(picture => !m_track.CoverArts.ContainsKey(picture.Type)))
                    m_track.CoverArts.Add(picture.Type, new TrackCoverArtWork(picture));
                m_track.FireFrontCoverChanged();
                m_track.FireCurrentCoverChanged(true);
            }
            m_track.FileTagsChanged = false;
        }

        /// <summary>
        /// With bStoreCovers the file's pictures are replaced by the track's usable covers. Throws
        /// FileNotFoundException for a missing file, UnauthorizedAccessException when it may not be
        /// written, FileTagException otherwise.
        /// </summary>
        public void Store(bool bStoreCovers)
        {
            if (!Peru.System.FileExists(m_file))
                throw new FileNotFoundException("The file is missing.", Peru.Pathes.UriToNativePath(m_file));
            FileTag fileTag = tag;
            fileTag.TrackNumber = m_track.TrackNumber ?? "";
            fileTag.Title = m_track.Title ?? "";
            fileTag.Artist = m_track.Artist ?? "";
            fileTag.Album = m_track.Album ?? "";
            fileTag.AlbumArtist = m_track.AlbumArtist ?? "";
            fileTag.Genre = m_track.Genre ?? "";
            fileTag.Year = m_track.Year ?? "";
            fileTag.Comment = m_track.Comment ?? "";
            fileTag.DiscNumber = m_track.DiscNumber ?? "";
            fileTag.Composer = m_track.Composer ?? "";
            fileTag.Conductor = m_track.Conductor ?? "";
            fileTag.Lyricist = m_track.Lyricist ?? "";
            fileTag.Lyrics = m_track.Lyrics ?? "";
            fileTag.OriginalArtist = m_track.OriginalArtist ?? "";
            fileTag.OriginalAlbum = m_track.OriginalAlbum ?? "";
            fileTag.OriginalYear = m_track.OriginalYear ?? "";
            fileTag.OriginalLyricist = m_track.OriginalLyricist ?? "";
            fileTag.IsCompilation = m_track.IsCompilation;
            if (bStoreCovers)
            {
                fileTag.Covers.Clear();
                foreach (var cover in m_track.CoverArts.Where(cover => cover.Key != CoverArtWork.Types.NoType && cover.Key != CoverArtWork.Types.ToBeDeleted
                                                                        && cover.Value != null && cover.Value.IsOk))
                    fileTag.Covers.Add(cover.Value.ToCoverArtWork(cover.Key));
            }
            try
            {
                fileTag.Save();
            }
            catch (FileTagException e) when (e.InnerException is UnauthorizedAccessException)
            {
                throw new UnauthorizedAccessException(e.Message, e);
            }
            m_track.FileTagsChanged = false;
        }

        /// <summary>
        /// Whether the file's tag format holds the field. A file whose tags cannot be read (not
        /// written yet, or a CD track) keeps every field on the track, so all are allowed.
        /// </summary>
        public bool canHave(FileTag.Caps cap)
        {
            try
            {
                return tag.canHave(cap);
            }
            catch (FileTagException)
            {
                return true;
            }
        }

        public void Dispose()
        {
            m_tag?.Dispose();
            m_tag = null;
        }
    }
}
