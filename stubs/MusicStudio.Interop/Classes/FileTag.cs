// Stand-in for the maker's MusicStudio.Interop library: FileTag, the tags of a media file.
using System;
using System.Linq;

namespace MusicStudio.Interop.Classes
{
    public class FileTag
    {
        private static readonly string[] taggedExtensions = { ".mp3", ".ogg", ".oga", ".opus", ".flac", ".m4a", ".mp4", ".aac", ".wma", ".asf", ".ape", ".wav" };

        /// <summary>
        /// Whether files of this kind hold tags, judged by the extension (the file may not be written yet).
        /// </summary>
        public static bool AreSupported(Peru.Uri file)
        {
            return file != null && taggedExtensions.Contains(file.FileExtension.ToLowerInvariant());
        }
    }
}
