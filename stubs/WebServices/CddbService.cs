// Stand-in for a CDDB (FreeDB) server: answers "cddb query" and "cddb read" over HTTP
// (/~cddb/cddb.cgi?cmd=...&hello=...&proto=6) from the xmcd files <data>/cddb/<category>/<discid>.
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace WebServices
{
    public class CddbService : IService
    {
        private readonly string root;

        public CddbService(string dataFolder)
        {
            root = Path.Combine(dataFolder, "cddb");
        }

        public string Prefix
        {
            get { return "~cddb"; }
        }

        public void Handle(HttpListenerContext context, string subPath)
        {
            string cmd = context.Request.QueryString["cmd"] ?? "";
            string[] words = cmd.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            string answer;
            if (subPath != "/cddb.cgi")
                answer = "500 Unknown path.";
            else if (string.IsNullOrEmpty(context.Request.QueryString["hello"]))
                answer = "409 No handshake.";
            else if (words.Length >= 4 && words[0] == "cddb" && words[1] == "query" && isName(words[2]))
                answer = query(words[2].ToLowerInvariant());
            else if (words.Length == 4 && words[0] == "cddb" && words[1] == "read" && isName(words[2]) && isName(words[3]))
                answer = read(words[2], words[3].ToLowerInvariant());
            else
                answer = "500 Command syntax error.";
            Server.Reply(context, 200, answer + "\n");
        }

        // Every category holding the disc id matches.
        private string query(string discId)
        {
            // Only the disc id is matched here. The track count, offsets and length that follow it
            // in the command are ignored, so no inexact (211) answer is ever given, unlike a real
            // CDDB server, which can use them for inexact matches.
            string[] matches = Directory.Exists(root)
                ? Directory.GetDirectories(root).OrderBy(d => d)
                    .Where(d => File.Exists(Path.Combine(d, discId)))
                    .Select(d => Path.GetFileName(d) + " " + discId + " " + title(Path.Combine(d, discId)))
                    .ToArray()
                : new string[0];
            if (matches.Length == 0)
                return "202 No match for disc ID " + discId + ".";
            if (matches.Length == 1)
                return "200 " + matches[0];
            return "210 Found exact matches, list follows (until terminating `.')\n" + string.Join("\n", matches) + "\n.";
        }

        private string read(string category, string discId)
        {
            string file = Path.Combine(root, category, discId);
            if (!File.Exists(file))
                return "401 " + category + " " + discId + " No such CD entry in database.";
            return "210 " + category + " " + discId + " CD database entry follows (until terminating `.')\n"
                + File.ReadAllText(file, Encoding.UTF8).TrimEnd('\n') + "\n.";
        }

        // Categories and disc ids are plain words; they name folders and files.
        private static bool isName(string word)
        {
            return word.All(char.IsLetterOrDigit);
        }

        private static string title(string file)
        {
            return string.Concat(File.ReadLines(file, Encoding.UTF8)
                .Where(l => l.StartsWith("DTITLE=")).Select(l => l.Substring(7)));
        }
    }
}
