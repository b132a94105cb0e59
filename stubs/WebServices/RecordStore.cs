// Stand-in for the web services behind portal: what the upload and album services share — records kept as
// JSON files <folder>/<id>.json, the files uploaded with them (<folder>/<id>/<name>), multipart form reading,
// JSON answers and the video hosts' upload.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace WebServices
{
    public class RecordStore
    {
        private static readonly JavaScriptSerializer json = new JavaScriptSerializer();
        private readonly string folder;

        public RecordStore(string folder)
        {
            this.folder = folder;
        }

        // Gives the record an id and its times, stores it with the uploaded file (if any).
        public Dictionary<string, object> Add(Dictionary<string, object> record, Upload upload = null)
        {
            // Ids here are twelve hex characters of a new GUID, whereas Facebook's Graph API gives
            // numeric id strings.
            string id = Guid.NewGuid().ToString("N").Substring(0, 12);
            // Times here are whole Unix seconds, whereas the Graph API gives created_time and
            // updated_time as ISO 8601 text by default.
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            record["id"] = id;
            record["created_time"] = now;
            record["updated_time"] = now;
            if (upload != null && upload.File != null)
            {
                Directory.CreateDirectory(Path.Combine(folder, id));
                File.WriteAllBytes(Path.Combine(folder, id, upload.FileName), upload.File);
                record["file"] = id + "/" + upload.FileName;
            }
            Save(record);
            return record;
        }

        public void Save(Dictionary<string, object> record)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, record["id"] + ".json"), json.Serialize(record));
        }

        public Dictionary<string, object> Get(string id)
        {
            string file = Path.Combine(folder, Path.GetFileName(id) + ".json");
            return File.Exists(file) ? json.Deserialize<Dictionary<string, object>>(File.ReadAllText(file)) : null;
        }

        // Oldest first.
        public List<Dictionary<string, object>> All()
        {
            if (!Directory.Exists(folder))
                return new List<Dictionary<string, object>>();
            return Directory.GetFiles(folder, "*.json")
                .Select(f => json.Deserialize<Dictionary<string, object>>(File.ReadAllText(f)))
                .OrderBy(r => Convert.ToInt64(r["created_time"])).ToList();
        }

        // Stores the uploaded photo in album <albumId> of this store and answers with its record.
        public void ReplyPhoto(HttpListenerContext context, string albumId, Dictionary<string, object> photo, Upload upload)
        {
            Dictionary<string, object> album = Get(albumId);
            if (album == null || upload.File == null)
            {
                ReplyJson(context, 400, new Dictionary<string, object> { ["error"] = "no such album or no file" });
                return;
            }
            new RecordStore(Path.Combine(folder, Path.GetFileName(albumId))).Add(photo, upload);
            album["updated_time"] = photo["updated_time"];
            Save(album);
            ReplyJson(context, 200, photo);
        }

        public static void ReplyJson(HttpListenerContext context, int status, object answer)
        {
            Server.Reply(context, status, json.Serialize(answer), "application/json; charset=utf-8");
        }
    }

    // The text fields and the file of a multipart/form-data request.
    public class Upload
    {
        public Dictionary<string, string> Fields = new Dictionary<string, string>();
        public string FileName;
        public byte[] File;

        public string this[string name]
        {
            get { return Fields.TryGetValue(name, out string value) ? value : ""; }
        }

        public static Upload Read(HttpListenerRequest request)
        {
            Upload upload = new Upload();
            Match boundary = Regex.Match(request.ContentType ?? "", "boundary=\"?([^\";]+)");
            if (!boundary.Success)
                return upload;
            // Latin-1 maps every byte to one char, so the file bytes come back unchanged.
            Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
            MemoryStream body = new MemoryStream();
            request.InputStream.CopyTo(body);
            string text = latin1.GetString(body.ToArray());
            foreach (string part in text.Split(new[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None))
            {
                int headEnd = part.IndexOf("\r\n\r\n");
                if (headEnd < 0)
                    continue;
                string head = part.Substring(0, headEnd);
                string content = part.Substring(headEnd + 4);
                if (content.EndsWith("\r\n"))
                    content = content.Substring(0, content.Length - 2);
                Match fileName = Regex.Match(head, "filename=\"([^\"]*)\"");
                if (fileName.Success)
                {
                    upload.FileName = Path.GetFileName(fileName.Groups[1].Value);
                    upload.File = latin1.GetBytes(content);
                }
                else
                {
                    upload.Fields[Regex.Match(head, "\\bname=\"([^\"]*)\"").Groups[1].Value] =
                        Encoding.UTF8.GetString(latin1.GetBytes(content));
                }
            }
            return upload;
        }
    }

    // A video host: POST /videos with the file, title, description (and tags) stores the video under
    // <data>/<prefix>/videos and answers with its record.
    public abstract class VideoService : IService
    {
        private readonly RecordStore videos;

        protected VideoService(string dataFolder, string prefix)
        {
            Prefix = prefix;
            videos = new RecordStore(Path.Combine(dataFolder, prefix, "videos"));
        }

        public string Prefix { get; }

        public void Handle(HttpListenerContext context, string subPath)
        {
            Upload upload = Upload.Read(context.Request);
            // The video file comes in the same POST as its fields. Dailymotion's API instead has
            // it uploaded first to a URL got from GET /file/upload, and then names that url when
            // the video is created.
            if (subPath != "/videos" || context.Request.HttpMethod != "POST")
                Server.Reply(context, 404, "not found");
            else if (upload.File == null)
                RecordStore.ReplyJson(context, 400, new Dictionary<string, object> { ["error"] = "no file" });
            else
                RecordStore.ReplyJson(context, 200, videos.Add(upload.Fields.ToDictionary(f => f.Key, f => (object)f.Value), upload));
        }
    }
}
