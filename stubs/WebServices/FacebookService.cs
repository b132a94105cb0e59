// Stand-in for the Facebook web service behind portal: a profile's feed from <data>/facebook/feed.json (two
// posts a page), a profile's albums and the photos uploaded into them, kept under <data>/facebook/albums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;

namespace WebServices
{
    public class FacebookService : IService
    {
        private const int PageSize = 2;
        private readonly string root;
        private readonly RecordStore albums;

        public FacebookService(string dataFolder)
        {
            root = Path.Combine(dataFolder, "facebook");
            albums = new RecordStore(Path.Combine(root, "albums"));
        }

        public string Prefix
        {
            get { return "facebook"; }
        }

        // /<profile>/feed?page=n, GET|POST /<profile>/albums (?message=name), POST /<albumId>/photos
        public void Handle(HttpListenerContext context, string subPath)
        {
            string[] parts = subPath.Trim('/').Split('/');
            string method = context.Request.HttpMethod;
            if (parts.Length != 2)
            {
                Server.Reply(context, 404, "not found");
            }
            else if (parts[1] == "feed")
            {
                // Paging here is by page number, two posts at a time, with no paging object or
                // cursors as in the Graph API.
                int page = int.Parse(context.Request.QueryString["page"] ?? "0");
                var posts = new JavaScriptSerializer().Deserialize<List<Dictionary<string, object>>>(
                    File.ReadAllText(Path.Combine(root, "feed.json")));
                RecordStore.ReplyJson(context, 200, new Dictionary<string, object> { ["data"] = posts.Skip(page * PageSize).Take(PageSize).ToList() });
            }
            else if (parts[1] == "albums" && method == "POST")
            {
                // The album name comes from message, whereas the Graph API takes it from name and
                // uses message for the description.
                RecordStore.ReplyJson(context, 200, albums.Add(new Dictionary<string, object>
                {
                    ["name"] = context.Request.QueryString["message"] ?? "",
                    ["profile"] = parts[0]
                }));
            }
            else if (parts[1] == "albums")
            {
                RecordStore.ReplyJson(context, 200, new Dictionary<string, object> { ["data"] = albums.All().Where(a => (string)a["profile"] == parts[0]).ToList() });
            }
            else if (parts[1] == "photos" && method == "POST")
            {
                Upload upload = Upload.Read(context.Request);
                albums.ReplyPhoto(context, parts[0], new Dictionary<string, object> { ["name"] = upload["message"] }, upload);
            }
            else
            {
                Server.Reply(context, 404, "not found");
            }
        }
    }
}
