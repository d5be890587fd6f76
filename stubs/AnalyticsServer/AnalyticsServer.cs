// Stand-in for the analytics servers that InAppAnalytics talks to: the configuration service,
// which answers a configurationRequest with the collector's address, and the collector, which
// accepts posted event bundles and keeps them. Both listen on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Xml.Linq;

namespace AnalyticsServer
{
    /// <summary>
    /// The configuration service at ConfigUri and the collector at CollectorUri.
    /// </summary>
    public class AnalyticsServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly List<string> received = new List<string>();
        int configRequests;
        int rejected;

        public AnalyticsServer()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string root = "http://127.0.0.1:" + port + "/";
            ConfigUri = new Uri(root + "config/");
            CollectorUri = new Uri(root + "collector/");
            listener.Prefixes.Add(root);
            listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "AnalyticsServer" }.Start();
        }

        public Uri ConfigUri { get; private set; }
        public Uri CollectorUri { get; private set; }

        /// <summary>
        /// The collector address the configuration service gives: null gives this server's own
        /// collector, an empty string turns the clients' kill switch on.
        /// </summary>
        public string AnnouncedCollector { get; set; }

        /// <summary>
        /// How long, in minutes, a client may keep the configuration.
        /// </summary>
        public int ExpirationMinutes { get; set; } = 30;

        /// <summary>
        /// The status the collector answers a valid bundle with.
        /// </summary>
        public HttpStatusCode CollectorStatus { get; set; } = HttpStatusCode.OK;

        public int ConfigRequests
        {
            get { return configRequests; }
        }

        /// <summary>
        /// Posts whose body was not a valid JSON envelope.
        /// </summary>
        public int Rejected
        {
            get { return rejected; }
        }

        /// <summary>
        /// The JSON envelopes the collector has accepted, in order.
        /// </summary>
        public List<string> Received
        {
            get
            {
                lock (received)
                {
                    return new List<string>(received);
                }
            }
        }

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
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                string path = context.Request.Url.AbsolutePath;
                byte[] answer = new byte[0];
                if (path.StartsWith(ConfigUri.AbsolutePath))
                {
                    answer = Encoding.UTF8.GetBytes(Configure(body, context.Response));
                }
                else if (path.StartsWith(CollectorUri.AbsolutePath))
                {
                    context.Response.StatusCode = (int)Collect(body);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Answers a configurationRequest with the collector's address; anything else is a 400.
        /// </summary>
        string Configure(string body, HttpListenerResponse response)
        {
            try
            {
                if (XDocument.Parse(body).Root.Name.LocalName != "configurationRequest")
                {
                    throw new FormatException();
                }
            }
            catch (Exception)
            {
                response.StatusCode = 400;
                return "";
            }
            Interlocked.Increment(ref configRequests);
            response.ContentType = "text/xml";
            return new XElement("configurationResponse",
                new XAttribute("expirationDelta", ExpirationMinutes),
                new XElement("clientConfiguration",
                    new XElement("details",
                        new XElement("detail", new XAttribute("id", "analytics_server"),
                            new XElement("detail", new XAttribute("id", "uri"),
                                new XAttribute("value", AnnouncedCollector ?? CollectorUri.ToString())))))).ToString();
        }

        /// <summary>
        /// Keeps a posted form "e=&lt;JSON envelope&gt;"; a body that is not one is a 400.
        /// </summary>
        HttpStatusCode Collect(string body)
        {
            string json = body.StartsWith("e=") ? WebUtility.UrlDecode(body.Substring(2)) : null;
            try
            {
                using (JsonDocument document = JsonDocument.Parse(json ?? ""))
                {
                    document.RootElement.GetProperty("e").GetProperty("b");
                }
            }
            catch (Exception)
            {
                Interlocked.Increment(ref rejected);
                return HttpStatusCode.BadRequest;
            }
            lock (received)
            {
                received.Add(json);
            }
            return CollectorStatus;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
