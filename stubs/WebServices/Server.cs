// Stand-in for the web services behind freedb_shared and portal: an HttpListener on 127.0.0.1 that
// hands each request to the IService whose prefix is the first path segment.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WebServices
{
    public class Server : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, IService> services;
        private readonly Thread thread;

        public Server(string dataFolder, int port = 0)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = "http://127.0.0.1:" + port + "/";
            services = typeof(Server).Assembly.GetTypes()
                .Where(t => typeof(IService).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract)
                .Select(t => (IService)Activator.CreateInstance(t, dataFolder))
                .ToDictionary(s => s.Prefix, StringComparer.OrdinalIgnoreCase);
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            thread = new Thread(serve) { IsBackground = true };
            thread.Start();
        }

        public string BaseUrl { get; }

        private void serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => dispatch(context));
            }
        }

        private void dispatch(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath;
                string[] parts = path.TrimStart('/').Split(new[] { '/' }, 2);
                IService service;
                if (services.TryGetValue(parts[0], out service))
                    service.Handle(context, parts.Length > 1 ? "/" + parts[1] : "/");
                else
                    Reply(context, 404, "not found");
            }
            catch (Exception e)
            {
                try { Reply(context, 500, e.Message); } catch (Exception) { }
            }
        }

        public static void Reply(HttpListenerContext context, int status, string body, string contentType = "text/plain; charset=utf-8")
        {
            Reply(context, status, Encoding.UTF8.GetBytes(body), contentType);
        }

        public static void Reply(HttpListenerContext context, int status, byte[] body, string contentType)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }

        public static int Main(string[] args)
        {
            string data = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            int port = args.Length > 1 ? int.Parse(args[1]) : 0;
            using (Server server = new Server(data, port))
            {
                Console.WriteLine(server.BaseUrl);
                Console.WriteLine("FREEDB_SERVER=" + server.BaseUrl + "~cddb/cddb.cgi");
                Console.WriteLine("PORTAL_SERVER=" + server.BaseUrl);
                Console.WriteLine("Press Enter to stop.");
                Console.ReadLine();
            }
            return 0;
        }
    }
}
