/*
 * Main runs in a fixed order: ADAV.Init and UpdateDrives, then one pass over the drives that
 * prints each one and keeps the first blank writable disc, then the burn through an
 * AudioCDDiscProject handed to a DiscWriter, and ADAV.Deinit last. Exit codes are 2 for wrong
 * arguments, 1 when no drive qualifies and 0 after a burn.
 */
using System;
using System.IO;
using Adav2.Interop;

namespace Adav2Example
{
    /// <summary>
    /// Lists the drives in $ADAV2_DRIVES with their discs, prints the tracks of each audio CD, and burns two audio
    /// files to the first drive holding a blank writable disc.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: Adav2Example.exe <first.wav> <second.wav>   (drives folder in ADAV2_DRIVES)");
                return 2;
            }

            ADAV.Init(false);
            // The drive list is refreshed before DriveCount and GetDrive are read.
            ADAV.UpdateDrives();
            Drive target = null;
            for (int i = 0; i < ADAV.DriveCount; i++)
            {
                Drive drive = ADAV.GetDrive(i);
                Disc disc = drive.Disc;
                // Disc is null for an empty drive; otherwise the runtime type name of the disc
                // object is printed as its kind.
                Console.WriteLine("{0}: {1}", drive, disc == null ? "no disc" : disc.GetType().Name + " " + Utils.MediumTypeToString(disc.MediumType));
                if (disc is AudioCDDisc cd)
                {
                    // The calls take the 0-based index t, while the printed number is t + 1, so
                    // track 0 shows as 1.
                    for (int t = 0; t < cd.TrackCount; t++)
                        Console.WriteLine("  {0,2}. {1,3} s  start {2,6}  {3}", t + 1, cd.GetLengthSeconds(t), cd.GetStartBlock(t), cd.GetMetaData(t).Title);
                }
                // Only the first qualifying drive is kept; later blank discs are still listed.
                if (target == null && disc is EmptyDisc && disc.IsWritable)
                    target = drive;
            }
            if (target == null)
            {
                Console.WriteLine("No drive holds a blank writable disc.");
                return 1;
            }

            var project = new AudioCDDiscProject();
            // Path.GetFullPath makes a relative argument absolute before it becomes a Uri.
            project.AddTrackFromFile(new Uri(Path.GetFullPath(args[0])), 2.0);
            project.AddTrackFromFile(new Uri(Path.GetFullPath(args[1])), 2.0);
            project.SetDestDisc(target.Disc);
            var writer = new DiscWriter(project);
            writer.ProgressCallback += (action, progress) =>
            {
                // The \r returns to the start of one console line, so each report overwrites the
                // last; progress prints as a whole percent, e.g. 0.5 as 50 %.
                Console.Write("\r{0} {1,4:P0}", action, progress);
                return true;
            };
            writer.Write();
            // Ends the line the progress reports kept overwriting.
            Console.WriteLine();
            target.Reload();
            // The cast throws InvalidCastException if the reloaded disc is not an AudioCDDisc.
            var burned = (AudioCDDisc)target.Disc;
            Console.WriteLine("Burned {0} tracks to {1}", burned.TrackCount, target.Name);
            ADAV.Deinit();
            return 0;
        }
    }
}
