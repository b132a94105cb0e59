/*
 * The genre list of the tag dialogs: the standard ID3v1 genres, then the genres the user added,
 * which are kept in the value store between runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MusicStudio.Classes
{
    public static class GenreListHelper
    {
        /// <summary>
        /// The user's genres, one per line.
        /// </summary>
        private const string Registry_UserGenres = "UserGenres";

        public static List<string> GetGenres()
        {
            List<string> genres = new List<string>(TagLib.Genres.Audio);
            string sUserGenres = AppInfo.ValueStore?.LoadString(Registry_UserGenres, "") ?? "";
            genres.AddRange(sUserGenres.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Except(genres));
            return genres;
        }

        /// <summary>
        /// Stores the genres that are not standard ones; needs the value store still open.
        /// </summary>
        public static void StoreGenreList(ObservableCollection<string> genres)
        {
            AppInfo.ValueStore?.StoreString(Registry_UserGenres, string.Join("\n", genres.Except(TagLib.Genres.Audio)));
        }
    }
}
