// Stand-in for the web services behind freedb_shared and portal: one service of the server, found by
// reflection and built with the data folder (constructor taking one string).
using System.Net;

namespace WebServices
{
    public interface IService
    {
        // First path segment the service answers, e.g. "discogs".
        string Prefix { get; }

        // Answers a request whose path starts with "/<Prefix>"; subPath is the rest of the path.
        void Handle(HttpListenerContext context, string subPath);
    }
}
