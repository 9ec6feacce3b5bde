// Stand-in for Silverlight's basic controls (System.Windows.Controls.Control, ContentControl, UserControl, TextBlock, Image, Button, TextBox, ProgressBar, ScrollViewer; Windows Phone 8 SDK): properties, events and plain sizes (text is about chars*fontsize*0.5 wide).
using System;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    /// <summary>Font properties shared by Control and TextBlock so that they inherit down the tree.</summary>
    internal static class TextProps
    {
        internal static readonly DependencyProperty FontSize = DependencyProperty.Reg<Control, double>("FontSize", 20.0, inherits: true);
        internal static readonly DependencyProperty FontFamily = DependencyProperty.Reg<Control, FontFamily>("FontFamily", new FontFamily("Segoe WP"), inherits: true);
        internal static readonly DependencyProperty FontWeight = DependencyProperty.Reg<Control, FontWeight>("FontWeight", FontWeights.Normal, inherits: true);
        internal static readonly DependencyProperty FontStyle = DependencyProperty.Reg<Control, FontStyle>("FontStyle", FontStyles.Normal, inherits: true);
        internal static readonly DependencyProperty Foreground = DependencyProperty.Reg<Control, Brush>("Foreground", new SolidColorBrush(Colors.White), inherits: true, layout: false);

        /// <summary>
        /// Line height is a fixed multiple of the size rather than coming from font metrics as in
        /// Silverlight. A 20-pixel font gives Math.Ceiling(26.6) = 27 pixels per line.
        /// </summary>
        internal static double LineHeight(double fontSize) { return Math.Ceiling(fontSize * 1.33); }

        /// <summary>Plain text measure: each character is half the font size wide.</summary>
        internal static Size Measure(string text, double fontSize, double lineHeight, bool wrap, double availableWidth)
        {
            text = text ?? "";
            double lh = lineHeight > 0 ? lineHeight : LineHeight(fontSize);
            int lines = 1;
            double widest = 0;
            foreach (var line in text.Split('\n'))
            {
                double w = line.TrimEnd('\r').Length * fontSize * 0.5;
                if (wrap && !double.IsInfinity(availableWidth) && availableWidth > 0 && w > availableWidth)
                {
                    lines += (int)Math.Ceiling(w / availableWidth) - 1;
                    w = availableWidth;
                }
                widest = Math.Max(widest, w);
            }
            lines += text.Split('\n').Length - 1;
            return new Size(widest, lines * lh);
        }
    }

    /// <summary>
    /// No ControlTemplate is applied, unlike Silverlight, whose Control takes its look and size
    /// from a template. Here the children are measured and arranged directly inside BorderThickness
    /// plus Padding, and Background is only stored.
    /// </summary>
    public abstract class Control : FrameworkElement
    {
        public static readonly DependencyProperty FontSizeProperty = TextProps.FontSize;
        public static readonly DependencyProperty FontFamilyProperty = TextProps.FontFamily;
        public static readonly DependencyProperty FontWeightProperty = TextProps.FontWeight;
        public static readonly DependencyProperty FontStyleProperty = TextProps.FontStyle;
        public static readonly DependencyProperty ForegroundProperty = TextProps.Foreground;
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Reg<Control, Brush>("Background", layout: false);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Reg<Control, Thickness>("BorderThickness");
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Reg<Control, Thickness>("Padding");
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Reg<Control, HorizontalAlignment>("HorizontalContentAlignment", HorizontalAlignment.Left);
        public static readonly DependencyProperty VerticalContentAlignmentProperty = DependencyProperty.Reg<Control, VerticalAlignment>("VerticalContentAlignment", VerticalAlignment.Top);
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Reg<Control, bool>("IsEnabled", true, layout: false);

        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontFamily FontFamily { get { return (FontFamily)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public FontWeight FontWeight { get { return (FontWeight)GetValue(FontWeightProperty); } set { SetValue(FontWeightProperty, value); } }
        public FontStyle FontStyle { get { return (FontStyle)GetValue(FontStyleProperty); } set { SetValue(FontStyleProperty, value); } }
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public Thickness BorderThickness { get { return (Thickness)GetValue(BorderThicknessProperty); } set { SetValue(BorderThicknessProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        public HorizontalAlignment HorizontalContentAlignment { get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); } set { SetValue(HorizontalContentAlignmentProperty, value); } }
        public VerticalAlignment VerticalContentAlignment { get { return (VerticalAlignment)GetValue(VerticalContentAlignmentProperty); } set { SetValue(VerticalContentAlignmentProperty, value); } }
        public bool IsEnabled { get { return (bool)GetValue(IsEnabledProperty); } set { SetValue(IsEnabledProperty, value); } }

        protected override Size MeasureOverride(Size availableSize)
        {
            var bt = BorderThickness; var p = Padding;
            var inner = Border.Deflate(availableSize, bt, p);
            double w = 0, h = 0;
            for (int i = 0; i < VisualChildrenCount; i++)
            {
                var c = GetVisualChild(i);
                c.Measure(inner);
                w = Math.Max(w, c.DesiredSize.Width); h = Math.Max(h, c.DesiredSize.Height);
            }
            return new Size(w + bt.Left + bt.Right + p.Left + p.Right, h + bt.Top + bt.Bottom + p.Top + p.Bottom);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var bt = BorderThickness; var p = Padding;
            var inner = Border.Deflate(finalSize, bt, p);
            for (int i = 0; i < VisualChildrenCount; i++)
                GetVisualChild(i).Arrange(new Rect(bt.Left + p.Left, bt.Top + p.Top, inner.Width, inner.Height));
            return finalSize;
        }
    }

    /// <summary>Content: a UIElement is the visual child; other content goes through ContentTemplate (DataContext = content) or a TextBlock showing ToString().</summary>
    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Reg<ContentControl, object>("Content", null, (d, e) => ((ContentControl)d).UpdateContentVisual());
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Reg<ContentControl, DataTemplate>("ContentTemplate", null, (d, e) => ((ContentControl)d).UpdateContentVisual());
        private UIElement _visual;

        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        public DataTemplate ContentTemplate { get { return (DataTemplate)GetValue(ContentTemplateProperty); } set { SetValue(ContentTemplateProperty, value); } }

        internal void UpdateContentVisual()
        {
            var old = _visual;
            _visual = null;
            DetachChild(old);
            object c = Content;
            UIElement v = c as UIElement;
            if (v == null && c != null)
            {
                var t = ContentTemplate;
                if (t != null)
                {
                    var fe = t.LoadContent() as FrameworkElement;
                    if (fe != null) fe.DataContext = c;
                    v = fe;
                }
                else v = new TextBlock { Text = c.ToString() };
            }
            _visual = v;
            AttachChild(v);
        }

        internal override int VisualChildrenCount { get { return _visual == null ? 0 : 1; } }
        internal override UIElement GetVisualChild(int index) { if (_visual == null || index != 0) throw new ArgumentOutOfRangeException("index"); return _visual; }
        internal override void DetachChildFromOldParent(UIElement child)
        {
            child._visualParent = null;
            if (_visual == child) { _visual = null; if (ReferenceEquals(Content, child)) ClearValueInternal(ContentProperty); }
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Reg<UserControl, UIElement>("Content", null, OnContentChanged);

        public UIElement Content { get { return (UIElement)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var u = (UserControl)d;
            u.DetachChild(e.OldValue as UIElement);
            u.AttachChild(e.NewValue as UIElement);
        }

        internal override int VisualChildrenCount { get { return Content == null ? 0 : 1; } }
        internal override UIElement GetVisualChild(int index) { var c = Content; if (c == null || index != 0) throw new ArgumentOutOfRangeException("index"); return c; }
        internal override void DetachChildFromOldParent(UIElement child) { child._visualParent = null; if (Content == child) ClearValueInternal(ContentProperty); }
    }

    [ContentProperty("Text")]
    public sealed class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Reg<TextBlock, string>("Text", "");
        public static readonly DependencyProperty FontSizeProperty = TextProps.FontSize;
        public static readonly DependencyProperty FontFamilyProperty = TextProps.FontFamily;
        public static readonly DependencyProperty FontWeightProperty = TextProps.FontWeight;
        public static readonly DependencyProperty FontStyleProperty = TextProps.FontStyle;
        public static readonly DependencyProperty ForegroundProperty = TextProps.Foreground;
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Reg<TextBlock, TextWrapping>("TextWrapping", TextWrapping.NoWrap);
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Reg<TextBlock, TextAlignment>("TextAlignment", TextAlignment.Left, layout: false);
        /// <summary>
        /// TextTrimming, like TextAlignment and LineStackingStrategy, is only stored. The measure
        /// below never trims, aligns or restacks lines as Silverlight's TextBlock does.
        /// </summary>
        public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Reg<TextBlock, TextTrimming>("TextTrimming", TextTrimming.None);
        public static readonly DependencyProperty LineHeightProperty = DependencyProperty.Reg<TextBlock, double>("LineHeight", 0.0);
        public static readonly DependencyProperty LineStackingStrategyProperty = DependencyProperty.Reg<TextBlock, LineStackingStrategy>("LineStackingStrategy", LineStackingStrategy.MaxHeight);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Reg<TextBlock, Thickness>("Padding");

        public string Text { get { return (string)GetValue(TextProperty) ?? ""; } set { SetValue(TextProperty, value ?? ""); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontFamily FontFamily { get { return (FontFamily)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public FontWeight FontWeight { get { return (FontWeight)GetValue(FontWeightProperty); } set { SetValue(FontWeightProperty, value); } }
        public FontStyle FontStyle { get { return (FontStyle)GetValue(FontStyleProperty); } set { SetValue(FontStyleProperty, value); } }
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public TextWrapping TextWrapping { get { return (TextWrapping)GetValue(TextWrappingProperty); } set { SetValue(TextWrappingProperty, value); } }
        public TextAlignment TextAlignment { get { return (TextAlignment)GetValue(TextAlignmentProperty); } set { SetValue(TextAlignmentProperty, value); } }
        public TextTrimming TextTrimming { get { return (TextTrimming)GetValue(TextTrimmingProperty); } set { SetValue(TextTrimmingProperty, value); } }
        public double LineHeight { get { return (double)GetValue(LineHeightProperty); } set { SetValue(LineHeightProperty, value); } }
        public LineStackingStrategy LineStackingStrategy { get { return (LineStackingStrategy)GetValue(LineStackingStrategyProperty); } set { SetValue(LineStackingStrategyProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }

        protected override Size MeasureOverride(Size availableSize)
        {
            var p = Padding;
            var s = TextProps.Measure(Text, FontSize, LineHeight, TextWrapping == TextWrapping.Wrap, availableSize.Width - p.Left - p.Right);
            return new Size(s.Width + p.Left + p.Right, s.Height + p.Top + p.Bottom);
        }

        protected override Size ArrangeOverride(Size finalSize) { return finalSize; }

        public override string ToString() { return Text; }
    }

    public sealed class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Reg<Image, ImageSource>("Source");
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Reg<Image, Stretch>("Stretch", Stretch.Uniform);

        public ImageSource Source { get { return (ImageSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        public Stretch Stretch { get { return (Stretch)GetValue(StretchProperty); } set { SetValue(StretchProperty, value); } }

        private Size Fit(Size available)
        {
            var b = Source as System.Windows.Media.Imaging.BitmapSource;
            double nw = b == null ? 0 : b.PixelWidth, nh = b == null ? 0 : b.PixelHeight;
            if (nw <= 0 || nh <= 0) return new Size(0, 0);
            if (Stretch == Stretch.None) return new Size(nw, nh);
            double sx = double.IsInfinity(available.Width) ? double.PositiveInfinity : available.Width / nw;
            double sy = double.IsInfinity(available.Height) ? double.PositiveInfinity : available.Height / nh;
            if (double.IsInfinity(sx) && double.IsInfinity(sy)) return new Size(nw, nh);
            double s = Stretch == Stretch.UniformToFill && !double.IsInfinity(sx) && !double.IsInfinity(sy) ? Math.Max(sx, sy) : Math.Min(sx, sy);
            if (Stretch == Stretch.Fill)
                return new Size(nw * (double.IsInfinity(sx) ? s : sx), nh * (double.IsInfinity(sy) ? s : sy));
            return new Size(nw * s, nh * s);
        }

        protected override Size MeasureOverride(Size availableSize) { return Fit(availableSize); }
        protected override Size ArrangeOverride(Size finalSize) { return Fit(finalSize); }
    }

    public abstract class RangeBase : Control
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Reg<RangeBase, double>("Minimum", 0.0, layout: false);
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Reg<RangeBase, double>("Maximum", 1.0, layout: false);
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Reg<RangeBase, double>("Value", 0.0, layout: false);
        public double Minimum { get { return (double)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
        public double Maximum { get { return (double)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }
        public double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
    }

    public class ProgressBar : RangeBase
    {
        public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.Reg<ProgressBar, bool>("IsIndeterminate", false, layout: false);
        public ProgressBar() { Maximum = 100; }
        public bool IsIndeterminate { get { return (bool)GetValue(IsIndeterminateProperty); } set { SetValue(IsIndeterminateProperty, value); } }
        /// <summary>
        /// ProgressBar always asks for 0 by 10 pixels whatever room it is given, while in
        /// Silverlight its size comes from its template. Value and IsIndeterminate have no effect
        /// on its size.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize) { return new Size(0, 10); }
    }

    public abstract class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;
        protected virtual void OnClick() { Click?.Invoke(this, new RoutedEventArgs()); }
        /// <summary>
        /// Nothing in ButtonBase itself turns pointer or tap input into Click, as Silverlight's
        /// does. Click is raised only through PerformClick, and only while IsEnabled is true.
        /// </summary>
        internal void PerformClick() { if (IsEnabled) OnClick(); }

        protected override Size MeasureOverride(Size availableSize)
        {
            // A fixed 24 pixels, 12 on each side, takes the place of the chrome that Silverlight's
            // button template supplies. Content measured at 100 by 50 with no border or padding
            // gives a desired size of 124 by 74.
            var s = base.MeasureOverride(new Size(Math.Max(0, availableSize.Width - 24), Math.Max(0, availableSize.Height - 24)));
            return new Size(s.Width + 24, s.Height + 24);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var inner = new Size(Math.Max(0, finalSize.Width - 24), Math.Max(0, finalSize.Height - 24));
            var bt = BorderThickness; var p = Padding;
            var content = Border.Deflate(inner, bt, p);
            for (int i = 0; i < VisualChildrenCount; i++)
                GetVisualChild(i).Arrange(new Rect(12 + bt.Left + p.Left, 12 + bt.Top + p.Top, content.Width, content.Height));
            return finalSize;
        }
    }

    public class Button : ButtonBase
    {
    }

    public class TextChangedEventArgs : RoutedEventArgs { }
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Reg<TextBox, string>("Text", "", (d, e) => ((TextBox)d).TextChanged?.Invoke(d, new TextChangedEventArgs()));
        /// <summary>
        /// InputScope is only stored. Nothing picks an on-screen keyboard layout from it, as the
        /// phone does.
        /// </summary>
        public static readonly DependencyProperty InputScopeProperty = DependencyProperty.Reg<TextBox, InputScope>("InputScope", layout: false);
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Reg<TextBox, TextWrapping>("TextWrapping", TextWrapping.NoWrap);

        public string Text { get { return (string)GetValue(TextProperty) ?? ""; } set { SetValue(TextProperty, value ?? ""); } }
        public InputScope InputScope { get { return (InputScope)GetValue(InputScopeProperty); } set { SetValue(InputScopeProperty, value); } }
        public TextWrapping TextWrapping { get { return (TextWrapping)GetValue(TextWrappingProperty); } set { SetValue(TextWrappingProperty, value); } }

        public event TextChangedEventHandler TextChanged;

        protected override Size MeasureOverride(Size availableSize)
        {
            // The size is a fixed frame around the text instead of one coming from a template. It
            // is 24 pixels wider and 38 taller than the text, with at least one line, so empty
            // text at the default FontSize of 20 measures 24 by 65.
            var s = TextProps.Measure(Text, FontSize, 0, TextWrapping == TextWrapping.Wrap, availableSize.Width - 24);
            return new Size(s.Width + 24, Math.Max(s.Height, TextProps.LineHeight(FontSize)) + 38);
        }
    }

    public enum ScrollBarVisibility { Disabled = 0, Auto = 1, Hidden = 2, Visible = 3 }

    public sealed class ScrollViewer : ContentControl
    {
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.Reg<ScrollViewer, ScrollBarVisibility>("HorizontalScrollBarVisibility", ScrollBarVisibility.Disabled);
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.Reg<ScrollViewer, ScrollBarVisibility>("VerticalScrollBarVisibility", ScrollBarVisibility.Auto);

        public static ScrollBarVisibility GetHorizontalScrollBarVisibility(DependencyObject element) { return (ScrollBarVisibility)element.GetValue(HorizontalScrollBarVisibilityProperty); }
        public static void SetHorizontalScrollBarVisibility(DependencyObject element, ScrollBarVisibility horizontalScrollBarVisibility) { element.SetValue(HorizontalScrollBarVisibilityProperty, horizontalScrollBarVisibility); }
        public static ScrollBarVisibility GetVerticalScrollBarVisibility(DependencyObject element) { return (ScrollBarVisibility)element.GetValue(VerticalScrollBarVisibilityProperty); }
        public static void SetVerticalScrollBarVisibility(DependencyObject element, ScrollBarVisibility verticalScrollBarVisibility) { element.SetValue(VerticalScrollBarVisibilityProperty, verticalScrollBarVisibility); }

        public ScrollBarVisibility HorizontalScrollBarVisibility { get { return GetHorizontalScrollBarVisibility(this); } set { SetHorizontalScrollBarVisibility(this, value); } }
        public ScrollBarVisibility VerticalScrollBarVisibility { get { return GetVerticalScrollBarVisibility(this); } set { SetVerticalScrollBarVisibility(this, value); } }

        /// <summary>Element whose attached scroll settings apply (the ListBox this viewer belongs to), else this.</summary>
        internal DependencyObject SettingsOwner;

        private bool ScrollsH { get { return GetHorizontalScrollBarVisibility(SettingsOwner ?? this) != ScrollBarVisibility.Disabled; } }
        private bool ScrollsV { get { return GetVerticalScrollBarVisibility(SettingsOwner ?? this) != ScrollBarVisibility.Disabled; } }

        /// <summary>
        /// Nothing scrolls here, and there are no offsets. On a scrolling axis the content is
        /// measured without bounds and arranged at its full desired size from the origin, unlike
        /// Silverlight's ScrollViewer, which lets the user move the content within the viewport.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (VisualChildrenCount == 0) return new Size(0, 0);
            var c = GetVisualChild(0);
            c.Measure(new Size(ScrollsH ? double.PositiveInfinity : availableSize.Width, ScrollsV ? double.PositiveInfinity : availableSize.Height));
            return new Size(Math.Min(c.DesiredSize.Width, availableSize.Width), Math.Min(c.DesiredSize.Height, availableSize.Height));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (VisualChildrenCount == 0) return finalSize;
            var c = GetVisualChild(0);
            double w = ScrollsH ? Math.Max(finalSize.Width, c.DesiredSize.Width) : finalSize.Width;
            double h = ScrollsV ? Math.Max(finalSize.Height, c.DesiredSize.Height) : finalSize.Height;
            c.Arrange(new Rect(0, 0, w, h));
            return finalSize;
        }
    }
}

namespace System.Windows.Input
{
    public sealed class InputScope : DependencyObject
    {
        public InputScope() { Names = new List<InputScopeName>(); }
        public IList<InputScopeName> Names { get; private set; }
    }

    public sealed class InputScopeName : DependencyObject
    {
        public InputScopeName() { }
        public InputScopeName(InputScopeNameValue nameValue) { NameValue = nameValue; }
        public InputScopeNameValue NameValue { get; set; }
    }

    public enum InputScopeNameValue
    {
        Default = 0, Url = 1, EmailSmtpAddress = 5, Number = 29, TelephoneNumber = 32, Text = 49, Chat = 52, Search = 50, NameOrPhoneNumber = 51, EmailNameOrAddress = 53
    }

    /// <summary>Tap/DoubleTap/Hold arguments of UIElement.</summary>
    public class GestureEventArgs : RoutedEventArgs
    {
        private readonly Point _position;
        public GestureEventArgs() { }
        internal GestureEventArgs(Point screenPosition) { _position = screenPosition; }
        public bool Handled { get; set; }
        public Point GetPosition(UIElement relativeTo)
        {
            if (relativeTo == null) return _position;
            var p = LayoutManager.RootPosition(relativeTo);
            return new Point(_position.X - p.X, _position.Y - p.Y);
        }
    }
}
