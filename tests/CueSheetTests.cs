/*
 * Checks the cue sheet interop: building sheets in memory, saving them into the temp folder,
 * loading them back and reading fields, files, tracks and index times. Round trips cover every
 * settable field; other tests write cue text directly to check how paths, FILE types, REM lines
 * and extra indexes are read, and how insertion and missing files behave. Index times are seconds
 * as doubles, while the sheet text holds minutes, seconds and frames at 75 a second, so fractional
 * times are compared to six decimals.
 */
using System;
using System.IO;
using CueSheet.Interop;
using Xunit;

namespace Tests
{
    public class CueSheetTests : TempFolderTests
    {
        [Fact]
        public void SavedSheetLoadsBackWithAllFields()
        {
            var sheet = new CueSheetFile();
            sheet.Album = "Live Mix";
            sheet.AlbumArtist = "Various";
            sheet.AlbumWriter = "Writers";
            CueSheetFileEntry mix = sheet.AddFile(At("mix.wav"));
            mix.DiscId = "A10B2C03";
            mix.EAN = "0724349433824";
            mix.CdTextFile = "CDTEXT.DAT";
            CueSheetTrack track = mix.AddTrack();
            // A title with non-ASCII characters checks that text survives saving and loading.
            track.Title = "Opening \u00c9t\u00e9";
            track.Performer = "First Band";
            track.Songwriter = "Someone";
            track.Album = "Their Album";
            track.Genre = "Jazz";
            track.Date = "2001";
            track.SourceStartTime = 12.345;
            track.SetIndexTime(0, 0);
            track.SetIndexTime(1, 2);
            var second = new CueSheetTrack();
            second.Title = "Second";
            // 185.2 s is 3 min 5 s and 15 frames (0.2 × 75), turned back into seconds on load.
            second.SetIndexTime(1, 185.2);
            mix.AddTrack(second);
            // Added by a plain path string; it must load back as the same absolute path.
            CueSheetFileEntry bonus = sheet.AddFile(Path.Combine(folder, "bonus.mp3"));
            bonus.DiscId = "B20C3D04";
            bonus.AddTrack().SetIndexTime(1, 0);
            Peru.Uri target = At("mix.cue");
            Assert.True(sheet.Save(target, false));

            var loaded = new CueSheetFile(target);
            Assert.Equal(target.Path, loaded.Uri.Path);
            Assert.Equal(new[] { "Live Mix", "Various", "Writers" }, new[] { loaded.Album, loaded.AlbumArtist, loaded.AlbumWriter });
            Assert.Equal(2, loaded.FileCount);
            CueSheetFileEntry file = loaded.GetFile(0);
            Assert.Equal(Path.Combine(folder, "mix.wav"), file.Uri.Path);
            Assert.Equal(new[] { "A10B2C03", "0724349433824", "CDTEXT.DAT" }, new[] { file.DiscId, file.EAN, file.CdTextFile });
            Assert.Equal(2, file.TrackCount);
            CueSheetTrack first = file.GetTrack(0);
            Assert.Equal(new[] { "Opening \u00c9t\u00e9", "First Band", "Someone", "Their Album", "Jazz", "2001" },
                new[] { first.Title, first.Performer, first.Songwriter, first.Album, first.Genre, first.Date });
            // SourceStartTime must come back exactly, unlike index times, which are compared to
            // six decimals.
            Assert.Equal(12.345, first.SourceStartTime);
            Assert.Equal(2, first.IndexTimeCount);
            Assert.Equal(2, first.GetIndexTime(1));
            Assert.Equal(185.2, file.GetTrack(1).GetIndexTime(1), 6);
            // A track with no performer of its own reads null after loading rather than taking the
            // album artist.
            Assert.Null(file.GetTrack(1).Performer);
            CueSheetFileEntry other = loaded.GetFile(1);
            Assert.Equal(Path.Combine(folder, "bonus.mp3"), other.Uri.Path);
            Assert.Equal("B20C3D04", other.DiscId);
            // An EAN never set loads as null.
            Assert.Null(other.EAN);
            Assert.Equal(1, other.TrackCount);
        }

        [Theory]
        [InlineData(false, "FILE \"{0}/audio/a b.wav\" WAVE", "FILE \"{0}/other.mp3\" MP3")]
        [InlineData(true, "FILE \"../audio/a b.wav\" WAVE", "FILE \"../other.mp3\" MP3")]
        public void SaveWritesFilePathsAbsoluteOrRelative(bool relative, string firstLine, string secondLine)
        {
            Directory.CreateDirectory(Path.Combine(folder, "sheets"));
            var sheet = new CueSheetFile();
            sheet.AddFile(At("audio/a b.wav")).AddTrack().SetIndexTime(1, 0);
            // This file has no tracks and must still get its own FILE line.
            sheet.AddFile(new CueSheetFileEntry(Path.Combine(folder, "other.mp3")));
            Peru.Uri target = At("sheets/album.cue");
            Assert.True(sheet.Save(target, relative));

            string[] lines = File.ReadAllLines(target.Path);
            // Relative paths are taken from the sheet's own folder, so from sheets/ the audio
            // becomes ../audio/a b.wav; the quotes keep the space, and the type follows the
            // extension, WAVE for .wav and MP3 for .mp3.
            Assert.Contains(string.Format(firstLine, folder), lines);
            Assert.Contains(string.Format(secondLine, folder), lines);
            var loaded = new CueSheetFile(target);
            // Either form must load back to the same absolute paths.
            Assert.Equal(Path.Combine(folder, "audio/a b.wav"), loaded.GetFile(0).Uri.Path);
            Assert.Equal(Path.Combine(folder, "other.mp3"), loaded.GetFile(1).Uri.Path);
        }

