// Stand-in for Silverlight's XAML markup extensions (Windows Phone 8 SDK): {StaticResource}, {Binding}, {x:Null}, {x:Type}, {x:Static}.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows.Data;
using System.Xml;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    internal static class MarkupExtensions
    {
        internal static bool IsExtension(string s)
        {
            s = s.TrimStart();
            return s.StartsWith("{", StringComparison.Ordinal) && !s.StartsWith("{}", StringComparison.Ordinal);
        }

        /// <summary>"{}text" is the escaped literal "text".</summary>
        internal static string Unescape(string s)
        {
            return s.StartsWith("{}", StringComparison.Ordinal) ? s.Substring(2) : s;
        }

        internal static object Evaluate(string text, XElement scope, Func<object, IXmlLineInfo, object> findResource)
        {
            string name;
            List<string> positional;
            List<KeyValuePair<string, string>> named;
            Split(text, scope, out name, out positional, out named);
            string local = name.Contains(":") ? name.Substring(name.IndexOf(':') + 1) : name;
            string arg = positional.Count > 0 ? positional[0] : null;
            switch (local)
            {
                case "StaticResource":
                    foreach (var kv in named) if (kv.Key == "ResourceKey") arg = kv.Value;
                    if (arg == null) throw XamlLoader.Error("StaticResource needs a key", scope);
                    return findResource(arg, scope);
                case "Null":
                case "NullExtension":
                    return null;
                case "Type":
                    return XamlLoader.ResolveTypeName(arg, scope);
                case "Static":
                {
                    int dot = arg.LastIndexOf('.');
                    Type t = XamlLoader.ResolveTypeName(arg.Substring(0, dot), scope);
                    string member = arg.Substring(dot + 1);
                    const BindingFlags f = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
                    PropertyInfo p = t.GetProperty(member, f);
                    if (p != null) return p.GetValue(null);
                    FieldInfo fi = t.GetField(member, f);
                    if (fi != null) return fi.GetValue(null);
                    throw XamlLoader.Error("No static member " + arg, scope);
                }
                case "Binding":
                {
                    var b = new Binding();
                    if (arg != null) b.Path = new PropertyPath(arg);
                    foreach (var kv in named)
                    {
                        if (kv.Key == "Path") { b.Path = new PropertyPath(kv.Value); continue; }
                        PropertyInfo p = typeof(Binding).GetProperty(kv.Key, BindingFlags.Public | BindingFlags.Instance);
                        if (p == null || !p.CanWrite) throw XamlLoader.Error("Binding has no settable property " + kv.Key, scope);
                        object v = IsExtension(kv.Value) ? Evaluate(kv.Value, scope, findResource)
                                 : TypeConverters.Convert(Unescape(kv.Value), p.PropertyType, scope);
                        p.SetValue(b, TypeConverters.Coerce(v, p.PropertyType, scope));
                    }
                    return b;
                }
                // RelativeSource, TemplateBinding and any other extension the phone's XAML parser
                // accepts end here with an error, and so does such an extension used as a
                // Binding's named value.
                default:
                    throw XamlLoader.Error("Markup extension {" + name + "} is not supported", scope);
            }
        }

        /// <summary>"{Name a, K=v, K2={Nested x}}" → name, positional args, named args (quotes removed).</summary>
        static void Split(string text, IXmlLineInfo where, out string name, out List<string> positional, out List<KeyValuePair<string, string>> named)
        {
            string s = text.Trim();
            if (!s.EndsWith("}", StringComparison.Ordinal)) throw XamlLoader.Error("Unclosed markup extension: " + text, where);
            s = s.Substring(1, s.Length - 2).Trim();
            int i = 0;
            while (i < s.Length && !char.IsWhiteSpace(s[i])) i++;
            name = s.Substring(0, i);
            positional = new List<string>();
            named = new List<KeyValuePair<string, string>>();
            var parts = new List<string>();
            var cur = new StringBuilder();
            int depth = 0;
            char quote = '\0';
            for (; i < s.Length; i++)
            {
                char c = s[i];
                if (quote != '\0') { if (c == quote) quote = '\0'; else cur.Append(c); continue; }
                if (c == '\'' || c == '"') { quote = c; continue; }
                if (c == '{') depth++;
                if (c == '}') depth--;
                if (c == ',' && depth == 0) { parts.Add(cur.ToString()); cur.Clear(); continue; }
                cur.Append(c);
            }
            if (cur.ToString().Trim().Length > 0 || parts.Count > 0) parts.Add(cur.ToString());
            foreach (string raw in parts)
            {
                string p = raw.Trim();
                int eq = -1, d = 0;
                for (int k = 0; k < p.Length; k++)
                {
                    if (p[k] == '{') d++;
                    else if (p[k] == '}') d--;
                    else if (p[k] == '=' && d == 0) { eq = k; break; }
                }
                if (eq > 0) named.Add(new KeyValuePair<string, string>(p.Substring(0, eq).Trim(), p.Substring(eq + 1).Trim()));
                else positional.Add(p);
            }
        }
    }
}
