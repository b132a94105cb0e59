/*
 * Main loads the sheet named in args[0] and walks its files and each file's tracks, printing one
 * line per track. It then saves the sheet under args[1]. Both paths are made absolute before being
 * wrapped in Peru.Uri. Exit codes are 2 for wrong arguments, 1 when loading or saving fails, and 0
 * otherwise.
 */
using System;
using System.IO;
using CueSheet.Interop;

namespace CueSheetExample
{
    /// <summary>
    /// Loads a cue sheet, prints its files and tracks, and saves it with paths relative to the new sheet.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: CueSheetExample.exe <sheet.cue> <copy.cue>");
                return 2;
            }

            var sheet = new CueSheetFile();
            if (!sheet.Load(new Peru.Uri(Path.GetFullPath(args[0])), false))
            {
                Console.WriteLine("Cannot read " + args[0]);
                return 1;
            }

            Console.WriteLine("{0} - {1}", sheet.AlbumArtist, sheet.Album);
            // Counts tracks across all files, so the first track of the second file continues
            // after the last track of the first.
            int number = 0;
            for (int i = 0; i < sheet.FileCount; i++)
            {
                CueSheetFileEntry file = sheet.GetFile(i);
                // A file entry without a Uri prints an empty name.
                Console.WriteLine("FILE {0}", file.Uri == null ? "" : file.Uri.Path);
                for (int j = 0; j < file.TrackCount; j++)
                {
                    CueSheetTrack track = file.GetTrack(j);
                    // A negative index 1 time is clamped to 0, e.g. -1 prints 00:00.00.
                    TimeSpan start = TimeSpan.FromSeconds(Math.Max(0, track.GetIndexTime(1)));
                    // The track's own performer is printed; when it is null, the album artist is
                    // printed instead.
                    Console.WriteLine("  {0:00} {1:mm\\:ss\\.ff} {2} - {3}", ++number, start, track.Performer ?? sheet.AlbumArtist, track.Title);
                }
            }

            if (!sheet.Save(new Peru.Uri(Path.GetFullPath(args[1])), true))
            {
                Console.WriteLine("Cannot write " + args[1]);
                return 1;
            }
            Console.WriteLine("Saved " + args[1]);
            return 0;
        }
    }
}
