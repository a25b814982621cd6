// Stand-in for the outside servers the app calls: a plain HTTP server on 127.0.0.1. The shell points
// the app's HTTP traffic at it as a proxy (WebRequest.DefaultWebProxy), so the code's URLs stay as
// they are; each request is answered by the first route whose pattern matches "host/path".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace LocalServer
{
    public sealed partial class Request
    {
        public string Method, Host, Path, Query;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body;
        /// <summary>The route pattern's match (its groups).</summary>
        public Match Match;
    }

    public sealed partial class Response
    {
        public int Status = 200;
        public string ContentType = "application/octet-stream";
        public byte[] Body = new byte[0];
        /// <summary>More response headers (e.g. Location).</summary>
        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        public static Response Text(string text, string type = "application/json; charset=utf-8") { return new Response { ContentType = type, Body = Encoding.UTF8.GetBytes(text) }; }
        public static Response Bytes(byte[] body, string type) { return new Response { ContentType = type, Body = body }; }
        public static Response NotFound() { return new Response { Status = 404, ContentType = "text/plain", Body = Encoding.UTF8.GetBytes("not found") }; }
    }

    public static partial class Server
    {
        static readonly List<(string Method, Regex Pattern, Func<Request, Response> Handle)> routes = new List<(string, Regex, Func<Request, Response>)>();
        static TcpListener listener;

        /// <summary>The folder of the server's data files (beside the assembly).</summary>
        public static string DataRoot { get { return AppContext.BaseDirectory; } }

        /// <summary>Adds a route: method ("GET", "POST"), a regex matched against "host/path" (no query).</summary>
        public static void Add(string method, string pattern, Func<Request, Response> handle)
        {
            lock (routes) routes.Add((method, new Regex(pattern, RegexOptions.IgnoreCase), handle));
        }

        /// <summary>Starts the server once; returns its address (http://127.0.0.1:port/).</summary>
        public static Uri Start()
        {
            lock (routes)
            {
                if (listener == null)
                {
                    AddMaterialRoutes();
                    AddAccountRoutes();
                    AddFeedbackRoutes();
                    listener = new TcpListener(IPAddress.Loopback, 0);
                    listener.Start();
                    Task.Run(Accept);
                }
                return new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/");
            }
        }

        static async Task Accept()
        {
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client));
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            {
                Stream stream = new BufferedStream(client.GetStream());
                Response response;
                try
                {
                    Request request = ReadRequest(stream);
                    // An https address comes through the proxy as CONNECT; its request then comes inside the tunnel.
                    if (request.Method == "CONNECT") { stream = Tunnel(stream); request = ReadRequest(stream); }
                    var route = routes.FirstOrDefault(r => r.Method == request.Method && r.Pattern.IsMatch(request.Host + request.Path));
                    if (route.Handle == null) response = Response.NotFound();
                    else { request.Match = route.Pattern.Match(request.Host + request.Path); response = route.Handle(request) ?? Response.NotFound(); }
                }
                catch (Exception x) { response = new Response { Status = 500, ContentType = "text/plain", Body = Encoding.UTF8.GetBytes(x.Message) }; }
                string head = "HTTP/1.1 " + response.Status + " " + (HttpStatusCode)response.Status + "\r\nContent-Type: " + response.ContentType +
                    "\r\nContent-Length: " + response.Body.Length + string.Concat(response.Headers.Select(h => "\r\n" + h.Key + ": " + h.Value)) + "\r\nConnection: close\r\n\r\n";
                stream.Write(Encoding.UTF8.GetBytes(head));
                stream.Write(response.Body);
                stream.Flush();
                stream.Dispose();
            }
        }

        /// <summary>Reads the request line (origin or absolute form, as a proxy gets it), headers and body.</summary>
        static Request ReadRequest(Stream stream)
        {
            string[] line = ReadLine(stream).Split(' ');
            var request = new Request { Method = line[0] };
            string h;
            while ((h = ReadLine(stream)).Length > 0)
            {
                int colon = h.IndexOf(':');
                request.Headers[h.Substring(0, colon).Trim()] = h.Substring(colon + 1).Trim();
            }
            if (request.Method == "CONNECT") return request;
            Uri uri = line[1].StartsWith("/") ? new Uri("http://" + request.Headers["Host"] + line[1]) : new Uri(line[1]);
            request.Host = uri.Host.ToLowerInvariant();
            request.Path = uri.AbsolutePath;
            request.Query = uri.Query.TrimStart('?');
            string length;
            request.Body = new byte[request.Headers.TryGetValue("Content-Length", out length) ? int.Parse(length) : 0];
            for (int read = 0, n; read < request.Body.Length; read += n)
                if ((n = stream.Read(request.Body, read, request.Body.Length - read)) == 0) break;
            return request;
        }

        static string ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n') if (b != '\r') bytes.Add((byte)b);
            return Encoding.UTF8.GetString(bytes.ToArray());
        }
    }
}
