// Stand-in for the form-post upload host behind portal: stores the posted file under <data>/formpost and
// answers 200 with its stored name.
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace WebServices
{
    public class FormPostService : IService
    {
        private readonly RecordStore uploads;

        public FormPostService(string dataFolder)
        {
            uploads = new RecordStore(Path.Combine(dataFolder, "formpost"));
        }

        public string Prefix
        {
            get { return "formpost"; }
        }

        public void Handle(HttpListenerContext context, string subPath)
        {
            Upload upload = Upload.Read(context.Request);
            if (context.Request.HttpMethod != "POST" || upload.File == null)
                Server.Reply(context, 400, "no file posted");
            else
                Server.Reply(context, 200, (string)uploads.Add(new Dictionary<string, object>(), upload)["file"]);
        }
    }
}
