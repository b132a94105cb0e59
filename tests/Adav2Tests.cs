/*
 * Tests the Adav2 interop layer against drives made of plain folders: each test builds drive
 * folders under its temp folder, points ADAV2_DRIVES at them, then starts the library and checks
 * what it reports or writes back into those folders. A drive folder's medium file gives the medium
 * type, its TrackNN.wav files are the audio tracks, and toc, cdtext, label and data entries add
 * the rest. Every test makes its drives before calling Start, and Dispose shuts the library down
 * so the next test starts afresh. Burns, erases and refusals are checked through ADAVException
 * error codes and by reloading the drive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Adav2.Interop;
using Xunit;

namespace Tests
{
    public class Adav2Tests : TempFolderTests
    {
        /// <summary>
        /// Folder whose subfolders are the drives; the first test names them with a- and b-
        /// prefixes and expects Start to list them in that order.
        /// </summary>
        private readonly string drives;

        public Adav2Tests()
        {
            drives = Path.Combine(folder, "drives");
            Directory.CreateDirectory(drives);
            // ADAV2_DRIVES is process-wide, so each test object sets it to its own folder before
            // any Start.
            Environment.SetEnvironmentVariable("ADAV2_DRIVES", drives);
        }

        public override void Dispose()
        {
            // Runs after every test, whether or not it called Start, so the next test's Init reads
            // its own drives folder; StartsAgainAfterDeinitAndSeesNewDrives shows that a later
            // Start lists the drives again.
            ADAV.Deinit();
            Environment.SetEnvironmentVariable("ADAV2_DRIVES", null);
            base.Dispose();
        }

        // 44.1 kHz 16-bit stereo PCM; audio past 10 s is left as silence (a sparse file).
        private static string WriteWav(string path, double seconds)
        {
            // Four data bytes per sample frame (two channels of two bytes) and the frame count is
            // truncated, so 0.5 s gives 22050 frames and 88200 bytes, and 0.1 s gives 4410 frames
            // and 17640 bytes.
            long bytes = (long)(seconds * 44100) * 4;
            using (var w = new BinaryWriter(File.Create(path)))
            {
                // A 44-byte header: the RIFF size counts all that follows its own field (36 header
                // bytes plus the data), then a 16-byte fmt chunk with format 1, two channels, the
                // rate, 176400 bytes a second, 4-byte blocks and 16 bits.
                w.Write("RIFF".ToCharArray());
                w.Write((uint)(36 + bytes));
                w.Write("WAVEfmt ".ToCharArray());
                w.Write(16);
                w.Write((short)1);
                w.Write((short)2);
                w.Write(44100);
                w.Write(44100 * 4);
                w.Write((short)4);
                w.Write((short)16);
                w.Write("data".ToCharArray());
                w.Write((uint)bytes);
                // At most 44100 * 40 = 1,764,000 bytes are written; the pattern shifts with the
                // path length, so files at paths of different lengths hold different bytes.
                for (long i = 0; i < Math.Min(bytes, 44100 * 40); i++)
                    w.Write((byte)(i * 7 + path.Length));
                // Setting the length last makes the data chunk as long as the header says even
                // when only its first 10 s were written.
                w.BaseStream.SetLength(44 + bytes);
            }
            return path;
        }

        private string Wav(string name, double seconds)
        {
            return WriteWav(Path.Combine(folder, name), seconds);
        }

        // A drive folder; medium null = no disc; one TrackNN.wav per length in seconds.
        private string MakeDrive(string name, string medium, params double[] tracks)
        {
            // Returns the full path, which the first test expects back as Drive.Path.
            string drive = Directory.CreateDirectory(Path.Combine(drives, name)).FullName;
            if (medium != null)
                File.WriteAllText(Path.Combine(drive, "medium"), medium + "\n");
            for (int i = 0; i < tracks.Length; i++)
                WriteWav(Path.Combine(drive, $"Track{i + 1:00}.wav"), tracks[i]);
            return drive;
        }

        private static Drive[] Start()
        {
            ADAV.Init(false);
            ADAV.UpdateDrives();
            // Drives are read by index after UpdateDrives, so the array follows the library's
            // drive order.
            return Enumerable.Range(0, ADAV.DriveCount).Select(ADAV.GetDrive).ToArray();
        }

        private AudioCDDiscProject AudioProject(Disc dest, params double[] seconds)
        {
            var project = new AudioCDDiscProject();
            for (int i = 0; i < seconds.Length; i++)
                project.AddTrackFromFile(new Uri(Wav($"source{i}.wav", seconds[i])), 2.0);
            project.SetDestDisc(dest);
            return project;
        }

        private static long[][] Toc(AudioCDDisc cd)
        {
            var tracks = Enumerable.Range(0, cd.TrackCount);
            // Three parallel arrays indexed by track: start blocks, length blocks and pregaps.
            return new[] { tracks.Select(cd.GetStartBlock).ToArray(), tracks.Select(cd.GetLengthBlocks).ToArray(), tracks.Select(cd.GetPregap).ToArray() };
        }

        [Fact]
        public void ListsDrivesAndReadsAnAudioCdsTableOfContentsAndCdText()
        {
            string audio = MakeDrive("a-audio", "CD_ROM", 1.0, 0.5, 2.0);
            File.WriteAllText(Path.Combine(audio, "toc"), "02 150\n");
            // Each cdtext line is track number, field and value separated by tabs; 00 is the
            // album, and 01 and 03 map to track indexes 0 and 2, leaving index 1 without a title.
            File.WriteAllText(Path.Combine(audio, "cdtext"), "00\tTITLE\tAlbum\n01\tTITLE\tFirst Song\n01\tPERFORMER\tThe Band\n03\tTITLE\tLast\n");
            MakeDrive("b-burner", "CD_R");

            Drive[] found = Start();

            Assert.Equal(new[] { "a-audio", "b-burner" }, found.Select(d => d.Name));
            Assert.Equal(audio, found[0].Path);
            Assert.Equal(new Peru.Uri(audio + "/").ToString(), found[0].URI.ToString());
            AudioCDDisc cd = Assert.IsType<AudioCDDisc>(found[0].Disc);
            Assert.Equal(Types.MediumType.CD_ROM, cd.MediumType);
            Assert.False(cd.IsWritable);
            Assert.Equal(new[] { new long[] { 0, 225, 263 }, new long[] { 75, 38, 150 }, new long[] { 0, 150, 0 } }, Toc(cd));
            Assert.Equal(2, cd.GetLengthSeconds(2));
            AudioCDTrackMetaData first = cd.GetMetaData(0);
            // A field the cdtext file never sets is an empty string in the metadata object, while
            // the single-field getter gives null for a track with no entry.
            Assert.Equal(new[] { "First Song", "The Band", "" }, new[] { first.Title, first.Performer, first.Composer });
            Assert.Null(cd.GetMetaData(1, AudioCDDisc.MetaDataFields.TITLE));
            Assert.Equal("Last", cd.GetMetaData(2, AudioCDDisc.MetaDataFields.TITLE));
            Disc blank = Assert.IsType<EmptyDisc>(found[1].Disc);
            Assert.True(blank.IsWritable);
            Assert.Equal(737280000, blank.CapacityBytes);
            Assert.Equal(new double[] { 4, 8, 16, 24, 48 }, blank.GetWriteSpeeds(Types.DriveSpeedUnits.XSPEED));
        }

        [Fact]
        public void DriveWithoutDiscOrWithOpenTrayHasNoDisc()
        {
            MakeDrive("a-empty", null);
            MakeDrive("b-burner", "CD_R");
            Drive[] found = Start();
            Assert.False(found[0].HasDisc);
            Assert.Null(found[0].Disc);

            // The Disc object is taken before the tray opens, so the write below targets a disc
            // the drive no longer holds and must fail with NODISCINDRIVE.
            Disc taken = found[1].Disc;
            found[1].Open();
            found[1].Reload();
            Assert.False(found[1].HasDisc);
            var e = Assert.Throws<ADAVException>(() => new DiscWriter(AudioProject(taken, 0.5)).Write());
            Assert.Equal(Types.Results.NODISCINDRIVE, e.ErrorCode);
        }

        [Fact]
        public void BurnsAnAudioCdThatReadsBack()
        {
            MakeDrive("burner", "CD_R");
            Drive drive = Start()[0];
            AudioCDDiscProject project = AudioProject(drive.Disc, 1.0, 0.5);
            project.WriteMode = Types.WriteModes.ADAV_WRITEMODE_DAO;
            project.SetWriteSpeed(16, Types.DriveSpeedUnits.XSPEED);
            var writer = new DiscWriter(project);
            var progress = new List<Tuple<Types.Actions, double>>();
            // Returning true lets the writer go on; every report is kept so the asserts can check
            // the last values.
            writer.ProgressCallback += (action, value) => { progress.Add(Tuple.Create(action, value)); return true; };

            writer.Write();
            writer.Verify();

            // Write must end its own reports at 1.0, and verification must report after it, since
            // the very last report is the verify's 1.0.
            Assert.Equal(Tuple.Create(Types.Actions.PROJECTWRITE, 1.0), progress.Last(p => p.Item1 == Types.Actions.PROJECTWRITE));
            Assert.Equal(Tuple.Create(Types.Actions.PROJECTVERIFYWRITE, 1.0), progress.Last());
            drive.Reload();
            AudioCDDisc cd = Assert.IsType<AudioCDDisc>(drive.Disc);
            // The burnt 1.0 and 0.5 s tracks read back as 75 and 38 blocks, and the second carries
            // a 150-block pregap and starts at 225 although this drive folder has no toc file.
            Assert.Equal(new[] { new long[] { 0, 225 }, new long[] { 75, 38 }, new long[] { 0, 150 } }, Toc(cd));
            Assert.False(cd.IsWritable);
        }

        [Fact]
        public void BurnsADataDiscWithFoldersLabelAndVideoTs()
        {
            MakeDrive("dvd", "DVD_PLUS_RW");
            Drive drive = Start()[0];
            string video = Directory.CreateDirectory(Path.Combine(folder, "movie", "VIDEO_TS")).FullName;
            File.WriteAllText(Path.Combine(video, "VIDEO_TS.IFO"), "DVDVIDEO-VMG");
            string song = Wav("song.wav", 0.1);
            var project = new DataDiscProject();
            project.VirtualDisc.Title = "HOLIDAY";
            project.UDFVersion = Types.ADAVUDFVersions.ADAV_UDF_250;
            project.VirtualDisc.RootFolder.CreateFolder("music").AddFile(song, "first.wav");
            project.PrepareVideoTSFolder(video);
            project.SetDestDisc(drive.Disc);
            var writer = new DiscWriter(project);

            writer.Write();
            writer.Verify();

            drive.Reload();
            DataDisc disc = Assert.IsType<DataDisc>(drive.Disc);
            Assert.Equal("HOLIDAY", disc.Title);
            // Written files land under the drive folder's data subfolder, keeping the folder they
            // had in the project.
            Assert.Equal(File.ReadAllBytes(song), File.ReadAllBytes(Path.Combine(drive.Path, "data", "music", "first.wav")));
            Assert.Equal("DVDVIDEO-VMG", File.ReadAllText(Path.Combine(drive.Path, "data", "VIDEO_TS", "VIDEO_TS.IFO")));
            // The payload is the WAV (44 header bytes plus 17640 data bytes for 0.1 s) and the
            // 12-byte IFO text, rounded up to 2048-byte blocks: (17684 + 12 + 2047) / 2048 = 9.
            Assert.Equal((new FileInfo(song).Length + 12 + 2047) / 2048, disc.GetLengthBlocks());
            // The DVD+RW stays writable after the burn, unlike the CD-R in the audio burn test.
            Assert.True(disc.IsWritable);
        }

        [Fact]
        public void ErasesARewritableDisc()
        {
            string rw = MakeDrive("rw", "CD_RW closed", 0.5);
            Directory.CreateDirectory(Path.Combine(rw, "data"));
            File.WriteAllText(Path.Combine(rw, "label"), "OLD\n");
            Drive drive = Start()[0];
            // A closed CD-RW with an audio track and a data folder must read as mixed mode before
            // erasing.
            Assert.IsType<MixedModeDisc>(drive.Disc);
            var project = new EraseProject();
            project.SetDestDisc(drive.Disc);

            new DiscEraser(project).Erase();

            drive.Reload();
            Assert.IsType<EmptyDisc>(drive.Disc);
            Assert.True(drive.Disc.IsWritable);
        }

        [Fact]
        public void AbortedBurnLeavesTheDiscBlank()
        {
            MakeDrive("burner", "CD_R");
            Drive drive = Start()[0];
            var writer = new DiscWriter(AudioProject(drive.Disc, 2.0, 2.0));
            // The callback returns false once progress reaches 0.4, which must make Write stop
            // with ABORTED.
            writer.ProgressCallback += (action, value) => value < 0.4;

            var e = Assert.Throws<ADAVException>(() => writer.Write());

            Assert.Equal(Types.Results.ABORTED, e.ErrorCode);
            Assert.Equal("Aborted", ADAV.ErrorMessage);
            Assert.Contains("aborted", ADAV.LogText);
            drive.Reload();
            Assert.IsType<EmptyDisc>(drive.Disc);
            // No Track file may remain in the drive folder and the disc must read as blank again.
            Assert.Empty(Directory.GetFiles(drive.Path, "Track*"));
        }

        [Theory]
        [InlineData("CD_ROM", false, 1.0, Types.Results.DISCNOTWRITABLE)]
        [InlineData("CD_R closed", false, 1.0, Types.Results.DISCNOTWRITABLE)]
        [InlineData("CD_R", false, 5000.0, Types.Results.NOTENOUGHSPACEONDESTDISC)]
        [InlineData("CD_R", true, 1.0, Types.Results.DISCNOTERASABLE)]
        public void RefusesWhatTheDiscDoesNotAllow(string medium, bool erase, double seconds, Types.Results expected)
        {
            MakeDrive("drive", medium);
            Drive drive = Start()[0];
            Action run;
            if (erase)
            {
                var project = new EraseProject();
                project.SetDestDisc(drive.Disc);
                run = new DiscEraser(project).Erase;
            }
            else
            {
                run = new DiscWriter(AudioProject(drive.Disc, seconds)).Write;
            }

            // The writer or eraser is built before the assert, so only Write or Erase is expected
            // to throw; the 5000 s track holds 882,000,000 data bytes, more than the 737,280,000
            // the blank CD-R reports in the first test.
            Assert.Equal(expected, Assert.Throws<ADAVException>(run).ErrorCode);
        }

        [Fact]
        public void RefusesAnAudioTrackThatIsNotPcmWav()
        {
            MakeDrive("burner", "CD_R");
            Start();
            string text = Path.Combine(folder, "notes.wav");
            File.WriteAllText(text, "not audio");

            // A file named .wav holding text must be refused as the track is added, before any
            // write.
            var e = Assert.Throws<ADAVException>(() => new AudioCDDiscProject().AddTrackFromFile(new Uri(text), 2.0));

            Assert.Equal(Types.Results.UNSUPPORTEDFORMAT, e.ErrorCode);
        }

        [Fact]
        public void StartsAgainAfterDeinitAndSeesNewDrives()
        {
            MakeDrive("a", "CD_R");
            Start();
            ADAV.Deinit();
            Assert.False(ADAV.IsInitialized);
            MakeDrive("b", "CD_R");

            // Drive b is made after Deinit, so finding two drives shows the second Start lists the
            // drive folders again.
            Assert.Equal(2, Start().Length);
        }
    }
}
