// Stand-in for Silverlight's value types and enums in System.Windows (Size, Point, Rect, Thickness, CornerRadius, GridLength, Visibility, alignments, FontStyles/FontWeights...; Windows Phone 8 SDK).
using System;
using System.Globalization;

namespace System.Windows
{
    /// <summary>
    /// The constructor accepts negative widths and heights, unlike Silverlight, whose Size
    /// constructor throws an ArgumentException for them; there is also no Size.Empty or IsEmpty
    /// here.
    /// </summary>
    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public override string ToString() { return Width.ToString(CultureInfo.InvariantCulture) + "," + Height.ToString(CultureInfo.InvariantCulture); }
    }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public override string ToString() { return X.ToString(CultureInfo.InvariantCulture) + "," + Y.ToString(CultureInfo.InvariantCulture); }
    }

    /// <summary>
    /// Negative widths and heights are stored as given, unlike Silverlight, whose Rect constructor
    /// throws an ArgumentException for them; this stub also has no Left, Right, Top, Bottom or
    /// Contains.
    /// </summary>
    public struct Rect
    {
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public Rect(Point location, Size size) : this(location.X, location.Y, size.Width, size.Height) { }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", X, Y, Width, Height); }
    }

    public struct Thickness
    {
        public Thickness(double uniformLength) { Left = Top = Right = Bottom = uniformLength; }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Right, Bottom); }
    }

    public struct CornerRadius
    {
        public CornerRadius(double uniformRadius) { TopLeft = TopRight = BottomRight = BottomLeft = uniformRadius; }
        public CornerRadius(double topLeft, double topRight, double bottomRight, double bottomLeft)
        { TopLeft = topLeft; TopRight = topRight; BottomRight = bottomRight; BottomLeft = bottomLeft; }
        public double TopLeft { get; set; }
        public double TopRight { get; set; }
        public double BottomRight { get; set; }
        public double BottomLeft { get; set; }
    }

    public enum GridUnitType { Auto = 0, Pixel = 1, Star = 2 }

    public struct GridLength
    {
        private readonly double _value;
        private readonly GridUnitType _type;
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) { _value = type == GridUnitType.Auto ? 1 : value; _type = type; }
        public static GridLength Auto { get { return new GridLength(1, GridUnitType.Auto); } }
        public double Value { get { return _value; } }
        public GridUnitType GridUnitType { get { return _type; } }
        public override string ToString()
        {
            return _type == GridUnitType.Auto ? "Auto" : _type == GridUnitType.Star ? (_value == 1 ? "*" : _value.ToString(CultureInfo.InvariantCulture) + "*") : _value.ToString(CultureInfo.InvariantCulture);
        }
    }

    public enum Visibility { Visible = 0, Collapsed = 1 }
    public enum HorizontalAlignment { Left = 0, Center = 1, Right = 2, Stretch = 3 }
    public enum VerticalAlignment { Top = 0, Center = 1, Bottom = 2, Stretch = 3 }
    public enum TextWrapping { Wrap = 2, NoWrap = 1 }
    public enum TextAlignment { Center = 0, Left = 1, Right = 3, Justify = 4 }
    public enum TextTrimming { None = 0, WordEllipsis = 2 }
    public enum LineStackingStrategy { MaxHeight = 0, BlockLineHeight = 1 }

    public struct FontStyle
    {
        internal readonly int Value;
        internal FontStyle(int v) { Value = v; }
        public override string ToString() { return Value == 0 ? "Normal" : "Italic"; }
    }

    public static class FontStyles
    {
        public static FontStyle Normal { get { return new FontStyle(0); } }
        public static FontStyle Italic { get { return new FontStyle(2); } }
    }

    public struct FontWeight
    {
        internal readonly int Value;
        internal FontWeight(int v) { Value = v; }
        public override string ToString()
        {
            switch (Value)
            {
                case 100: return "Thin";
                case 200: return "ExtraLight";
                case 300: return "Light";
                case 500: return "Medium";
                case 600: return "SemiBold";
                case 700: return "Bold";
                case 800: return "ExtraBold";
                case 900: return "Black";
                default: return "Normal";
            }
        }
    }

    public static class FontWeights
    {
        public static FontWeight Thin { get { return new FontWeight(100); } }
        public static FontWeight ExtraLight { get { return new FontWeight(200); } }
        public static FontWeight Light { get { return new FontWeight(300); } }
        public static FontWeight Normal { get { return new FontWeight(400); } }
        public static FontWeight Medium { get { return new FontWeight(500); } }
        public static FontWeight SemiBold { get { return new FontWeight(600); } }
        public static FontWeight Bold { get { return new FontWeight(700); } }
        public static FontWeight ExtraBold { get { return new FontWeight(800); } }
        public static FontWeight Black { get { return new FontWeight(900); } }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    /// <summary>
    /// Carries no OriginalSource, unlike Silverlight, where a routed event's arguments report the
    /// element that first raised it.
    /// </summary>
    public class RoutedEventArgs : EventArgs
    {
        public RoutedEventArgs() { }
    }
}
