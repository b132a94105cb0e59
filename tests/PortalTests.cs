/*
 * Drives the portal library against a local web-service server built over the test data folder.
 * The tests cover Discogs search and the cover cache, creating portals by name, index and URI,
 * FreeDB queries and reads, and uploads to the photo, video and form-post portals. One static
 * server serves the whole class. The constructor points PORTAL_SERVER and FREEDB_SERVER at that
 * server before every test, so every portal created afterwards talks to it. The xUnit collection
 * keeps these tests from running alongside others in the same collection, which matters because
 * environment variables are process-wide. Upload tests confirm what reached the server by reading
 * the newest JSON record it stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using Portal;
using Xunit;

namespace Tests
{
    // 003 Portal through the portal stand-in and the web-service stand-in, as DiscInfoHelper (007) calls Discogs.
    [Collection("FREEDB_SERVER")]
    public class PortalTests
    {
        /// <summary>
        /// The data folder is shared by the server, the expected images and the folders of stored
        /// records.
        /// </summary>
        private static readonly string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        /// <summary>
        /// The server is created once when the class is first used, and its base URL is the address
        /// every portal is sent to.
        /// </summary>
        private static readonly WebServices.Server server = new WebServices.Server(data);
        /// <summary>
        /// This one file is both an upload source and the expected bytes of the front cover.
        /// </summary>
        private static readonly string photo = Path.Combine(data, "discogs", "images", "101-front.png");

        public PortalTests()
        {
            // xUnit makes a new instance for each test, so these are set again before every test.
            // The FreeDB address adds a CGI path under the same server.
            Environment.SetEnvironmentVariable("PORTAL_SERVER", server.BaseUrl);
            Environment.SetEnvironmentVariable("FREEDB_SERVER", server.BaseUrl + "~cddb/cddb.cgi");
        }

        // DiscInfoHelper.DoPerformDiscogsSearch: the whole query text as artist, an empty title.
        private static Portal.Discogs.SearchResult Search(string text)
        {
            // CreatePortalByName returns the base Portal type, and the as-cast narrows it to
            // Discogs.
            using (Portal.Discogs.Discogs discogs = PortalManager.CreatePortalByName("discogs") as Portal.Discogs.Discogs)
            using (Portal.Discogs.Search search = discogs.CreateSearch())
            {
                search.SetArtist(text);
                search.SetTitle("");
                return discogs.ExecuteSearch(search);
            }
        }

        // The newest record a web service stored in <data>/<folder>.
        private static Dictionary<string, object> Newest(string folder)
        {
            // Each JSON file is read as a dictionary and ordered by created_time. Convert.ToInt64
            // lets any numeric type the serializer returns be compared. Last takes the greatest
            // value and throws if the folder holds no records.
            return Directory.GetFiles(Path.Combine(data, folder), "*.json")
                .Select(f => new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(f)))
                .OrderBy(r => Convert.ToInt64(r["created_time"])).Last();
        }

        /// <summary>
        /// Matching ignores case, and a word may match part of a title. "Nordlicht Sommer" finds
        /// only the release whose title holds "Sommerlieder". Splitting on "|" with empty entries
        /// removed turns "" into an empty array, so the last case expects no results.
        /// </summary>
        [Theory]
        [InlineData("nordlicht QUARTETT", "Nordlicht Quartett - Winterreise am Meer|Nordlicht Quartett - Sommerlieder")]
        [InlineData("Nordlicht Sommer", "Nordlicht Quartett - Sommerlieder")]
        [InlineData("Nobody Known", "")]
        public void DiscogsSearchFindsReleasesHoldingEveryWord(string text, string titles)
        {
            using (Portal.Discogs.SearchResult result = Search(text))
            {
                Assert.Equal(titles.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries),
                    Enumerable.Range(0, result.Count).Select(i => result[i].Title));
            }
        }

        [Fact]
        public void CoverImagesAreDownloadedIntoTheCacheAndCleared()
        {
            string cover;
            // The first Winterreise result has a cover reference, while the Sommerlieder result
            // has none and gives null.
            using (Portal.Discogs.SearchResult result = Search("Winterreise"))
            {
                cover = result[0].CoverImage;
                Assert.Null(Search("Sommerlieder")[0].CoverImage);
            }
            // A unique subfolder keeps this cache apart from other runs. Directory.Delete without
            // recursion at the end also confirms that the folder was left empty.
            string subFolder = "PortalTests." + Guid.NewGuid().ToString("N");
            using (Portal.Discogs.ImageManager images = new Portal.Discogs.ImageManager(subFolder))
            {
                // GetImageUriString downloads the cover into the cache and returns its local URI.
                // GetImageUri(101, 1) fetches the image expected to match 101-back.png.
                Peru.Uri front = new Peru.Uri(images.GetImageUriString(cover));
                Peru.Uri back = images.GetImageUri(101, 1);
                Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(front.Path));
                Assert.Equal(File.ReadAllBytes(Path.Combine(data, "discogs", "images", "101-back.png")), File.ReadAllBytes(back.Path));
                // The cache folder sits directly under the temp path, and its URI path ends with a
                // slash.
                Assert.Equal(Path.Combine(Path.GetTempPath(), subFolder) + "/", images.GetLocalTempFolderUri().Path);
                // Index 2 has no image, so the call gives null.
                Assert.Null(images.GetImageUriString(101, 2));

                images.ClearCache();
                // ClearCache must remove both downloaded files.
                Assert.False(File.Exists(front.Path) || File.Exists(back.Path));
            }
            Directory.Delete(Path.Combine(Path.GetTempPath(), subFolder));
        }

        [Theory]
        [InlineData("freedb", typeof(Portal.FreeDB.FreeDB))]
        [InlineData("Discogs", typeof(Portal.Discogs.Discogs))]
        [InlineData("facebook", typeof(Portal.Facebook.Facebook))]
        [InlineData("picasa", typeof(Portal.Picasa.Picasa))]
        [InlineData("ashformpost", typeof(Portal.Ashupload.Ashupload))]
        [InlineData("youtube", typeof(Portal.Youtube.Youtube))]
        [InlineData("dailymotion", typeof(Portal.Dailymotion.Dailymotion))]
        public void PortalsAreCreatedAsTheirKind(string name, Type kind)
        {
            // Names match whatever their case, and Name always reports the lower-case form, as the
            // "Discogs" case shows. CreateFileSystem must give an instance of its own, neither
            // zero nor the portal's.
            using (Portal.Portal portal = PortalManager.CreatePortalByName(name))
            {
                Assert.IsType(kind, portal);
                Assert.Equal(name.ToLowerInvariant(), portal.Name);
                using (Peru.FileSystem fileSystem = portal.CreateFileSystem())
                    Assert.DoesNotContain(fileSystem.Instance, new[] { IntPtr.Zero, portal.Instance });
            }
        }

        [Fact]
        public void PortalsAreCreatedByIndexAndUri()
        {
            // There are seven portals. Index 1 is Discogs, and a URI under the server's picasa
            // path selects Picasa.
            Assert.Equal(7, PortalManager.Count);
            using (Portal.Portal byIndex = PortalManager.CreatePortal(1))
            using (Portal.Portal byUri = PortalManager.CreatePortalByURI(server.BaseUrl + "picasa/"))
            {
                Assert.IsType<Portal.Discogs.Discogs>(byIndex);
                Assert.IsType<Portal.Picasa.Picasa>(byUri);
            }
        }

        [Fact]
        public void UnknownPortalNameGivesAPortalOverNull()
        {
            // An unknown name still gives a base Portal, but over a zero instance, and
            // LastErrorCode is CREATING_PORTAL. The using block also checks that disposing such a
            // portal does not throw.
            using (Portal.Portal portal = PortalManager.CreatePortalByName("nosuch"))
            {
                Assert.IsType<Portal.Portal>(portal);
                Assert.Equal(IntPtr.Zero, portal.Instance);
                Assert.Equal(Types.ERROR_TYPE.CREATING_PORTAL, PortalManager.LastErrorCode);
            }
        }

        [Theory]
        [InlineData(new long[] { 0, 15150, 15150, 16425, 31575, 12150, 43725, 18450 }, "misc 23033d04 Various Harbour Lights")]
        [InlineData(new long[] { 0, 12345, 12345, 14000, 26345, 9655 }, "country 1a01e003 Dale Morrow Dust Road|folk 1a01e003 Anna Reed Paper Boats")]
        [InlineData(new long[] { 0, 9000 }, "")]
        public void FreeDBQueryFindsTheDiscInEveryCategory(long[] toc, string matches)
        {
            using (Portal.FreeDB.FreeDB freedb = PortalManager.CreatePortalByName("freedb") as Portal.FreeDB.FreeDB)
            using (Portal.FreeDB.Query query = freedb.CreateQuery())
            {
                // Each pair of numbers in toc becomes the first two arguments of one AddTrack
                // call, with 0 as the third. Eight numbers make four tracks, and two make one.
                for (int i = 0; i < toc.Length; i += 2)
                    query.AddTrack(toc[i], toc[i + 1], 0);
                Portal.FreeDB.QueryResponse response = freedb.Query(query);
                // Results are compared as "genre ID artist album". The second case finds one ID
                // under two categories, and the one-track query finds nothing.
                Assert.Equal(matches.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries),
                    Enumerable.Range(0, response.Count).Select(response.getResult)
                        .Select(r => r.Genre + " " + r.ID + " " + r.Artist + " " + r.AlbumName));
            }
        }

        [Fact]
        public void FreeDBReadGivesTrackArtistsAndTitles()
        {
            using (Portal.FreeDB.FreeDB freedb = PortalManager.CreatePortalByName("freedb") as Portal.FreeDB.FreeDB)
            using (Portal.FreeDB.ReadResponse read = freedb.Read("23033d04", "misc"))
            {
                Assert.Equal("2019", read.Year);
                Assert.Equal(new[] { "Mira Sol: Low Tide", "Jonas Berg: Lighthouse Keeper", "Various: Salt and Rope", "Mira Sol: Open Water" },
                    Enumerable.Range(0, read.TrackCount).Select(i => read.getArtist(i) + ": " + read.getTitle(i)));
            }
        }

        [Fact]
        public void FacebookReadsPostsAndUploadsAPhotoIntoANewAlbum()
        {
            using (Portal.Facebook.Facebook facebook = PortalManager.CreatePortalByName("facebook") as Portal.Facebook.Facebook)
            {
                // Login with a zero handle succeeds against the local server.
                Assert.True(facebook.Login(IntPtr.Zero));
                Portal.Facebook.GetPostsResult posts = facebook.GetPosts();
                Assert.Equal(2, posts.GetPostCount());
                // The first page holds two posts. FetchNextPage adds the next page after them, so
                // the count becomes three with the first two unchanged.
                posts.FetchNextPage();
                Assert.Equal(new[] { "New single out today", "Rehearsal tonight", "Hello from the studio" },
                    Enumerable.Range(0, posts.GetPostCount()).Select(i => posts.GetPost(i).Message));
                Assert.Equal("https://example.org/single", posts.GetPost(0).LinkURI);
                // CreationTime comes back as a UTC DateTime.
                Assert.Equal(new DateTime(2023, 11, 14, 22, 18, 20, DateTimeKind.Utc), posts.GetPost(0).CreationTime);

                Portal.Facebook.Album album = facebook.CreateAlbum("Tour 2023");
                // The photo is given as a file URI string, with the new album's Id as the target.
                Portal.Photo uploaded = facebook.UploadPhoto(new Peru.Uri(photo).ToString(), "Backstage", album.Id);
                Assert.Equal("Backstage", uploaded.Name);
                AlbumList albums = facebook.GetAlbumList();
                Assert.Contains("Tour 2023", Enumerable.Range(0, albums.Count).Select(i => albums.GetAlbum(i))
                    .Where(a => a.Id == album.Id).Select(a => a.Name));
                // An unknown album id makes the upload throw instead of returning a result.
                Assert.ThrowsAny<Exception>(() => facebook.UploadPhoto(photo, "Lost", "nosuchalbum"));
            }
        }

        [Fact]
        public void PicasaUploadsAPhotoIntoANewAlbum()
        {
            using (Portal.Picasa.Picasa picasa = PortalManager.CreatePortalByName("picasa") as Portal.Picasa.Picasa)
            {
                Portal.Picasa.Album album = picasa.CreateAlbum("Studio", "Recording days");
                // Picasa takes a plain path, a name and a description.
                Portal.Photo uploaded = picasa.UploadPhoto(photo, "Mixing desk", "The desk", album.Id);
                Assert.Equal("Mixing desk", uploaded.Name);
                AlbumList albums = picasa.GetAlbumList();
                // Single throws unless exactly one album has the new Id. The album's ModifiedTime
                // must equal the photo's, so the upload updates the album.
                Assert.Equal(uploaded.ModifiedTime, Enumerable.Range(0, albums.Count).Select(i => albums.GetAlbum(i))
                    .Single(a => a.Id == album.Id).ModifiedTime);
            }
        }

        [Fact]
        public void YoutubeUploadsAVideoWithItsTags()
        {
            using (Portal.Youtube.Youtube youtube = PortalManager.CreatePortalByName("youtube") as Portal.Youtube.Youtube)
            {
                Assert.NotNull(youtube.uploadVideo(new Peru.Uri(photo), "Live at the harbour", "Encore", new List<string> { "live", "harbour" }));
                Dictionary<string, object> video = Newest(Path.Combine("youtube", "videos"));
                // The tag list is stored as one comma-joined string.
                Assert.Equal(new object[] { "Live at the harbour", "Encore", "live,harbour" }, new[] { video["title"], video["description"], video["tags"] });
            }
        }

        [Fact]
        public void DailymotionUploadsAVideoAndFailsWithoutTheFile()
        {
            using (Portal.Dailymotion.Dailymotion dailymotion = PortalManager.CreatePortalByName("dailymotion") as Portal.Dailymotion.Dailymotion)
            {
                Assert.True(dailymotion.uploadVideo(new Peru.Uri(photo), "Soundcheck", "Before the show"));
                Assert.Equal("Soundcheck", Newest(Path.Combine("dailymotion", "videos"))["title"]);
                // A missing file makes uploadVideo return false and sets LastErrorCode to
                // REQUEST_FAILED.
                Assert.False(dailymotion.uploadVideo(new Peru.Uri(photo + ".missing"), "Soundcheck", ""));
                Assert.Equal(Types.ERROR_TYPE.REQUEST_FAILED, PortalManager.LastErrorCode);
            }
        }

        [Fact]
        public void FormPostStoresTheFileAndAnswersItsName()
        {
            using (Portal.Ashupload.Ashupload upload = PortalManager.CreatePortalByName("ashformpost") as Portal.Ashupload.Ashupload)
            {
                Portal.Classes.HttpResponse response = upload.UploadPhoto(new Peru.Uri(photo).ToString());
                Assert.Equal(200, response.GetStatusCode());
                // The response body is the name under which the server stored the file in the
                // formpost folder, and its bytes must equal the source's.
                Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(Path.Combine(data, "formpost", response.GetResponseAsString())));
            }
        }
    }
}
