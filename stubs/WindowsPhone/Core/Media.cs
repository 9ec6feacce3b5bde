// Stand-in for Silverlight's System.Windows.Media and System.Windows.Media.Imaging (brushes, colors, fonts, transforms, images; Windows Phone 8 SDK): values only, nothing is drawn.
using System;
using System.Globalization;
using System.IO;

namespace System.Windows.Media
{
    public enum Stretch { None = 0, Fill = 1, Uniform = 2, UniformToFill = 3 }
    public enum MediaElementState { Closed = 0, Opening = 1, Buffering = 4, Playing = 5, Paused = 6, Stopped = 7, Individualizing = 8, AcquiringLicense = 9 }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B); }
    }

    public sealed class Colors
    {
        private Colors() { }
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color DarkGray { get { return Color.FromArgb(255, 169, 169, 169); } }
        public static Color LightGray { get { return Color.FromArgb(255, 211, 211, 211); } }
        public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }
        public static Color Orange { get { return Color.FromArgb(255, 255, 165, 0); } }
        public static Color Purple { get { return Color.FromArgb(255, 128, 0, 128); } }
        public static Color Brown { get { return Color.FromArgb(255, 165, 42, 42); } }
        public static Color Cyan { get { return Color.FromArgb(255, 0, 255, 255); } }
        public static Color Magenta { get { return Color.FromArgb(255, 255, 0, 255); } }
    }

    public abstract class Brush : DependencyObject
    {
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Reg<Brush, double>("Opacity", 1.0, layout: false);
        public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
    }

    public sealed class SolidColorBrush : Brush
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Reg<SolidColorBrush, Color>("Color", layout: false);
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get { return (Color)GetValue(ColorProperty); } set { SetValue(ColorProperty, value); } }
        public override string ToString() { return Color.ToString(); }
    }

    public sealed class ImageBrush : Brush
    {
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Reg<ImageBrush, ImageSource>("ImageSource", layout: false);
        public ImageSource ImageSource { get { return (ImageSource)GetValue(ImageSourceProperty); } set { SetValue(ImageSourceProperty, value); } }
        public override string ToString() { return "ImageBrush(" + ImageSource + ")"; }
    }

    public class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; private set; }
        public override string ToString() { return Source; }
        public override bool Equals(object o) { return o is FontFamily f && f.Source == Source; }
        public override int GetHashCode() { return Source == null ? 0 : Source.GetHashCode(); }
    }

    public abstract class ImageSource : DependencyObject { }

    public abstract class Transform : DependencyObject { }

    public sealed class TranslateTransform : Transform
    {
        public static readonly DependencyProperty XProperty = DependencyProperty.Reg<TranslateTransform, double>("X", layout: false);
        public static readonly DependencyProperty YProperty = DependencyProperty.Reg<TranslateTransform, double>("Y", layout: false);
        public double X { get { return (double)GetValue(XProperty); } set { SetValue(XProperty, value); } }
        public double Y { get { return (double)GetValue(YProperty); } set { SetValue(YProperty, value); } }
    }

    public sealed class CompositeTransform : Transform
    {
        public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Reg<CompositeTransform, double>("ScaleX", 1.0, layout: false);
        public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Reg<CompositeTransform, double>("ScaleY", 1.0, layout: false);
        public static readonly DependencyProperty TranslateXProperty = DependencyProperty.Reg<CompositeTransform, double>("TranslateX", layout: false);
        public static readonly DependencyProperty TranslateYProperty = DependencyProperty.Reg<CompositeTransform, double>("TranslateY", layout: false);
        public double ScaleX { get { return (double)GetValue(ScaleXProperty); } set { SetValue(ScaleXProperty, value); } }
        public double ScaleY { get { return (double)GetValue(ScaleYProperty); } set { SetValue(ScaleYProperty, value); } }
        public double TranslateX { get { return (double)GetValue(TranslateXProperty); } set { SetValue(TranslateXProperty, value); } }
        public double TranslateY { get { return (double)GetValue(TranslateYProperty); } set { SetValue(TranslateYProperty, value); } }
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : System.Windows.Media.ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        /// <summary>Keeps the bytes' size: PNG/JPEG/GIF headers give PixelWidth/PixelHeight; nothing is decoded.</summary>
        public void SetSource(Stream streamSource)
        {
            if (streamSource == null) throw new ArgumentNullException("streamSource");
            var ms = new MemoryStream();
            streamSource.CopyTo(ms);
            var b = ms.ToArray();
            int w, h;
            if (ImageHeader.TryGetSize(b, out w, out h)) { PixelWidth = w; PixelHeight = h; }
            HasSource = true;
        }

        internal bool HasSource;
    }

    public sealed class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        /// <summary>
        /// Setting UriSource loads nothing here, so PixelWidth and PixelHeight stay 0 unless
        /// SetSource is also called. Silverlight fills them in once the image at that address has
        /// opened.
        /// </summary>
        public Uri UriSource { get; set; }
        public override string ToString() { return UriSource != null ? UriSource.OriginalString : HasSource ? "(stream " + PixelWidth + "x" + PixelHeight + ")" : "(empty)"; }
    }

    internal static class ImageHeader
    {
        internal static bool TryGetSize(byte[] b, out int w, out int h)
        {
            w = h = 0;
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                w = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
                h = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
                return true;
            }
            if (b.Length >= 10 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F')
            {
                w = b[6] | (b[7] << 8); h = b[8] | (b[9] << 8);
                return true;
            }
            if (b.Length >= 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < b.Length)
                {
                    if (b[i] != 0xFF) { i++; continue; }
                    byte m = b[i + 1];
                    int len = (b[i + 2] << 8) | b[i + 3];
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                    {
                        h = (b[i + 5] << 8) | b[i + 6];
                        w = (b[i + 7] << 8) | b[i + 8];
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }
    }
}
