// Stand-in for the map data server that Maploader's library talks to: serves the files of a
// folder (the version list versions.xml, the region catalogue catalog.xml and the region
// archives) over HTTP on 127.0.0.1, with byte ranges so that a download can resume.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MapDataServer
{
    public class MapDataServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string folder;

        /// <summary>
        /// Serves a folder on a port of 127.0.0.1; port 0 takes a free one.
        /// </summary>
        public MapDataServer(string folder, int port = 0)
        {
            this.folder = Path.GetFullPath(folder);
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Uri = new Uri("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add(Uri.ToString());
            listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "MapDataServer" }.Start();
        }

        public Uri Uri { get; private set; }

        /// <summary>
        /// A slow network: the pause after each 4 KB of a file; none by default.
        /// </summary>
        public TimeSpan Throttle { get; set; }

        /// <summary>
        /// How many requests it has answered.
        /// </summary>
        public int Requests { get; private set; }

        void Serve()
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
                Requests++;
                try
                {
                    Answer(context);
                }
                catch (Exception)
                {
                    // The client went away in the middle of an answer.
                }
                context.Response.Close();
            }
        }

        /// <summary>
        /// The file the path names, from the byte a "bytes=N-" range asks for; 404 for a path
        /// outside the folder or a file that is not there.
        /// </summary>
        void Answer(HttpListenerContext context)
        {
            string file = Path.GetFullPath(Path.Combine(folder, Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/'))));
            if (!file.StartsWith(folder + Path.DirectorySeparatorChar) || !File.Exists(file))
            {
                context.Response.StatusCode = 404;
                return;
            }
            byte[] data = File.ReadAllBytes(file);
            long from = 0;
            string range = context.Request.Headers["Range"];
            if (range != null && range.StartsWith("bytes=") && long.TryParse(range.Substring(6).TrimEnd('-'), out from) && from > 0 && from < data.Length)
            {
                context.Response.StatusCode = 206;
                context.Response.AddHeader("Content-Range", "bytes " + from + "-" + (data.Length - 1) + "/" + data.Length);
            }
            else
            {
                from = 0;
            }
            context.Response.ContentLength64 = data.Length - from;
            for (long at = from; at < data.Length; at += 4096)
            {
                context.Response.OutputStream.Write(data, (int)at, (int)Math.Min(4096, data.Length - at));
                context.Response.OutputStream.Flush();
                Thread.Sleep(Throttle);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>
        /// Serves a folder (default: the map data shipped with it) on a port, with a delay in
        /// milliseconds after each chunk, until Enter is pressed or standard input closes.
        /// </summary>
        public static void Main(string[] args)
        {
            string data = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "mapdata");
            using (MapDataServer server = new MapDataServer(data, args.Length > 1 ? int.Parse(args[1]) : 0))
            {
                server.Throttle = TimeSpan.FromMilliseconds(args.Length > 2 ? int.Parse(args[2]) : 0);
                Console.WriteLine("Serving " + data + " at " + server.Uri);
                Console.ReadLine();
            }
        }
    }
}
