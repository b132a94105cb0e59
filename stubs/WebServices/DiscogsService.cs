// Stand-in for the Discogs web service behind portal: release search by artist and title, release images
// and the image files, from the catalogue <data>/discogs/releases.json and the files in <data>/discogs/images.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;

namespace WebServices
{
    public class DiscogsService : IService
    {
        private readonly string root;

        public DiscogsService(string dataFolder)
        {
            root = Path.Combine(dataFolder, "discogs");
        }

        public string Prefix
        {
            get { return "discogs"; }
        }

        public void Handle(HttpListenerContext context, string subPath)
        {
            string imageBase = "http://" + context.Request.Url.Authority + "/discogs/images/";
            List<Dictionary<string, object>> releases = new JavaScriptSerializer()
                .Deserialize<List<Dictionary<string, object>>>(File.ReadAllText(Path.Combine(root, "releases.json")));
            if (subPath == "/database/search")
            {
                // Releases whose "artist title" holds every word asked for.
                string[] words = (context.Request.QueryString["artist"] + " " + context.Request.QueryString["release_title"])
                    .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // The answer holds only results, without the pagination object of a Discogs search
                // answer, and no token is asked for, though Discogs requires authentication for
                // database search.
                var results = releases
                    .Where(r => words.All(w => (r["artist"] + " " + r["title"]).IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                    .Select(r => new Dictionary<string, object>
                    {
                        ["id"] = r["id"],
                        ["title"] = r["artist"] + " - " + r["title"],
                        ["cover_image"] = images(r).Select(i => imageBase + i).FirstOrDefault() ?? ""
                    });
                RecordStore.ReplyJson(context, 200, new Dictionary<string, object> { ["results"] = results.ToList() });
            }
            else if (subPath.StartsWith("/releases/"))
            {
                Dictionary<string, object> release = releases.FirstOrDefault(r => "/releases/" + r["id"] == subPath);
                // A found release gives only id, title and image uris, whereas a Discogs release
                // also names its artists and gives each image a type and sizes.
                if (release == null)
                    RecordStore.ReplyJson(context, 404, new Dictionary<string, object> { ["message"] = "Release not found." });
                else
                    RecordStore.ReplyJson(context, 200, new Dictionary<string, object>
                    {
                        ["id"] = release["id"],
                        ["title"] = release["title"],
                        ["images"] = images(release).Select(i => new Dictionary<string, object> { ["uri"] = imageBase + i }).ToList()
                    });
            }
            else
            {
                string file = Path.Combine(root, "images", Path.GetFileName(subPath));
                if (subPath.StartsWith("/images/") && File.Exists(file))
                    Server.Reply(context, 200, File.ReadAllBytes(file), "image/" + Path.GetExtension(file).TrimStart('.'));
                else
                    Server.Reply(context, 404, "not found");
            }
        }

        private static IEnumerable<string> images(Dictionary<string, object> release)
        {
            return ((System.Collections.ArrayList)release["images"]).Cast<string>();
        }
    }
}
