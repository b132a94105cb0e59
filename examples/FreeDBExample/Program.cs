using System;
using System.Collections.Generic;
using FreeDB.Interop;

namespace FreeDBExample
{
    /// <summary>
    /// Builds a disc from a table of contents (start, pregap and frames of each track), prints its CDDB disc id and
    /// query line, and looks it up on the CDDB server named by FREEDB_SERVER, asking on the console when several
    /// entries match.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            string[] toc = args.Length > 0 ? args : "0 0 12345 12345 0 14000 26345 0 9655".Split(' ');
            if (toc.Length % 3 != 0)
            {
                Console.WriteLine("usage: FreeDBExample.exe [<start> <pregap> <frames>]...   (75 frames = 1 s)");
                return 2;
            }

            var disc = new FreeDBDiscInfo();
            for (int i = 0; i < toc.Length; i += 3)
            {
                disc.AddTrack(int.Parse(toc[i]), int.Parse(toc[i + 1]), int.Parse(toc[i + 2]));
            }
            disc.UpdateDiscID();
            Console.WriteLine("Disc id {0:x8}, {1} tracks, {2} s", disc.DiscID, disc.TrackCount, disc.LengthSeconds);
            Console.WriteLine(disc.GetQueryCommandOld());

            using (var retriever = new FreeDBInfoRetriever(disc, "FreeDBExample", "1.0"))
            {
                retriever.OnLogEntry += (level, component, text) => Console.WriteLine("  [{0}] {1}", level, text);
                retriever.OnFoundSeveralDiscs += choose;
                while (!retriever.Work())
                {
                }

                if (retriever.HasError)
                {
                    Console.WriteLine("Lookup failed: " + retriever.ErrorDescription);
                    return 1;
                }

                AudioCDInfo cd = retriever.GetAudioCDInfo();
                Console.WriteLine("{0} - {1} ({2}, {3})", cd.Artist, cd.Title, cd.Date, cd.Genre);
                for (int i = 0; i < cd.TrackCount; i++)
                {
                    AudioTrackInfo track = cd.GetTrack(i);
                    Console.WriteLine("  {0:00} {1} - {2}", i + 1, track.Artist, track.Title);
                }
            }
            return 0;
        }

        // Several entries match the disc id: the user picks one by number (anything else cancels).
        static FreeDBDiscDesc choose(List<FreeDBDiscDesc> found)
        {
            for (int i = 0; i < found.Count; i++)
            {
                Console.WriteLine("{0}) [{1}] {2}", i + 1, found[i].Category, found[i].Title);
            }
            Console.Write("Choose 1-{0}: ", found.Count);
            int choice;
            return int.TryParse(Console.ReadLine(), out choice) && choice >= 1 && choice <= found.Count
                ? found[choice - 1] : null;
        }
    }
}
