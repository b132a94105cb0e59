/*
 * Expands the track tokens of name patterns (%TRACK%, %ARTIST%, %TITLE%, %TITLE_OR_FILENAME%,
 * %FILENAME%, %ALBUM%, %YEAR%) with the values of one track, and places file names in folders.
 */
using System.IO;
using System.Linq;

namespace MusicStudio.Classes
{
    public static class FilenameGenerator
    {
        /// <summary>
        /// A relative path without extension; '/' or '\' in the pattern separate folders, e.g.
        /// "%ARTIST%/%YEAR%/%ALBUM%/%TRACK% - %TITLE%".
        /// </summary>
        public static string Generate(MusicTrack track, string pattern)
        {
            return ReplaceTrackValuesInFormatString(track, pattern, true);
        }

        /// <summary>
        /// The file in the folder (fileName may hold subfolders); made unique by " (2)", " (3)", ...
        /// before the extension while such a file exists.
        /// </summary>
        public static Peru.Uri GenerateTargetUri(Peru.Uri folder, string fileName, bool bMakeUnique)
        {
            string path = Path.Combine(Peru.Pathes.UriToNativePath(folder), fileName.Replace('\\', '/').TrimStart('/'));
            string extension = Path.GetExtension(path);
            string stem = path.Substring(0, path.Length - extension.Length);
            for (int n = 2; bMakeUnique && File.Exists(path); n++)
                path = stem + " (" + n + ")" + extension;
            return Peru.Pathes.NativePathToUri(path);
        }

        /// <summary>
        /// With bFileNameSafe, characters a file name cannot hold are dropped from every value.
        /// </summary>
        public static string ReplaceTrackValuesInFormatString(MusicTrack track, string format, bool bFileNameSafe)
        {
            string title = track.Title ?? "";
            // The name of the source file without its extension: the pattern gives the name, the
            // caller adds the extension of the output.
            string name = Path.GetFileNameWithoutExtension(track.Filename ?? "");
            string[,] tokens =
            {
                { "%TITLE_OR_FILENAME%", title.Length > 0 ? title : name },
                { "%FILENAME%", name },
                { "%TRACK%", track.TrackNumber },
                { "%ARTIST%", track.DisplayArtist },
                { "%TITLE%", title },
                { "%ALBUM%", track.Album },
                { "%YEAR%", track.Year }
            };
            for (int i = 0; i < tokens.GetLength(0); i++)
            {
                string value = tokens[i, 1] ?? "";
                if (bFileNameSafe)
                    value = new string(value.Where(c => !Path.GetInvalidFileNameChars().Contains(c)).ToArray());
                format = format.Replace(tokens[i, 0], value);
            }
            return format;
        }
    }
}
