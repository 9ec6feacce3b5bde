// Stand-in of the mobile platform's server (www.mobileplatform.example): a small HTTP/1.1 server on 127.0.0.1 answering what the app sends, from data/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace dornedex.Server
{
    /// <summary>
    /// The platform server as the app uses it. Answers origin-form ("GET /path HTTP/1.1") and
    /// proxy-form ("GET http://www.mobileplatform.example/path HTTP/1.1") requests alike, so a
    /// client can use it as its HTTP proxy and keep App.baseURL.
    /// <list type="bullet">
    /// <item>POST feedconverter/getJSON (url=&lt;base&gt;app/getInfosWindows/&lt;id&gt;/infos|styles, md5):
    /// data/apps/&lt;id&gt;/infos.json or styles.json; empty body when md5 matches; 404 for an unknown id.</item>
    /// <item>POST feedconverter/get (url=…&amp;md5&amp;thumb&amp;id&amp;latitude&amp;longitude, or pid=…):
    /// the RSS 2.0 file data/&lt;url path&gt; (or the one data/feeds/pids.txt names for the pid)
    /// converted by FeedConverter; empty body when md5 matches; 404 when there is no such feed.</item>
    /// <item>POST push/registerWindows/&lt;id&gt; (deviceuid, appname, url, version): recorded in Registrations.</item>
    /// <item>GET ad/getAd/&lt;id&gt;: data/ad.html.</item>
    /// <item>any other GET: the file under data/; a missing image (.png .jpg .jpeg .gif) is a blank
    /// placeholder PNG, missing media (.mp3 .mp4 .wmv .wma .aac .m4a) an empty body; else 404.</item>
    /// </list>
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        public const string PlatformHost = "www.mobileplatform.example";
        public const string BaseUrl = "http://www.mobileplatform.example/";

        readonly object gate = new object();
        readonly List<ServerRequest> requests = new List<ServerRequest>();
        readonly List<PushRegistration> registrations = new List<PushRegistration>();
        readonly List<TcpClient> clients = new List<TcpClient>();
        TcpListener listener;
        Task acceptTask;
        CancellationTokenSource stopping;
        volatile bool running;

        /// <param name="dataDirectory">Folder with apps/, feeds/ …; null = the data/ folder next to Server.dll.</param>
        public StandInServer(string dataDirectory = null)
        {
            DataDirectory = Path.GetFullPath(dataDirectory ?? DefaultDataDirectory());
        }

        static string DefaultDataDirectory()
        {
            string nextToAssembly = Path.Combine(Path.GetDirectoryName(typeof(StandInServer).Assembly.Location) ?? AppContext.BaseDirectory, "data");
            if (Directory.Exists(nextToAssembly)) return nextToAssembly;
            return Path.Combine(AppContext.BaseDirectory, "data");
        }

        public string DataDirectory { get; private set; }
        public int Port { get; private set; }
        /// <summary>http://127.0.0.1:port/ — give it to WebRequest.DefaultWebProxy / http_proxy.</summary>
        Uri ProxyUri { get { return new Uri("http://127.0.0.1:" + Port + "/"); } }
        /// <summary>A proxy pointing at this server, for WebRequest.DefaultWebProxy and HttpClient.DefaultProxy.</summary>
        public IWebProxy Proxy { get { return new WebProxy(ProxyUri); } }
        /// <summary>Where each request (and each push registration) is written as one line; null = nowhere.</summary>
        public TextWriter Output { get; set; }

        /// <summary>App IDs in data/apps/.</summary>
        public IReadOnlyList<string> AppIds
        {
            get
            {
                string dir = Path.Combine(DataDirectory, "apps");
                if (!Directory.Exists(dir)) return new string[0];
                return Directory.GetDirectories(dir).Select(Path.GetFileName).OrderBy(s => s, StringComparer.Ordinal).ToArray();
            }
        }

        /// <summary>Snapshot of the requests received so far, oldest first.</summary>
        public IReadOnlyList<ServerRequest> Requests { get { lock (gate) return requests.ToArray(); } }
        /// <summary>Snapshot of the push registrations received so far.</summary>
        public IReadOnlyList<PushRegistration> Registrations { get { lock (gate) return registrations.ToArray(); } }

        /// <summary>Waits until a request matching the test has been answered (also one already logged); null on timeout.</summary>
        public ServerRequest WaitForRequest(Func<ServerRequest, bool> match)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(10000);
            while (true)
            {
                lock (gate)
                {
                    foreach (ServerRequest r in requests) if (match(r)) return r;
                    TimeSpan left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero) return null;
                    Monitor.Wait(gate, left);
                }
            }
        }

        /// <summary>Listens on 127.0.0.1:port (0 = any free port) and returns the bound port.</summary>
        public int Start(int port = 0)
        {
            if (running) throw new InvalidOperationException("already started");
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            running = true;
            stopping = new CancellationTokenSource();
            acceptTask = Task.Run(() => AcceptLoop(stopping.Token));
            return Port;
        }

        public void Stop()
        {
            if (!running) return;
            running = false;
            stopping.Cancel();
            try { listener.Stop(); } catch (SocketException) { }
            lock (gate)
            {
                foreach (TcpClient c in clients) { try { c.Close(); } catch (Exception) { } }
                clients.Clear();
            }
            try { acceptTask.Wait(2000); } catch (AggregateException) { }
        }

        public void Dispose() { Stop(); }

        // ---------------------------------------------------------------- content, also for tests

        /// <summary>Lower-case hex MD5 of the UTF-8 bytes of text (what the app sends as md5).</summary>
        public static string Md5Hex(string text)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(text ?? ""));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        /// <summary>The JSON text sent for an app's "infos" or "styles", or null for an unknown id / part.</summary>
        string GetAppJson(string appId, string part)
        {
            if (string.IsNullOrEmpty(appId) || (part != "infos" && part != "styles")) return null;
            if (appId.IndexOfAny(new[] { '/', '\\' }) >= 0 || appId == "." || appId == "..") return null;
            string file = Path.Combine(DataDirectory, "apps", appId, part + ".json");
            return File.Exists(file) ? File.ReadAllText(file, Encoding.UTF8) : null;
        }

        /// <summary>Path (relative to data/) of the RSS file for a feed url (absolute or relative) or pid; null if none.</summary>
        string FindFeed(string url, int pid)
        {
            string rel;
            if (pid != 0)
            {
                rel = null;
                string map = Path.Combine(DataDirectory, "feeds", "pids.txt");
                if (File.Exists(map))
                {
                    foreach (string line in File.ReadAllLines(map))
                    {
                        string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length == 2 && !parts[0].StartsWith("#") && parts[0] == pid.ToString(CultureInfo.InvariantCulture)) rel = parts[1];
                    }
                }
            }
            else
            {
                if (string.IsNullOrEmpty(url)) return null;
                Uri u;
                rel = Uri.TryCreate(url, UriKind.Absolute, out u) ? Uri.UnescapeDataString(u.AbsolutePath) : url.Split('?')[0];
                rel = rel.TrimStart('/');
            }
            if (rel == null) return null;
            string full = DataPath(rel);
            return full != null && File.Exists(full) ? rel : null;
        }

        /// <summary>A blank placeholder PNG (1×1, light grey), made on the fly.</summary>
        public static byte[] PlaceholderPng()
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, 1); WriteBE(ihdr, 4, 1);
            ihdr[8] = 8; ihdr[9] = 2; // 8-bit RGB
            PngChunk(png, "IHDR", ihdr);
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                z.Write(new byte[] { 0, 0xDD, 0xDD, 0xDD }, 0, 4); // filter 0 + one grey pixel
            PngChunk(png, "IDAT", raw.ToArray());
            PngChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void PngChunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4]; WriteBE(len, 0, (uint)data.Length);
            s.Write(len, 0, 4);
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = Crc32(typeBytes, 0xFFFFFFFF);
            crc = Crc32(data, crc) ^ 0xFFFFFFFF;
            var c = new byte[4]; WriteBE(c, 0, crc);
            s.Write(c, 0, 4);
        }

        static uint Crc32(byte[] data, uint crc)
        {
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return crc;
        }

        static void WriteBE(byte[] b, int o, uint v)
        {
            b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
        }

        /// <summary>Full path under data/ for a relative path, or null if it leaves data/.</summary>
        string DataPath(string rel)
        {
            string full = Path.GetFullPath(Path.Combine(DataDirectory, rel.Replace('\\', '/')));
            string root = DataDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()) ? DataDirectory : DataDirectory + Path.DirectorySeparatorChar;
            return full.StartsWith(root, StringComparison.Ordinal) ? full : null;
        }

        // ---------------------------------------------------------------- HTTP

        async Task AcceptLoop(CancellationToken token)
        {
            while (running)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(token).ConfigureAwait(false); }
                catch (OperationCanceledException) { break; }
                catch (SocketException) { break; }
                catch (ObjectDisposedException) { break; }
                lock (gate) clients.Add(client);
                _ = Task.Run(() => Serve(client));
            }
        }

        sealed class Response
        {
            public int Status = 200;
            public string ContentType = "text/plain; charset=utf-8";
            public byte[] Body = new byte[0];
            public bool NotModified;
            public string Note;
        }

        void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream net = client.GetStream())
                {
                    var input = new BufferedStream(net);
                    while (running)
                    {
                        string requestLine = ReadLine(input);
                        if (requestLine == null) break;
                        if (requestLine.Length == 0) continue;
                        string[] parts = requestLine.Split(' ');
                        if (parts.Length != 3 || !parts[2].StartsWith("HTTP/1."))
                        {
                            Send(net, new Response { Status = 400, Body = Encoding.UTF8.GetBytes("bad request line\n") }, false, false);
                            break;
                        }
                        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        string line;
                        while (!string.IsNullOrEmpty(line = ReadLine(input)))
                        {
                            int colon = line.IndexOf(':');
                            if (colon > 0) headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                        }
                        if (line == null) break;

                        string v;
                        if (headers.TryGetValue("Expect", out v) && v.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                        {
                            byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                            net.Write(cont, 0, cont.Length);
                        }
                        byte[] body = ReadBody(input, headers);

                        bool http10 = parts[2] == "HTTP/1.0";
                        bool keepAlive = !http10;
                        if (headers.TryGetValue("Connection", out v) || headers.TryGetValue("Proxy-Connection", out v))
                        {
                            if (v.Equals("close", StringComparison.OrdinalIgnoreCase)) keepAlive = false;
                            else if (v.Equals("keep-alive", StringComparison.OrdinalIgnoreCase)) keepAlive = true;
                        }

                        ServerRequest req;
                        try { req = Parse(parts[0], parts[1], headers, body); }
                        catch (UriFormatException)
                        {
                            Send(net, new Response { Status = 400, Body = Encoding.UTF8.GetBytes("bad request target\n") }, false, false);
                            break;
                        }
                        Response resp;
                        try { resp = Handle(req); }
                        catch (Exception ex)
                        {
                            resp = new Response { Status = 500, Body = Encoding.UTF8.GetBytes(ex.GetType().Name + ": " + ex.Message + "\n"), Note = "error " + ex.Message };
                        }
                        Send(net, resp, keepAlive, req.Method == "HEAD");
                        Record(req, resp);
                        if (!keepAlive) break;
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
            finally
            {
                lock (gate) clients.Remove(client);
            }
        }

        static string ReadLine(Stream s)
        {
            var bytes = new List<byte>();
            while (true)
            {
                int b = s.ReadByte();
                if (b < 0) return bytes.Count == 0 ? null : Encoding.UTF8.GetString(bytes.ToArray());
                if (b == '\n') break;
                bytes.Add((byte)b);
                if (bytes.Count > 65536) throw new IOException("line too long");
            }
            if (bytes.Count > 0 && bytes[bytes.Count - 1] == '\r') bytes.RemoveAt(bytes.Count - 1);
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        static byte[] ReadBody(Stream s, Dictionary<string, string> headers)
        {
            string v;
            if (headers.TryGetValue("Transfer-Encoding", out v) && v.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                var body = new MemoryStream();
                while (true)
                {
                    string sizeLine = ReadLine(s);
                    if (sizeLine == null) throw new IOException("truncated chunked body");
                    int size = int.Parse(sizeLine.Split(';')[0].Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    if (size == 0)
                    {
                        string trailer;
                        while (!string.IsNullOrEmpty(trailer = ReadLine(s))) { }
                        break;
                    }
                    body.Write(ReadExactly(s, size), 0, size);
                    ReadLine(s);
                }
                return body.ToArray();
            }
            if (headers.TryGetValue("Content-Length", out v))
            {
                int len = int.Parse(v, CultureInfo.InvariantCulture);
                return ReadExactly(s, len);
            }
            return new byte[0];
        }

        static byte[] ReadExactly(Stream s, int count)
        {
            var buf = new byte[count];
            int got = 0;
            while (got < count)
            {
                int n = s.Read(buf, got, count - got);
                if (n <= 0) throw new IOException("truncated body");
                got += n;
            }
            return buf;
        }

        static void Send(Stream net, Response r, bool keepAlive, bool head)
        {
            var sb = new StringBuilder();
            sb.Append("HTTP/1.1 ").Append(r.Status).Append(' ').Append(Reason(r.Status)).Append("\r\n");
            sb.Append("Server: dornedex stand-in platform server\r\n");
            sb.Append("Content-Type: ").Append(r.ContentType).Append("\r\n");
            sb.Append("Content-Length: ").Append(r.Body.Length).Append("\r\n");
            sb.Append("Cache-Control: no-cache\r\n");
            sb.Append("Connection: ").Append(keepAlive ? "keep-alive" : "close").Append("\r\n\r\n");
            byte[] head1 = Encoding.ASCII.GetBytes(sb.ToString());
            net.Write(head1, 0, head1.Length);
            if (!head && r.Body.Length > 0) net.Write(r.Body, 0, r.Body.Length);
            net.Flush();
        }

        static string Reason(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 400: return "Bad Request";
                case 404: return "Not Found";
                case 405: return "Method Not Allowed";
                case 500: return "Internal Server Error";
                case 502: return "Bad Gateway";
                default: return "Status";
            }
        }

        static ServerRequest Parse(string method, string target, Dictionary<string, string> headers, byte[] body)
        {
            var req = new ServerRequest
            {
                Method = method.ToUpperInvariant(),
                Body = Encoding.UTF8.GetString(body)
            };
            string pathAndQuery;
            if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || target.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                req.ProxyForm = true;
                var u = new Uri(target);
                req.Host = u.Host;
                pathAndQuery = u.PathAndQuery;
            }
            else
            {
                string host;
                headers.TryGetValue("Host", out host);
                host = host ?? "";
                int colon = host.LastIndexOf(':');
                req.Host = colon > 0 && !host.EndsWith("]") ? host.Substring(0, colon) : host;
                pathAndQuery = target;
            }
            int q = pathAndQuery.IndexOf('?');
            string path = q >= 0 ? pathAndQuery.Substring(0, q) : pathAndQuery;
            req.Query = q >= 0 ? pathAndQuery.Substring(q + 1) : "";
            req.Path = Uri.UnescapeDataString(path).TrimStart('/');

            string contentType;
            headers.TryGetValue("Content-Type", out contentType);
            if (req.Method == "POST" && (contentType == null || contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase)))
                req.Form = ParseForm(req.Body);
            else
                req.Form = ParseForm(req.Query);
            return req;
        }

        /// <summary>Decodes a=b&amp;c=d (plus as space, %XX escapes); a later duplicate wins.</summary>
        static Dictionary<string, string> ParseForm(string text)
        {
            var form = new Dictionary<string, string>(StringComparer.Ordinal);
            if (string.IsNullOrEmpty(text)) return form;
            foreach (string pair in text.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string k = eq >= 0 ? pair.Substring(0, eq) : pair;
                string val = eq >= 0 ? pair.Substring(eq + 1) : "";
                form[WebUtility.UrlDecode(k)] = WebUtility.UrlDecode(val);
            }
            return form;
        }

        void Record(ServerRequest req, Response resp)
        {
            req.Status = resp.Status;
            req.ResponseLength = resp.Body.Length;
            req.NotModified = resp.NotModified;
            req.Note = resp.Note;
            lock (gate) { requests.Add(req); Monitor.PulseAll(gate); }
            WriteLine(req.ToString());
        }

        void WriteLine(string line)
        {
            TextWriter w = Output;
            if (w == null) return;
            lock (w) w.WriteLine(line);
        }

        // ---------------------------------------------------------------- routing

        Response Handle(ServerRequest req)
        {
            if (req.ProxyForm && !string.Equals(req.Host, PlatformHost, StringComparison.OrdinalIgnoreCase))
                return Text(502, "the stand-in server only answers for " + PlatformHost + "\n", "not the platform host: " + req.Host);

            string path = req.Path;
            if (path.Equals("feedconverter/getJSON", StringComparison.OrdinalIgnoreCase))
                return req.Method == "POST" || req.Method == "GET" ? GetJson(req) : Text(405, "POST\n", null);
            if (path.Equals("feedconverter/get", StringComparison.OrdinalIgnoreCase))
                return req.Method == "POST" || req.Method == "GET" ? GetFeed(req) : Text(405, "POST\n", null);
            if (path.StartsWith("push/registerWindows/", StringComparison.OrdinalIgnoreCase))
                return req.Method == "POST" ? Register(req, path.Substring("push/registerWindows/".Length)) : Text(405, "POST\n", null);

            if (req.Method != "GET" && req.Method != "HEAD") return Text(405, "GET\n", null);

            if (path.StartsWith("ad/getAd/", StringComparison.OrdinalIgnoreCase))
            {
                string id = path.Substring("ad/getAd/".Length);
                string ad = Path.Combine(DataDirectory, "ad.html");
                if (GetAppJson(id, "infos") == null || !File.Exists(ad)) return Text(404, "no ad\n", "ad for unknown app " + id);
                return new Response { ContentType = "text/html; charset=utf-8", Body = File.ReadAllBytes(ad), Note = "ad " + id };
            }
            return GetFile(path);
        }

        Response GetJson(ServerRequest req)
        {
            string url = req.FormValue("url") ?? "";
            string md5 = req.FormValue("md5") ?? "";
            Uri u;
            string p = Uri.TryCreate(url, UriKind.Absolute, out u) ? Uri.UnescapeDataString(u.AbsolutePath).TrimStart('/') : url.TrimStart('/');
            const string prefix = "app/getInfosWindows/";
            string appId = null, part = null;
            if (p.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                string rest = p.Substring(prefix.Length);
                int slash = rest.LastIndexOf('/');
                if (slash > 0) { appId = rest.Substring(0, slash); part = rest.Substring(slash + 1); }
            }
            string json = GetAppJson(appId, part);
            if (json == null) return Text(404, "no such app\n", "config: unknown app or part in url=" + url);
            string note = "config " + appId + " " + part + (md5 == "" ? " (no md5)" : " md5=" + md5);
            return JsonUnlessCached(json, md5, note);
        }

        Response GetFeed(ServerRequest req)
        {
            string url = req.FormValue("url");
            string pidText = req.FormValue("pid");
            int pid = 0;
            if (!string.IsNullOrEmpty(pidText)) int.TryParse(pidText, NumberStyles.Integer, CultureInfo.InvariantCulture, out pid);
            string md5 = req.FormValue("md5") ?? "";
            string note = "feed " + (pid != 0 ? "pid=" + pid : "url=" + url)
                + " id=" + req.FormValue("id") + " thumb=" + req.FormValue("thumb")
                + " latitude=" + req.FormValue("latitude") + " longitude=" + req.FormValue("longitude")
                + (md5 == "" ? " (no md5)" : " md5=" + md5);
            string rel = FindFeed(url, pid);
            if (rel == null) return Text(404, "no such feed\n", note + " -> no such feed");
            string json = FeedConverter.Convert(File.ReadAllText(DataPath(rel), Encoding.UTF8), req.FormValue("thumb") ?? "");
            note += " -> " + rel;
            return JsonUnlessCached(json, md5, note);
        }

        Response Register(ServerRequest req, string appId)
        {
            var reg = new PushRegistration
            {
                AppId = appId,
                DeviceUid = req.FormValue("deviceuid"),
                AppName = req.FormValue("appname"),
                Url = req.FormValue("url"),
                Version = req.FormValue("version")
            };
            lock (gate) registrations.Add(reg);
            return Text(200, "OK", reg.ToString());
        }

        Response GetFile(string path)
        {
            string full = path.Length == 0 ? null : DataPath(path);
            if (full != null && File.Exists(full))
                return new Response { ContentType = ContentTypeOf(full), Body = File.ReadAllBytes(full) };
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".gif")
                return new Response { ContentType = "image/png", Body = PlaceholderPng(), Note = "placeholder image" };
            if (ext == ".mp3" || ext == ".mp4" || ext == ".wmv" || ext == ".wma" || ext == ".aac" || ext == ".m4a")
                return new Response { ContentType = ContentTypeOf(path), Note = "placeholder media (empty)" };
            return Text(404, "not found\n", null);
        }

        static string ContentTypeOf(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".html": case ".htm": return "text/html; charset=utf-8";
                case ".json": return "application/json; charset=utf-8";
                case ".xml": return "application/rss+xml; charset=utf-8";
                case ".css": return "text/css; charset=utf-8";
                case ".txt": return "text/plain; charset=utf-8";
                case ".png": return "image/png";
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".gif": return "image/gif";
                case ".mp3": return "audio/mpeg";
                case ".wma": return "audio/x-ms-wma";
                case ".aac": return "audio/aac";
                case ".m4a": return "audio/mp4";
                case ".mp4": return "video/mp4";
                case ".wmv": return "video/x-ms-wmv";
                default: return "application/octet-stream";
            }
        }

        static Response Text(int status, string text, string note)
        {
            return new Response { Status = status, Body = Encoding.UTF8.GetBytes(text), Note = note };
        }

        /// <summary>The app's md5 rule: an empty body when md5 is that of the text the client already holds.</summary>
        static Response JsonUnlessCached(string json, string md5, string note)
        {
            if (md5 != "" && string.Equals(md5, Md5Hex(json), StringComparison.OrdinalIgnoreCase))
                return new Response { ContentType = "application/json; charset=utf-8", NotModified = true, Note = note };
            return Json(json, note);
        }

        static Response Json(string json, string note)
        {
            return new Response { ContentType = "application/json; charset=utf-8", Body = Encoding.UTF8.GetBytes(json), Note = note };
        }
    }
}
