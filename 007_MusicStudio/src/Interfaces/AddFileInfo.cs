/*
 * One file to add to a track list, with the values a playlist entry may bring along: title, album,
 * artist, and the segment of the file it names (a start offset and duration of 0 mean the whole
 * file).
 */
namespace MusicStudio.Interfaces
{
    public class AddFileInfo
    {
        public AddFileInfo(Peru.Uri file)
        {
            Uri = file;
            OriginalUri = file.ToString();
        }

        public Peru.Uri Uri { get; }

        /// <summary>
        /// The file as it was asked for; the lists of added, failed and refused files hold these.
        /// </summary>
        public string OriginalUri { get; }

        public string Title { get; set; }
        public string Album { get; set; }
        public string Artist { get; set; }
        public double SourceStartOffset { get; set; }
        public double Duration { get; set; }
    }
}
