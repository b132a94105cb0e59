/*
 * Expands the track tokens of name patterns (%TRACK%, %ARTIST%, %TITLE%, %TITLE_OR_FILENAME%,
 * %FILENAME%, %ALBUM%, %YEAR%) with the values of one track.
 */
using System.IO;
using System.Linq;

namespace MusicStudio.Classes
{
    public static class FilenameGenerator
    {
        /// <summary>
        /// With bFileNameSafe, characters a file name cannot hold are dropped from every value.
        /// </summary>
        public static string ReplaceTrackValuesInFormatString(MusicTrack track, string format, bool bFileNameSafe)
        {
            string title = track.Title ?? "";
            string[,] tokens =
            {
                { "%TITLE_OR_FILENAME%", title.Length > 0 ? title : track.Filename },
                { "%FILENAME%", track.Filename },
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
