/*
 * Main works in two phases. A Discogs search lists the releases, with the portal, search and
 * result objects in nested using blocks, and only the first cover URL seen is kept. An
 * ImageManager then stores that cover and returns a local URI string. Failures in either phase
 * print PortalManager.LastErrorMessage and return 1; wrong arguments return 2.
 */
using System;

namespace PortalExample
{
    /// <summary>
    /// Searches Discogs for an artist and a title, lists the releases found and saves the first cover into the
    /// cover cache MusicStudio uses. The portal stand-in asks the server named by PORTAL_SERVER.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.WriteLine("usage: PortalExample.exe <artist> [<title>]");
                return 2;
            }

            string cover = null;
            // The as cast yields null if the portal created under that name is not a Discogs
            // instance.
            using (Portal.Discogs.Discogs discogs = Portal.PortalManager.CreatePortalByName("discogs") as Portal.Discogs.Discogs)
            using (Portal.Discogs.Search search = discogs.CreateSearch())
            {
                search.SetArtist(args[0]);
                // Without a title argument, an empty title is set.
                search.SetTitle(args.Length > 1 ? args[1] : "");
                using (Portal.Discogs.SearchResult result = discogs.ExecuteSearch(search))
                {
                    // ExecuteSearch returns null when the search fails.
                    if (result == null)
                    {
                        Console.WriteLine("Search failed: " + Portal.PortalManager.LastErrorMessage);
                        return 1;
                    }
                    for (int i = 0; i < result.Count; i++)
                    {
                        using (Portal.Discogs.SearchResultItem item = result[i])
                        {
                            Console.WriteLine("{0}  {1}", item.Title, item.CoverImage);
                            // ?? keeps the first non-null cover, and later covers are only
                            // printed; the string stays usable after item is disposed.
                            cover = cover ?? item.CoverImage;
                        }
                    }
                }
            }
            if (cover == null)
            {
                Console.WriteLine("No cover found.");
                return 1;
            }

            using (Portal.Discogs.ImageManager images = new Portal.Discogs.ImageManager("PelmerelMusicStudio2023.cover.cache"))
            {
                // Null means the cover could not be stored.
                string local = images.GetImageUriString(cover);
                // The returned string is parsed as a Peru.Uri so that only its Path part is
                // printed.
                Console.WriteLine(local == null ? "Download failed: " + Portal.PortalManager.LastErrorMessage : "Cover saved: " + new Peru.Uri(local).Path);
                // The return sits inside the using, so images is disposed after the exit code is
                // chosen.
                return local == null ? 1 : 0;
            }
        }
    }
}
