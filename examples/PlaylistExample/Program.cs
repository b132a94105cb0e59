// Reads a playlist file, lists its entries and writes it again in the format of the second file's extension.
using System;
using Playlist.Interop;

namespace PlaylistExample
{
    static class Program
    {
        /// <summary>
        /// Returns 1 for wrong arguments and for a failed read or write, and 0 otherwise.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: mono PlaylistExample.exe <playlist> <new playlist (.cue .m3u8 .m3u .pls .wpl .xspf)>");
                return 1;
            }

            // LoadPlaylist's null result is checked inside the using, which is allowed because
            // using skips Dispose for null.
            using (PlaylistFile playlist = PlaylistFactory.LoadPlaylist(Peru.Pathes.NativePathToUri(args[0])))
            {
                if (playlist == null)
                {
                    Console.WriteLine("Cannot read " + args[0]);
                    return 1;
                }

                Console.WriteLine("{0} - {1}", playlist.AlbumArtist, playlist.Album);
                for (int nIndex = 0; nIndex < playlist.ItemCount; nIndex++)
                {
                    // Each item is disposed as soon as its line is printed.
                    using (PlaylistItem item = playlist.GetItem(nIndex))
                    {
                        // Offset and duration print with at most two decimals, e.g. 12.5 as 12.5
                        // and 3.0 as 3.
                        Console.WriteLine("{0,2}. {1} - {2}  {3} (from {4:0.##} s, {5:0.##} s)", nIndex + 1, item.Artist, item.Title,
                            item.Uri, item.SourceStartOffset, item.Duration);
                    }
                }

                // The save runs while the playlist is still open, before the using disposes it.
                if (!PlaylistFactory.SavePlaylist(playlist, Peru.Pathes.NativePathToUri(args[1])))
                {
                    Console.WriteLine("Cannot write " + args[1]);
                    return 1;
                }
            }
            // Reached only after the playlist has been disposed.
            Console.WriteLine("Written: " + args[1]);
            return 0;
        }
    }
}
