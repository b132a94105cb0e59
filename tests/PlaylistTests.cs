/*
 * Exercises the playlist library end to end. It reads a CUE sheet from the test data, writes M3U8,
 * lists the registered playlist types and round-trips a two-item playlist through each format. It
 * also writes relative and absolute paths, and checks that unreadable files give no playlist and
 * that refused saves leave no file. Tests that write files use the base class's per-test folder
 * through At and folder, so their files never meet. Playlists, items and types are IDisposable and
 * are disposed once each test is done with them, either in using blocks or by ForEach over the
 * collected items.
 */
using System;
using System.IO;
using System.Linq;
using Playlist.Interop;
using Xunit;

namespace Tests
{
    // 006 Playlist.Interop over the playlist_shared stand-in: jobs L21-L23 and the rules they rest on.
    public class PlaylistTests : TempFolderTests
    {
        /// <summary>
        /// All is what the CUE and XSPF cases expect from Caps; Basic is what the M3U8, M3U, PLS
        /// and WPL cases expect.
        /// </summary>
        private const PlaylistFile.PlaylistCaps All = PlaylistFile.PlaylistCaps.PlaylistCap_All;
        private const PlaylistFile.PlaylistCaps Basic = PlaylistFile.PlaylistCaps.PlaylistCap_Title_Offset_Duration;

        /// <summary>
        /// Walks the factory's types in index order and returns the first whose extension check
        /// accepts extension, disposing each type it passes over. The caller owns the returned
        /// type. It returns null when no type matches. Because M3U rejects ".m3u8", as
        /// ListsSupportedFormats shows, ".m3u8" resolves to the M3U8 type at index 1 and not to
        /// M3U.
        /// </summary>
        private static PlaylistType TypeOf(string extension)
        {
            for (int i = 0; i < PlaylistFactory.PlaylistTypeCount; i++)
            {
                PlaylistType type = PlaylistFactory.GetPlayListType(i);
                if (type.IsExtensionSupported(extension))
                    return type;
                type.Dispose();
            }
            return null;
        }

        // L21: a CUE sheet read with its album, tracks, offsets and durations; a relative FILE is taken from the sheet's folder.
        [Fact]
        public void ReadsPlaylistFile()
        {
            // The path is made absolute so the expected URI of the sheet's relative FILE entry can
            // be built from the sheet's own folder.
            string path = Path.GetFullPath(Path.Combine("data", "playlist", "album.cue"));
            Peru.Uri uri = new Peru.Uri(path);
            Assert.True(PlaylistFactory.IsPlaylistSupported(uri));
            using (PlaylistFile playlist = PlaylistFactory.LoadPlaylist(uri))
            {
                // A CUE sheet reports every capability, album-level fields included.
                Assert.Equal(All, playlist.Caps);
                Assert.Equal("Café Songs", playlist.Album);
                Assert.Equal("Ann Example", playlist.AlbumArtist);
                Assert.Equal(3, playlist.ItemCount);
                // The GetItem method group maps indices 0, 1 and 2 to new item objects, and each
                // is disposed at the end of the block.
                var items = Enumerable.Range(0, 3).Select(playlist.GetItem).ToList();
                // Both sides are built as Uri objects and compared as strings, so the check does
                // not depend on how the runner's folder path is encoded.
                Assert.Equal(new Peru.Uri(Path.Combine(Path.GetDirectoryName(path), "album.flac")).ToString(), items[0].Uri.ToString());
                Assert.Equal("file:///music/bonus.mp3", items[2].Uri.ToString());
                Assert.Equal(new[] { "Intro", "Long Way", "Bonus" }, items.Select(i => i.Title));
                Assert.Equal(new[] { "Ann Example", "Ann & Bob", "Ann Example" }, items.Select(i => i.Artist));
                Assert.Equal("Café Songs", items[1].Album);
                // Rounding to three decimals absorbs floating-point error. The first item lasts
                // 90.4 and the second starts at 90.4; the third reports 0 for both.
                Assert.Equal(new[] { 0, 90.4, 0 }, items.Select(i => Math.Round(i.SourceStartOffset, 3)));
                Assert.Equal(new[] { 90.4, 0, 0 }, items.Select(i => Math.Round(i.Duration, 3)));
                items.ForEach(i => i.Dispose());
            }
        }

