// Stand-in for the maker's MusicStudio.Interop library: CoverArtWork, a picture of a track and its role.
namespace MusicStudio.Interop.Classes
{
    public class CoverArtWork
    {
        /// <summary>
        /// The roles of ID3v2 (and TagLib) pictures, by their numbers; NoType lies below and ToBeDeleted above every
        /// real role.
        /// </summary>
        public enum Types
        {
            NoType = -1,
            Other = 0,
            FileIcon = 1,
            FrontCover = 3,
            BackCover = 4,
            LeafletPage = 5,
            Media = 6,
            LeadArtist = 7,
            Artist = 8,
            Conductor = 9,
            Band = 10,
            Composer = 11,
            Lyricist = 12,
            RecordingLocation = 13,
            DuringRecording = 14,
            DuringPerformance = 15,
            ScreenCapture = 16,
            BrightColoredFish = 17,
            Illustration = 18,
            BandLogotype = 19,
            PublisherLogotype = 20,
            HeadCover = 21,
            ToBeDeleted = 22
        }
    }
}
