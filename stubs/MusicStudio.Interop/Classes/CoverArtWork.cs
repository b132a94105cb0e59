// Stand-in for the maker's MusicStudio.Interop library: CoverArtWork, a picture of a file's tags and its role.
using System.IO;

namespace MusicStudio.Interop.Classes
{
    public class CoverArtWork
    {
        /// <summary>
        /// The ID3v2 picture types (TagLib.PictureType values); HeadCover is stored as Other, ToBeDeleted is a
        /// marker that is never written.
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

        public CoverArtWork(Types type, byte[] imageData)
        {
            Type = type;
            ImageData = imageData;
        }

        public Types Type { get; set; }

        public byte[] ImageData { get; }

        /// <summary>
        /// Told from the bytes: JPEG, PNG, GIF or BMP; "" otherwise.
        /// </summary>
        public string MimeType
        {
            get
            {
                byte[] d = ImageData;
                if (d == null || d.Length < 4)
                    return "";
                if (d[0] == 0xFF && d[1] == 0xD8)
                    return "image/jpeg";
                if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
                    return "image/png";
                if (d[0] == 'G' && d[1] == 'I' && d[2] == 'F')
                    return "image/gif";
                if (d[0] == 'B' && d[1] == 'M')
                    return "image/bmp";
                return "";
            }
        }

        /// <summary>
        /// The bytes of an image file; null if it is missing.
        /// </summary>
        public static byte[] loadImageData(Peru.Uri image)
        {
            string path = Peru.Pathes.UriToNativePath(image);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }
    }
}
