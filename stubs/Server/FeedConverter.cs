// Stand-in of the mobile platform's server: its feed converter, turning an RSS 2.0 file into the XMLFeed JSON the app reads.
using System;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace dornedex.Server
{
    /// <summary>
    /// RSS 2.0 → {"infos":{"type","css","header"},"items":[...]}. Each item carries the XMLItem
    /// members (title, description, data, thumb, link, content, show) and also the Categoria
    /// members (nome, img, descrizione, layoutoption, pageoption, option, child), so a feed opened
    /// by a category of urltype "feeds" reads as sub-categories too (XMLFeed.LoadChild).
    /// Per item: content = content:encoded, else the media:content / enclosure address; thumb =
    /// media:thumbnail, else an image enclosure, else the client's default thumb; show = mp:show,
    /// else "content" (has content:encoded), "insidelink" (link on the platform host), "link"
    /// (other link) or "none". As a category: a video enclosure gives option {type:"video", url};
    /// an item with a link gives option {type:"site", open:"inside", url:link}. Channel elements
    /// mp:type, mp:css, mp:header fill infos (type defaults to "rss").
    /// </summary>
    public static class FeedConverter
    {
        public static readonly XNamespace Content = "http://purl.org/rss/1.0/modules/content/";
        public static readonly XNamespace Media = "http://search.yahoo.com/mrss/";
        /// <summary>The platform's own RSS extension namespace (show, css, header, type).</summary>
        public static readonly XNamespace Mp = "http://www.mobileplatform.example/rss";

        static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            WriteIndented = false
        };

        public static string Convert(string rssXml, string defaultThumb)
        {
            XDocument doc = XDocument.Parse(rssXml);
            XElement channel = doc.Root.Element("channel");
            if (channel == null) throw new FormatException("not an RSS 2.0 document: no channel");

            var infos = new JsonObject
            {
                ["type"] = Text(channel.Element(Mp + "type")) ?? "rss",
                ["css"] = Text(channel.Element(Mp + "css")) ?? "",
                ["header"] = Text(channel.Element(Mp + "header")) ?? ""
            };

            var items = new JsonArray();
            foreach (XElement item in channel.Elements("item"))
                items.Add(ConvertItem(item, defaultThumb));

            var root = new JsonObject { ["infos"] = infos, ["items"] = items };
            return root.ToJsonString(Options);
        }

        static JsonObject ConvertItem(XElement item, string defaultThumb)
        {
            string title = Text(item.Element("title")) ?? "";
            string description = Text(item.Element("description")) ?? "";
            string data = Text(item.Element("pubDate")) ?? "";
            string link = Text(item.Element("link")) ?? "";
            string encoded = Text(item.Element(Content + "encoded"));

            XElement enclosure = item.Element("enclosure");
            XElement mediaContent = item.Element(Media + "content");
            string mediaUrl = Attr(mediaContent, "url") ?? Attr(enclosure, "url");
            string mediaType = Attr(mediaContent, "type") ?? Attr(enclosure, "type") ?? "";

            string content = encoded ?? mediaUrl ?? "";

            string thumb = Attr(item.Element(Media + "thumbnail"), "url");
            if (thumb == null && mediaUrl != null && mediaType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
                thumb = mediaUrl;
            if (thumb == null) thumb = defaultThumb ?? "";

            string show = Text(item.Element(Mp + "show"));
            if (show == null)
            {
                if (encoded != null) show = "content";
                else if (IsPlatformUrl(link)) show = "insidelink";
                else if (link != "") show = "link";
                else show = "none";
            }

            JsonObject option;
            if (mediaUrl != null && mediaType.StartsWith("video/", StringComparison.OrdinalIgnoreCase))
                option = new JsonObject { ["type"] = "video", ["url"] = mediaUrl };
            else if (link != "")
                option = new JsonObject { ["type"] = "site", ["open"] = "inside", ["url"] = link };
            else
                option = new JsonObject();

            return new JsonObject
            {
                ["title"] = title,
                ["description"] = description,
                ["data"] = data,
                ["thumb"] = thumb,
                ["link"] = link,
                ["content"] = content,
                ["show"] = show,
                ["nome"] = title,
                ["img"] = RelativeToPlatform(thumb),
                ["descrizione"] = description,
                ["layoutoption"] = new JsonObject(),
                ["pageoption"] = new JsonObject(),
                ["option"] = option,
                ["child"] = new JsonArray()
            };
        }

        static bool IsPlatformUrl(string url)
        {
            Uri u;
            return Uri.TryCreate(url, UriKind.Absolute, out u) && string.Equals(u.Host, StandInServer.PlatformHost, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Categoria.img is always put after App.baseURL, so platform addresses become relative paths.</summary>
        static string RelativeToPlatform(string url)
        {
            Uri u;
            if (Uri.TryCreate(url, UriKind.Absolute, out u) && string.Equals(u.Host, StandInServer.PlatformHost, StringComparison.OrdinalIgnoreCase))
                return u.PathAndQuery.TrimStart('/');
            return url;
        }

        static string Text(XElement e)
        {
            return e == null ? null : e.Value.Trim();
        }

        static string Attr(XElement e, string name)
        {
            if (e == null) return null;
            XAttribute a = e.Attribute(name);
            return a == null ? null : a.Value.Trim();
        }
    }
}
