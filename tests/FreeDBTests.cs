/*
 * Runs the FreeDB interop against a local WebServices.Server answering from the data folder beside
 * the test binaries, with FREEDB_SERVER pointing at its cddb.cgi path. Disc infos are built from
 * start, pregap and frame triples, and retrievers are stepped with Work or WorkAll until finished
 * while their log entries are collected. Expected IDs follow the CDDB rule: a digit-sum checksum
 * of each track's start second, then the length in seconds, then the track count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FreeDB.Interop;
using Xunit;

namespace Tests
{
    // FREEDB_SERVER is process-wide: every test class that sets it belongs to this collection.
    [CollectionDefinition("FREEDB_SERVER")]
    public class FreeDBServerCollection
    {
    }

    [Collection("FREEDB_SERVER")]
    public class FreeDBTests : IDisposable
    {
        /// <summary>
        /// Adding the 150-frame lead-in gives offsets 150, 15300, 31725 and 43875 and an end at
        /// (43725 + 18450 + 150) / 75 = 831 s; ID 23033d04 is 2 + 6 + 9 + 18 = 35 = 0x23 from
        /// seconds 2, 204, 423 and 585, then 831 - 2 = 829 = 0x33d, then 4 tracks.
        /// </summary>
        private const string Compilation = "0 0 15000 15150 150 16275 31575 150 12000 43725 150 18450";
        /// <summary>
        /// Three tracks ending at 36150 / 75 = 482 s; the server must offer two entries for their
        /// ID 1a01e003.
        /// </summary>
        private const string TwoEntries = "0 0 12345 12345 0 14000 26345 0 9655";
        /// <summary>
        /// Two tracks whose ID 0b010a02 has no entry in the served data.
        /// </summary>
        private const string Unknown = "0 0 10000 10000 0 10000";

        private static readonly string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own server on a free port.
        /// </summary>
        private readonly WebServices.Server server = new WebServices.Server(data);
        private readonly List<string> log = new List<string>();

        public FreeDBTests()
        {
            Environment.SetEnvironmentVariable("FREEDB_SERVER", server.BaseUrl + "~cddb/cddb.cgi");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("FREEDB_SERVER", null);
            server.Dispose();
        }

        // toc: start, pregap and frames of each track, as the rip page reads them from the disc
        private static FreeDBDiscInfo disc(string toc, bool hiddenTrack = false)
        {
            FreeDBDiscInfo info = new FreeDBDiscInfo();
            int[] n = toc.Split(' ').Select(int.Parse).ToArray();
            for (int i = 0; i < n.Length; i += 3)
                info.AddTrack(n[i], n[i + 1], n[i + 2]);
            info.HasHiddenTrackInPreGap = hiddenTrack;
            info.UpdateDiscID();
            return info;
        }

        private FreeDBInfoRetriever lookup(string toc, FreeDBInfoRetriever.OnFoundSeveralDiscsHandler choose = null,
            bool workAll = false, bool autoSelect = false)
        {
            FreeDBInfoRetriever retriever = new FreeDBInfoRetriever(disc(toc), "MusicStudioTests", "1.0");
            retriever.OnLogEntry += (level, component, text) => log.Add(level + " " + text);
            if (choose != null)
                retriever.OnFoundSeveralDiscs += choose;
            retriever.DoAutoSelectResultIfPossible = autoSelect;
            // WorkAll must finish in one call, while Work is repeated until it returns true;
            // either way IsFinished must hold.
            if (workAll)
                Assert.True(retriever.WorkAll());
            else
                while (!retriever.Work()) { }
            Assert.True(retriever.IsFinished);
            return retriever;
        }

        /// <summary>
        /// With the hidden track, the old query keeps offset 3000 + 150 = 3150 and the extended one
        /// gives 150; the ID uses 3150: seconds 42 and 242 give 6 + 8 = 14 = 0x0e, and 402 - 42 =
        /// 360 = 0x168.
        /// </summary>
        [Theory]
        [InlineData(Compilation, false, "cddb query 23033d04 4 150 15300 31725 43875 831", "cddb query 23033d04 4 150 15300 31725 43875 831")]
        [InlineData("3000 3000 15000 18000 0 12000", true, "cddb query 0e016802 2 3150 18150 402", "cddb query 0e016802 2 150 18150 402")]
        public void DiscIdAndQueryLinesFollowTheTracksAndSurviveSaving(string toc, bool hiddenTrack, string queryOld, string queryEx)
        {
            FreeDBDiscInfo info = disc(toc, hiddenTrack);
            Assert.Equal(queryOld.Split(' ')[2], info.DiscID.ToString("x8"));
            Assert.Equal(queryOld, info.GetQueryCommandOld());
            Assert.Equal(queryEx, info.GetQueryCommandEx());

            // Pretty JSON is read back and compared compactly; an info rebuilt from the two query
            // lines must give the same extended query and length.
            FreeDBDiscInfo fromJson = FreeDBDiscInfo.createFromJson(info.ToJsonString(true));
            Assert.Equal(info.ToJsonString(false), fromJson.ToJsonString(false));
            FreeDBDiscInfo fromQuery = new FreeDBDiscInfo(queryOld, queryEx);
            Assert.Equal(queryEx, fromQuery.GetQueryCommandEx());
            Assert.Equal(info.LengthSeconds, fromQuery.LengthSeconds);
        }

        [Fact]
        public void BadJsonGivesNoDiscInfo()
        {
            // Malformed JSON gives null rather than throwing.
            Assert.Null(FreeDBDiscInfo.createFromJson("{\"discId\": 1, \"tracks\": [{\"start\": }]}"));
        }

        [Fact]
        public void OneMatchIsReadIntoAlbumAndTrackTags()
        {
            using (FreeDBInfoRetriever retriever = lookup(Compilation))
            {
                Assert.False(retriever.HasError);
                AudioCDInfo cd = retriever.GetAudioCDInfo();
                Assert.Equal(new[] { "Various", "Harbour Lights", "2019", "Compilation" }, new[] { cd.Artist, cd.Title, cd.Date, cd.Genre });
                Assert.Equal(4, cd.TrackCount);
                Assert.Equal("Mira Sol / Low Tide", cd.GetTrack(0).Artist + " / " + cd.GetTrack(0).Title);
                Assert.Equal("Various / Salt and Rope", cd.GetTrack(2).Artist + " / " + cd.GetTrack(2).Title);
                Assert.Contains(log, l => l.Contains("23033d04"));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SeveralMatchesLetTheUserChoose(bool workAll)
        {
            List<string> offered = null;
            using (FreeDBInfoRetriever retriever = lookup(TwoEntries, found =>
            {
                offered = found.Select(d => d.Category + " " + d.DiscID.ToString("x8") + " " + d.Title).ToList();
                // The handler sees every match and returns the one to use; the genre then comes
                // from the entry, Folk, not from its category.
                return found.First(d => d.Category == "folk");
            }, workAll))
            {
                Assert.Equal(new[] { "country 1a01e003 Dale Morrow / Dust Road", "folk 1a01e003 Anna Reed / Paper Boats" }, offered);
                AudioCDInfo cd = retriever.GetAudioCDInfo();
                Assert.Equal(new[] { "Anna Reed", "Paper Boats", "Folk" }, new[] { cd.Artist, cd.Title, cd.Genre });
            }
        }

        [Fact]
        public void NoChoiceAmongSeveralMatchesCancels()
        {
            // A handler that chooses nothing ends the lookup with an error and no disc info.
            using (FreeDBInfoRetriever retriever = lookup(TwoEntries, found => null))
            {
                Assert.True(retriever.HasError);
                Assert.Null(retriever.GetAudioCDInfo());
            }
        }

        [Fact]
        public void AutoSelectTakesTheFirstMatchWithItsCategoryAsGenre()
        {
            // With auto-select the throwing handler must not be called; the first match is taken
            // and its category, country, becomes the genre.
            using (FreeDBInfoRetriever retriever = lookup(TwoEntries, found => throw new InvalidOperationException(), autoSelect: true))
            {
                AudioCDInfo cd = retriever.GetAudioCDInfo();
                Assert.Equal(new[] { "Dale Morrow", "Dust Road", "country" }, new[] { cd.Artist, cd.Title, cd.Genre });
            }
        }

        [Theory]
        [InlineData("served", "202 No match for disc ID 0b010a02.")]
        [InlineData("stopped", "cannot connect")]
        [InlineData("unset", "no CDDB server configured")]
        public void FailedLookupFinishesWithTheReason(string server, string reason)
        {
            // stopped disposes the server so the connection fails; unset clears FREEDB_SERVER;
            // served reaches the server, which has no entry for 0b010a02.
            if (server == "stopped")
                this.server.Dispose();
            if (server == "unset")
                Environment.SetEnvironmentVariable("FREEDB_SERVER", null);
            using (FreeDBInfoRetriever retriever = lookup(Unknown))
            {
                Assert.True(retriever.HasError);
                Assert.Contains(reason, retriever.ErrorDescription);
                Assert.Null(retriever.GetAudioCDInfo());
                Assert.Contains(log, l => l.StartsWith("LOGLEVEL_ERROR") && l.Contains(reason));
            }
        }
    }
}