        // L22: a new playlist written as M3U8 (UTF-8, #EXTINF with seconds and title before each path).
        [Fact]
        public void WritesPlaylistInChosenFormat()
        {
            using (PlaylistFile playlist = PlaylistFactory.GetEmptyPlaylist())
            {
                // AddItem takes a URI and a title and returns true on success. Items keep their
                // order and are read back by index.
                Assert.True(playlist.AddItem(new Peru.Uri("/music/a.mp3"), "Ann - Café"));
                // The duration is set through a temporary item that is disposed straight away, and
                // the saved text still shows 61.5, so the change reaches the playlist.
                using (PlaylistItem item = playlist.GetItem(0))
                {
                    item.Duration = 61.5;
                }
                Assert.True(playlist.AddItem(new Peru.Uri("/music/b.mp3"), "Bob - Outro"));
                // The factory chooses the writer from the target's extension.
                Assert.True(PlaylistFactory.SavePlaylist(playlist, At("list.m3u8")));
            }
            // The second item's duration was never set, so its #EXTINF carries -1. Lines end with
            // a bare \n.
            Assert.Equal("#EXTM3U\n#EXTINF:61.5,Ann - Café\n/music/a.mp3\n#EXTINF:-1,Bob - Outro\n/music/b.mp3\n",
                File.ReadAllText(Path.Combine(folder, "list.m3u8")));
        }

        // L23: the six formats the program offers, each with its name and extension.
        [Fact]
        public void ListsSupportedFormats()
        {
            // GetPlayListType runs once per index, and every type it returns is disposed at the
            // end.
            var types = Enumerable.Range(0, PlaylistFactory.PlaylistTypeCount).Select(PlaylistFactory.GetPlayListType).ToList();
            // Flattening Extensions in index order pins the order of the types as well as their
            // extensions: CUE first, then M3U8, M3U, PLS, WPL and XSPF.
            Assert.Equal(new[] { ".cue", ".m3u8", ".m3u", ".pls", ".wpl", ".xspf" }, types.SelectMany(t => t.Extensions));
            Assert.All(types, t => Assert.False(string.IsNullOrEmpty(t.DisplayName)));
            // Index 2 is M3U. Its check accepts the extension without a leading dot and in upper
            // case, but ".m3u8" does not match it.
            Assert.True(types[2].IsExtensionSupported("M3U"));
            Assert.False(types[2].IsExtensionSupported(".m3u8"));
            // An index equal to the count is out of range and gives null rather than throwing.
            Assert.Null(PlaylistFactory.GetPlayListType(types.Count));
            types.ForEach(t => t.Dispose());
        }

        // Each format keeps what it holds: titles and durations (not WPL), offsets (CUE), album and artists (caps).
        [Theory]
        [InlineData(".cue", All, true, true)]
        [InlineData(".m3u8", Basic, true, false)]
        [InlineData(".m3u", Basic, true, false)]
        [InlineData(".pls", Basic, true, false)]
        [InlineData(".wpl", Basic, false, false)]
        [InlineData(".xspf", All, true, false)]
        public void RoundTripKeepsWhatFormatHolds(string extension, PlaylistFile.PlaylistCaps caps, bool keepsTitles, bool keepsOffsets)
        {
            Peru.Uri uri = At("list" + extension);
            // Both the save and the load go through the type found for this extension, not through
            // the factory's own choice.
            using (PlaylistType type = TypeOf(extension))
            {
                using (PlaylistFile playlist = PlaylistFactory.GetEmptyPlaylist())
                {
                    playlist.Album = "Café Songs";
                    playlist.AlbumArtist = "Ann Example";
                    playlist.AddItem(new Peru.Uri("/music/album.flac"), "Intro");
                    // The quotes in this title check that formats which quote or escape text read
                    // it back unchanged.
                    playlist.AddItem(new Peru.Uri("/music/album.flac"), "Café \"Live\"");
                    // With i = 0 and 1, 60 * i gives offsets 0 and 60, and 60 * (1 - i) gives
                    // durations 60 and 0.
                    for (int i = 0; i < 2; i++)
                    {
                        using (PlaylistItem item = playlist.GetItem(i))
                        {
                            item.Album = "Café Songs";
                            item.Artist = i == 0 ? "Ann" : "Ann & Bob";
                            item.SourceStartOffset = 60 * i;
                            item.Duration = 60 * (1 - i);
                        }
                    }
                    Assert.True(type.SavePlaylist(playlist, uri));
                }
                using (PlaylistFile playlist = type.LoadPlaylist(uri))
                {
                    // Only formats that report All keep the album, the album artist and each
                    // item's artist and album. The others give null at playlist level and empty
                    // strings per item.
                    bool all = caps == All;
                    Assert.Equal(caps, playlist.Caps);
                    Assert.Equal(all ? "Café Songs" : null, playlist.Album);
                    Assert.Equal(all ? "Ann Example" : null, playlist.AlbumArtist);
                    Assert.Equal(2, playlist.ItemCount);
                    var items = Enumerable.Range(0, 2).Select(playlist.GetItem).ToList();
                    Assert.All(items, i => Assert.Equal("file:///music/album.flac", i.Uri.ToString()));
                    Assert.Equal(keepsTitles ? new[] { "Intro", "Café \"Live\"" } : new[] { "", "" }, items.Select(i => i.Title));
                    // Where titles are kept, the first item's 60-second duration also comes back;
                    // WPL gives 0 for both items.
                    Assert.Equal(new[] { keepsTitles ? 60.0 : 0, 0 }, items.Select(i => i.Duration));
                    // Only CUE keeps the second item's offset of 60.
                    Assert.Equal(new[] { 0, keepsOffsets ? 60.0 : 0 }, items.Select(i => i.SourceStartOffset));
                    Assert.Equal(all ? new[] { "Ann", "Ann & Bob" } : new[] { "", "" }, items.Select(i => i.Artist));
                    Assert.Equal(all ? "Café Songs" : "", items[1].Album);
                    items.ForEach(i => i.Dispose());
                }
            }
        }

