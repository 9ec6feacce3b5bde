// Stand-in of the mobile platform's server: one request as the stand-in received it, kept in StandInServer.Requests.
using System;
using System.Collections.Generic;
using System.Text;

namespace dornedex.Server
{
    /// <summary>A request the stand-in server received, and what it answered.</summary>
    public sealed class ServerRequest
    {
        public string Method { get; internal set; }
        /// <summary>True when the request line carried an absolute URI (the client used the server as its proxy).</summary>
        public bool ProxyForm { get; internal set; }
        /// <summary>Host the request was for (from the absolute URI or the Host header), without port.</summary>
        public string Host { get; internal set; }
        /// <summary>Path without the leading slash and without the query, unescaped, e.g. "feedconverter/get".</summary>
        public string Path { get; internal set; }
        /// <summary>Query string without '?', or "".</summary>
        public string Query { get; internal set; }
        /// <summary>Request body as UTF-8 text ("" when none).</summary>
        public string Body { get; internal set; }
        /// <summary>Fields of an application/x-www-form-urlencoded body (or of the query for GET), decoded.</summary>
        public IReadOnlyDictionary<string, string> Form { get; internal set; }
        public int Status { get; internal set; }
        public int ResponseLength { get; internal set; }
        /// <summary>True when the answer was an empty body because the client's md5 matched.</summary>
        public bool NotModified { get; internal set; }
        /// <summary>What the server made of it, e.g. "config demo infos" or "feed feeds/news.xml lat=45.1 lon=9.2".</summary>
        public string Note { get; internal set; }

        public string FormValue(string name)
        {
            string v;
            return Form != null && Form.TryGetValue(name, out v) ? v : null;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(Method).Append(' ').Append('/').Append(Path);
            if (!string.IsNullOrEmpty(Query)) sb.Append('?').Append(Query);
            if (ProxyForm) sb.Append(" (proxy, ").Append(Host).Append(')');
            sb.Append(" -> ").Append(Status);
            if (NotModified) sb.Append(" empty (md5 matches)");
            else sb.Append(" ").Append(ResponseLength).Append(" bytes");
            if (!string.IsNullOrEmpty(Note)) sb.Append(" | ").Append(Note);
            return sb.ToString();
        }
    }

    /// <summary>A push channel registration received on push/registerWindows/&lt;id&gt;.</summary>
    public sealed class PushRegistration
    {
        public string AppId { get; internal set; }
        public string DeviceUid { get; internal set; }
        public string AppName { get; internal set; }
        public string Url { get; internal set; }
        public string Version { get; internal set; }

        public override string ToString()
        {
            return "push registration app=" + AppId + " deviceuid=" + DeviceUid + " appname=" + AppName + " url=" + Url + " version=" + Version;
        }
    }
}
