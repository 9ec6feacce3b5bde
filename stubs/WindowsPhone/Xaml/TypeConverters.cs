// Stand-in for Silverlight's XAML type converters (Windows Phone 8 SDK): attribute text to numbers, enums, Thickness, GridLength, colours/brushes, images, fonts, ...
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    internal static class TypeConverters
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal static object Convert(string s, Type t, XElement scope)
        {
            s = MarkupExtensions.Unescape(s);
            if (t == typeof(string) || t == typeof(object) || t == null) return s;
            Type u = Nullable.GetUnderlyingType(t);
            if (u != null) t = u;
            s = s.Trim();
            if (t == typeof(Type)) return XamlLoader.ResolveTypeName(s, scope);
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(double)) return ParseDouble(s);
            if (t == typeof(float)) return (float)ParseDouble(s);
            if (t == typeof(bool)) return bool.Parse(s);
            if (t.IsPrimitive || t == typeof(decimal)) return System.Convert.ChangeType(s, t, Inv);
            if (t == typeof(Thickness))
            {
                double[] n = Numbers(s);
                if (n.Length == 1) return new Thickness(n[0]);
                if (n.Length == 2) return new Thickness(n[0], n[1], n[0], n[1]);
                if (n.Length == 4) return new Thickness(n[0], n[1], n[2], n[3]);
                throw new FormatException("Bad Thickness '" + s + "'");
            }
            if (t == typeof(CornerRadius))
            {
                double[] n = Numbers(s);
                if (n.Length == 1) return new CornerRadius(n[0]);
                if (n.Length == 4) return new CornerRadius(n[0], n[1], n[2], n[3]);
                throw new FormatException("Bad CornerRadius '" + s + "'");
            }
            if (t == typeof(GridLength))
            {
                if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
                if (s.EndsWith("*", StringComparison.Ordinal))
                    return new GridLength(s.Length == 1 ? 1 : ParseDouble(s.Substring(0, s.Length - 1)), GridUnitType.Star);
                return new GridLength(ParseDouble(s), GridUnitType.Pixel);
            }
            if (t == typeof(Color)) return ParseColor(s);
            if (typeof(Brush).IsAssignableFrom(t) && t.IsAssignableFrom(typeof(SolidColorBrush))) return new SolidColorBrush(ParseColor(s));
            if (typeof(ImageSource).IsAssignableFrom(t) && t.IsAssignableFrom(typeof(BitmapImage))) return new BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
            if (t == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            if (t == typeof(FontFamily)) return new FontFamily(s);
            if (t == typeof(FontWeight)) return NamedStatic(typeof(FontWeights), s, t);
            if (t == typeof(FontStyle)) return NamedStatic(typeof(FontStyles), s, t);
            if (t == typeof(TimeSpan)) return TimeSpan.Parse(s, Inv);
            if (t.Name == "InputScope") return MakeInputScope(t, s);
            return Generic(s, t);
        }

        /// <summary>Fits an already made value (a resource, a property element's object) to the target type.</summary>
        internal static object Coerce(object v, Type t, XElement scope)
        {
            if (v == null || t == null || t.IsInstanceOfType(v)) return v;
            Type u = Nullable.GetUnderlyingType(t);
            if (u != null && u.IsInstanceOfType(v)) return v;
            if (v is string s) return Convert(s, t, scope);
            if (v is Color c && t.IsAssignableFrom(typeof(SolidColorBrush))) return new SolidColorBrush(c);
            if (v is IConvertible && (t.IsPrimitive || t == typeof(decimal))) return System.Convert.ChangeType(v, t, Inv);
            return v; // let the setter complain
        }

        static double ParseDouble(string s)
        {
            if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase) || s.Equals("NaN", StringComparison.OrdinalIgnoreCase)) return double.NaN;
            if (s.Equals("Infinity", StringComparison.OrdinalIgnoreCase)) return double.PositiveInfinity;
            if (s.Equals("-Infinity", StringComparison.OrdinalIgnoreCase)) return double.NegativeInfinity;
            return double.Parse(s, NumberStyles.Float, Inv);
        }

        static double[] Numbers(string s)
        {
            return s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(ParseDouble).ToArray();
        }

        /// <summary>#RGB, #ARGB, #RRGGBB, #AARRGGBB or a colour name (Red, CornflowerBlue, Transparent...).</summary>
        internal static Color ParseColor(string s)
        {
            s = s.Trim();
            if (s.StartsWith("#", StringComparison.Ordinal))
            {
                string h = s.Substring(1);
                if (h.Length == 3 || h.Length == 4) h = string.Concat(h.Select(ch => new string(ch, 2)));
                if (h.Length == 6) h = "FF" + h;
                if (h.Length != 8) throw new FormatException("Bad colour '" + s + "'");
                uint v = uint.Parse(h, NumberStyles.HexNumber, Inv);
                return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            PropertyInfo p = typeof(Colors).GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (p != null && p.PropertyType == typeof(Color)) return (Color)p.GetValue(null);
            System.Drawing.Color known = System.Drawing.Color.FromName(s);
            if (known.IsKnownColor) return Color.FromArgb(known.A, known.R, known.G, known.B);
            throw new FormatException("Bad colour '" + s + "'");
        }

        static object NamedStatic(Type holder, string name, Type t)
        {
            const BindingFlags f = BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase;
            PropertyInfo p = holder.GetProperty(name, f);
            if (p != null && t.IsAssignableFrom(p.PropertyType)) return p.GetValue(null);
            FieldInfo fi = holder.GetField(name, f);
            if (fi != null && t.IsAssignableFrom(fi.FieldType)) return fi.GetValue(null);
            throw new FormatException("'" + name + "' is not a " + t.Name);
        }

        /// <summary>InputScope="Number": an InputScope holding one InputScopeName of that value.</summary>
        static object MakeInputScope(Type t, string s)
        {
            object scope = Activator.CreateInstance(t);
            Type nameType = t.Assembly.GetType(t.Namespace + ".InputScopeName");
            Type valueType = t.Assembly.GetType(t.Namespace + ".InputScopeNameValue");
            if (nameType == null || valueType == null) return scope;
            object name = Activator.CreateInstance(nameType);
            nameType.GetProperty("NameValue").SetValue(name, Enum.Parse(valueType, s, true));
            var names = t.GetProperty("Names").GetValue(scope) as System.Collections.IList;
            if (names != null) names.Add(name);
            return scope;
        }

        /// <summary>Whatever else: a [TypeConverter], a static member by that name, Parse(string), a
        /// constructor from a string or from the numbers in the text (Point, Size, Rect...).</summary>
        static object Generic(string s, Type t)
        {
            TypeConverter conv = TypeDescriptor.GetConverter(t);
            if (conv != null && conv.GetType() != typeof(TypeConverter) && conv.CanConvertFrom(typeof(string)))
                return conv.ConvertFromString(null, Inv, s);
            const BindingFlags f = BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase;
            PropertyInfo p = t.GetProperty(s, f);
            if (p != null && t.IsAssignableFrom(p.PropertyType)) return p.GetValue(null);
            MethodInfo parse = t.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (parse != null) return parse.Invoke(null, new object[] { s });
            ConstructorInfo c = t.GetConstructor(new[] { typeof(string) });
            if (c != null) return c.Invoke(new object[] { s });
            double[] n;
            try { n = Numbers(s); } catch (FormatException) { n = null; }
            if (n != null)
            {
                c = t.GetConstructors().FirstOrDefault(k => k.GetParameters().Length == n.Length && k.GetParameters().All(x => x.ParameterType == typeof(double)));
                if (c != null) return c.Invoke(n.Cast<object>().ToArray());
            }
            throw new FormatException("Cannot convert '" + s + "' to " + t.FullName);
        }
    }
}