        // A URI made relative to the playlist's folder is written relative and read back under that folder;
        // an absolute one stays absolute.
        [Theory]
        [InlineData(".cue", "\"sub/my song.mp3\"")]
        [InlineData(".m3u8", "\nsub/my song.mp3\n")]
        [InlineData(".m3u", "\nsub/my song.mp3\n")]
        [InlineData(".pls", "=sub/my song.mp3\n")]
        [InlineData(".wpl", "\"sub/my song.mp3\"")]
        [InlineData(".xspf", ">sub/my%20song.mp3<")]
        public void RelativeAndAbsolutePaths(string extension, string written)
        {
            Peru.Uri uri = At("list" + extension);
            // song is the absolute URI that the relative entry must resolve to once the playlist
            // is loaded again.
            Peru.Uri song = At("sub/my song.mp3");
            using (PlaylistFile playlist = PlaylistFactory.GetEmptyPlaylist())
            {
                Peru.Uri relative = At("sub/my song.mp3");
                // The result of MakeRelative is not used, so this call is expected to change
                // relative itself, making it relative to the playlist's own URI.
                relative.MakeRelative(uri);
                playlist.AddItem(relative, "Song");
                playlist.AddItem(new Peru.Uri("/music/b.mp3"), "B");
                Assert.True(PlaylistFactory.SavePlaylist(playlist, uri));
            }
            string text = File.ReadAllText(uri.Path);
            // written is the form each writer must produce: quoted for CUE and WPL, on its own
            // line for M3U and M3U8, after "=" for PLS, and percent-encoded between tags for XSPF.
            Assert.Contains(written, text);
            // The temporary folder's absolute path must not appear anywhere in the file.
            Assert.DoesNotContain(folder, text);
            using (PlaylistFile playlist = PlaylistFactory.LoadPlaylist(uri))
            using (PlaylistItem first = playlist.GetItem(0))
            using (PlaylistItem second = playlist.GetItem(1))
            {
                // On loading, the relative entry is resolved against the playlist's folder and so
                // equals song, while the absolute one comes back unchanged.
                Assert.Equal(song.ToString(), first.Uri.ToString());
                Assert.Equal("file:///music/b.mp3", second.Uri.ToString());
            }
        }

        // No playlist from a file of another type, a missing file, or a file that is not what its extension says.
        [Theory]
        [InlineData("notes.txt", "#EXTM3U\n/music/a.mp3\n", false)]
        [InlineData("missing.m3u", null, true)]
        [InlineData("text.xspf", "just text\n", true)]
        [InlineData("text.pls", "/music/a.mp3\n", true)]
        public void UnreadableFileGivesNoPlaylist(string name, string content, bool supported)
        {
            Peru.Uri uri = At(name);
            // A null content leaves the file missing.
            if (content != null)
                File.WriteAllText(uri.Path, content);
            // supported reflects the extension alone and not the content. A missing .m3u and the
            // malformed .xspf and .pls files therefore count as supported and still load as null.
            Assert.Equal(supported, PlaylistFactory.IsPlaylistSupported(uri));
            Assert.Null(PlaylistFactory.LoadPlaylist(uri));
        }

        // Nothing is written for an unknown extension or an empty playlist.
        [Theory]
        [InlineData("list.txt", 1)]
        [InlineData("list.m3u", 0)]
        public void PlaylistNotSaved(string name, int items)
        {
            using (PlaylistFile playlist = PlaylistFactory.GetEmptyPlaylist())
            {
                // The .txt case has one item, so only its extension can cause the refusal. The
                // .m3u case has none, so only emptiness can.
                for (int i = 0; i < items; i++)
                    playlist.AddItem(new Peru.Uri("/music/a.mp3"), "A");
                Assert.False(PlaylistFactory.SavePlaylist(playlist, At(name)));
            }
            // A refused save must leave no file behind, not even an empty one.
            Assert.False(File.Exists(Path.Combine(folder, name)));
        }
    }
}
