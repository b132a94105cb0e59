// Stand-in for the Picasa web service behind portal: albums and the photos uploaded into them, kept under
// <data>/picasa/albums.
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace WebServices
{
    public class PicasaService : IService
    {
        private readonly RecordStore albums;

        public PicasaService(string dataFolder)
        {
            albums = new RecordStore(Path.Combine(dataFolder, "picasa", "albums"));
        }

        public string Prefix
        {
            get { return "picasa"; }
        }

        // GET|POST /albums (?title=&description=), POST /albums/<id>/photos
        public void Handle(HttpListenerContext context, string subPath)
        {
            string[] parts = subPath.Trim('/').Split('/');
            bool post = context.Request.HttpMethod == "POST";
            if (parts.Length == 1 && parts[0] == "albums" && post)
            {
                // Title and description come from the query string and the answer is JSON, whereas
                // the Picasa Web Albums API took an Atom entry in the body and answered in Atom.
                RecordStore.ReplyJson(context, 200, albums.Add(new Dictionary<string, object>
                {
                    ["name"] = context.Request.QueryString["title"] ?? "",
                    ["description"] = context.Request.QueryString["description"] ?? ""
                }));
            }
            else if (parts.Length == 1 && parts[0] == "albums")
            {
                RecordStore.ReplyJson(context, 200, new Dictionary<string, object> { ["data"] = albums.All() });
            }
            else if (parts.Length == 3 && parts[0] == "albums" && parts[2] == "photos" && post)
            {
                Upload upload = Upload.Read(context.Request);
                albums.ReplyPhoto(context, parts[1], new Dictionary<string, object>
                {
                    ["name"] = upload["title"],
                    ["description"] = upload["description"]
                }, upload);
            }
            else
            {
                Server.Reply(context, 404, "not found");
            }
        }
    }
}