        [Theory]
        [InlineData(false, 2, 3)]
        [InlineData(true, 3, 2)]
        public void LoadTurnsExtraIndexesIntoTracksOnRequest(bool convert, int tracks, int medleyIndexes)
        {
            // CRLF lines and a backslash in the FILE path; REM GENRE and REM DATE before any file
            // must reach every track, and REM DISCID and CATALOG the file as DiscId and EAN.
            File.WriteAllText(Path.Combine(folder, "live.cue"),
                "REM GENRE Rock\r\nREM DATE 1999\r\nREM DISCID 0A0B0C0D\r\nCATALOG 0724349433824\r\n" +
                "PERFORMER \"The Band\"\r\nTITLE \"Live\"\r\nFILE \"music\\live.wav\" WAVE\r\n" +
                "  TRACK 01 AUDIO\r\n    TITLE \"Intro\"\r\n    INDEX 01 00:00:00\r\n" +
                "  TRACK 02 AUDIO\r\n    TITLE \"Medley\"\r\n    PERFORMER \"Guest\"\r\n" +
                "    INDEX 00 01:10:00\r\n    INDEX 01 01:12:00\r\n    INDEX 02 02:30:15\r\n");
            var sheet = new CueSheetFile();
            Assert.True(sheet.Load(At("live.cue"), convert));

            Assert.Equal("Live", sheet.Album);
            Assert.Equal("The Band", sheet.AlbumArtist);
            CueSheetFileEntry file = sheet.GetFile(0);
            // The backslash path resolves against the sheet's folder as music/live.wav.
            Assert.Equal(Path.Combine(folder, "music/live.wav"), file.Uri.Path);
            Assert.Equal("0A0B0C0D", file.DiscId);
            Assert.Equal("0724349433824", file.EAN);
            Assert.Equal(tracks, file.TrackCount);
            CueSheetTrack medley = file.GetTrack(1);
            Assert.Equal(new[] { "Medley", "Guest", "Rock", "1999" }, new[] { medley.Title, medley.Performer, medley.Genre, medley.Date });
            Assert.Equal(medleyIndexes, medley.IndexTimeCount);
            // INDEX 01 01:12:00 is 60 + 12 = 72 s; INDEX 02 02:30:15 is 120 + 30 + 15/75 = 150.2
            // s.
            Assert.Equal(72, medley.GetIndexTime(1));
            // With convert set, INDEX 02 becomes a new track copying the medley's title and
            // performer with 150.2 as its index 1, leaving the medley with indexes 00 and 01;
            // without it the medley keeps all three.
            if (convert)
            {
                CueSheetTrack part = file.GetTrack(2);
                Assert.Equal(new[] { "Medley", "Guest" }, new[] { part.Title, part.Performer });
                Assert.Equal(150.2, part.GetIndexTime(1), 6);
            }
            else
            {
                Assert.Equal(150.2, medley.GetIndexTime(2), 6);
            }
        }

        [Theory]
        [InlineData(0, 0)]
        [InlineData(1, 1)]
        [InlineData(2, 2)]
        [InlineData(7, 2)]
        [InlineData(-1, 2)]
        public void InsertPutsTracksAndFilesAtTheIndexOrAppends(int index, int position)
        {
            var sheet = new CueSheetFile();
            CueSheetFileEntry file = sheet.AddFile(At("a.wav"));
            sheet.AddFile(At("b.wav"));
            file.AddTrack().Title = "one";
            file.AddTrack().Title = "two";

            // Indexes 0 to 2 insert at that position in the two-item lists; 7 and -1 append,
            // landing at position 2, and the insert still returns true.
            Assert.True(file.InsertTrack(index, new CueSheetTrack { Title = "new" }));
            Assert.True(sheet.InsertFile(index, new CueSheetFileEntry(At("new.wav"))));

            Assert.Equal(3, file.TrackCount);
            Assert.Equal("new", file.GetTrack(position).Title);
            Assert.Equal(3, sheet.FileCount);
            Assert.Equal(Path.Combine(folder, "new.wav"), sheet.GetFile(position).Uri.Path);
        }

        [Fact]
        public void MissingFileLoadsNothingAndKeepsTheSheet()
        {
            Peru.Uri missing = At("missing.cue");
            // Constructing from a missing file gives an empty sheet whose Uri stays null.
            var empty = new CueSheetFile(missing);
            Assert.Equal(0, empty.FileCount);
            Assert.Null(empty.Uri);

            var sheet = new CueSheetFile();
            sheet.AddFile(At("a.wav"));
            // A failed load returns false and keeps the file already added.
            Assert.False(sheet.Load(missing, false));
            Assert.Equal(1, sheet.FileCount);
            // Saving into a folder that does not exist must fail rather than create it.
            Assert.False(sheet.Save(At("no-such-folder/a.cue"), false));
        }
    }
}
