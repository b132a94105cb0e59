/*
 * The genre list of the tag dialogs: the standard ID3v1 genres, then the genres the user added
 * (typed in or found by a CD lookup, deletable again), which are kept in the value store between
 * runs.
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
        /// A typed genre joins the list (trimmed; empty text and known genres change nothing).
        /// </summary>
        public static void AddGenreIfNotInList(string genre)
        {
            genre = genre?.Trim();
            if (!string.IsNullOrEmpty(genre) && !AppInfo.GenreList.Contains(genre))
                AppInfo.GenreList.Add(genre);
        }

        /// <summary>
        /// Removes a genre the user added; the standard genres stay.
        /// </summary>
        public static void DeleteGenreIfUserDefined(string genre)
        {
            if (!TagLib.Genres.Audio.Contains(genre))
                AppInfo.GenreList.Remove(genre);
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
