// Stand-in for Silverlight's panels (System.Windows.Controls.Panel, Grid, StackPanel, Canvas, Border, RowDefinition/ColumnDefinition; Windows Phone 8 SDK): children collections and simple, real measure/arrange.
using System;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical = 0, Horizontal = 1 }

    public sealed class UIElementCollection : PresentationFrameworkCollection<UIElement>
    {
        private readonly UIElement _owner;
        internal UIElementCollection(UIElement owner) { _owner = owner; }
        protected override void OnAdded(UIElement item) { _owner.AttachChild(item); }
        protected override void OnRemoved(UIElement item) { _owner.DetachChild(item); }
    }

    [ContentProperty("Children")]
    public abstract class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Reg<Panel, Brush>("Background", layout: false);
        private readonly UIElementCollection _children;

        protected Panel() { _children = new UIElementCollection(this); }

        public UIElementCollection Children { get { return _children; } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }

        internal override int VisualChildrenCount { get { return _children.Count; } }
        internal override UIElement GetVisualChild(int index) { return _children[index]; }
        internal override void DetachChildFromOldParent(UIElement child) { _children.List.Remove(child); child._visualParent = null; }
    }

    public class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Reg<StackPanel, Orientation>("Orientation", Orientation.Vertical);
        public Orientation Orientation { get { return (Orientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }

        protected override Size MeasureOverride(Size availableSize)
        {
            bool v = Orientation == Orientation.Vertical;
            var childAvail = v ? new Size(availableSize.Width, double.PositiveInfinity) : new Size(double.PositiveInfinity, availableSize.Height);
            double along = 0, across = 0;
            foreach (var c in Children)
            {
                c.Measure(childAvail);
                along += v ? c.DesiredSize.Height : c.DesiredSize.Width;
                across = Math.Max(across, v ? c.DesiredSize.Width : c.DesiredSize.Height);
            }
            return v ? new Size(across, along) : new Size(along, across);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            bool v = Orientation == Orientation.Vertical;
            double pos = 0;
            foreach (var c in Children)
            {
                if (v) { c.Arrange(new Rect(0, pos, Math.Max(finalSize.Width, c.DesiredSize.Width), c.DesiredSize.Height)); pos += c.DesiredSize.Height; }
                else { c.Arrange(new Rect(pos, 0, c.DesiredSize.Width, Math.Max(finalSize.Height, c.DesiredSize.Height))); pos += c.DesiredSize.Width; }
            }
            return finalSize;
        }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.Reg<Canvas, double>("Left", 0.0);
        public static readonly DependencyProperty TopProperty = DependencyProperty.Reg<Canvas, double>("Top", 0.0);

        public static double GetLeft(UIElement element) { return (double)element.GetValue(LeftProperty); }
        public static double GetTop(UIElement element) { return (double)element.GetValue(TopProperty); }

        protected override Size MeasureOverride(Size availableSize)
        {
            var inf = new Size(double.PositiveInfinity, double.PositiveInfinity);
            foreach (var c in Children) c.Measure(inf);
            return new Size(0, 0);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (var c in Children) c.Arrange(new Rect(GetLeft(c), GetTop(c), c.DesiredSize.Width, c.DesiredSize.Height));
            return finalSize;
        }
    }

    public abstract class DefinitionBase : DependencyObject
    {
        internal double Size;
        internal double StarDesired;
        internal double Offset;
        internal GridUnitType Type;
        internal double Weight;
        internal double Min, Max;
        internal bool StarAsAuto;
        internal abstract GridLength Length { get; }
        internal abstract double MinLength { get; }
        internal abstract double MaxLength { get; }
    }

    public sealed class RowDefinition : DefinitionBase
    {
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Reg<RowDefinition, GridLength>("Height", new GridLength(1, GridUnitType.Star));
        public static readonly DependencyProperty MinHeightProperty = DependencyProperty.Reg<RowDefinition, double>("MinHeight", 0.0);
        public static readonly DependencyProperty MaxHeightProperty = DependencyProperty.Reg<RowDefinition, double>("MaxHeight", double.PositiveInfinity);
        public GridLength Height { get { return (GridLength)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public double MinHeight { get { return (double)GetValue(MinHeightProperty); } set { SetValue(MinHeightProperty, value); } }
        public double MaxHeight { get { return (double)GetValue(MaxHeightProperty); } set { SetValue(MaxHeightProperty, value); } }
        public double ActualHeight { get; internal set; }
        internal override GridLength Length { get { return Height; } }
        internal override double MinLength { get { return MinHeight; } }
        internal override double MaxLength { get { return MaxHeight; } }
    }

    public sealed class ColumnDefinition : DefinitionBase
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Reg<ColumnDefinition, GridLength>("Width", new GridLength(1, GridUnitType.Star));
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Reg<ColumnDefinition, double>("MinWidth", 0.0);
        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Reg<ColumnDefinition, double>("MaxWidth", double.PositiveInfinity);
        public GridLength Width { get { return (GridLength)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double MinWidth { get { return (double)GetValue(MinWidthProperty); } set { SetValue(MinWidthProperty, value); } }
        public double MaxWidth { get { return (double)GetValue(MaxWidthProperty); } set { SetValue(MaxWidthProperty, value); } }
        public double ActualWidth { get; internal set; }
        internal override GridLength Length { get { return Width; } }
        internal override double MinLength { get { return MinWidth; } }
        internal override double MaxLength { get { return MaxWidth; } }
    }

    public sealed class RowDefinitionCollection : PresentationFrameworkCollection<RowDefinition>
    {
        protected override void OnAdded(RowDefinition item) { LayoutManager.Invalidate(); }
        protected override void OnRemoved(RowDefinition item) { LayoutManager.Invalidate(); }
    }

    public sealed class ColumnDefinitionCollection : PresentationFrameworkCollection<ColumnDefinition>
    {
        protected override void OnAdded(ColumnDefinition item) { LayoutManager.Invalidate(); }
        protected override void OnRemoved(ColumnDefinition item) { LayoutManager.Invalidate(); }
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.Reg<Grid, int>("Row", 0);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.Reg<Grid, int>("Column", 0);
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.Reg<Grid, int>("RowSpan", 1);
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.Reg<Grid, int>("ColumnSpan", 1);

        private readonly RowDefinitionCollection _rows = new RowDefinitionCollection();
        private readonly ColumnDefinitionCollection _cols = new ColumnDefinitionCollection();
        private DefinitionBase[] _r, _c;

        public RowDefinitionCollection RowDefinitions { get { return _rows; } }
        public ColumnDefinitionCollection ColumnDefinitions { get { return _cols; } }

        public static int GetRow(FrameworkElement element) { return (int)element.GetValue(RowProperty); }
        public static void SetRow(FrameworkElement element, int value) { element.SetValue(RowProperty, value); }
        public static int GetColumn(FrameworkElement element) { return (int)element.GetValue(ColumnProperty); }
        public static void SetColumn(FrameworkElement element, int value) { element.SetValue(ColumnProperty, value); }
        public static int GetRowSpan(FrameworkElement element) { return (int)element.GetValue(RowSpanProperty); }
        public static void SetRowSpan(FrameworkElement element, int value) { element.SetValue(RowSpanProperty, value); }
        public static int GetColumnSpan(FrameworkElement element) { return (int)element.GetValue(ColumnSpanProperty); }

        private static DefinitionBase[] Build<T>(PresentationFrameworkCollection<T> defs, bool infinite) where T : DefinitionBase
        {
            DefinitionBase[] a = defs.Count == 0 ? new DefinitionBase[] { new RowDefinition() } : defs.List.ToArray();
            foreach (var d in a)
            {
                var l = d.Length;
                d.Type = l.GridUnitType;
                d.Weight = l.Value;
                d.Min = d.MinLength; d.Max = Math.Max(d.Min, d.MaxLength);
                d.StarAsAuto = d.Type == GridUnitType.Star && infinite;
                d.StarDesired = 0;
                d.Size = d.Type == GridUnitType.Pixel ? Clamp(l.Value, d.Min, d.Max) : d.Min;
            }
            return a;
        }

        private static double Clamp(double v, double min, double max) { return Math.Max(min, Math.Min(v, max)); }
        private static bool IsAuto(DefinitionBase d) { return d.Type == GridUnitType.Auto || d.StarAsAuto; }
        private static bool IsStar(DefinitionBase d) { return d.Type == GridUnitType.Star && !d.StarAsAuto; }

        private static void Span(DefinitionBase[] defs, int index, int span, out int start, out int count)
        {
            start = Math.Max(0, Math.Min(index, defs.Length - 1));
            count = Math.Max(1, Math.Min(span, defs.Length - start));
        }

        private static bool HasStar(DefinitionBase[] d, int s, int n) { for (int i = s; i < s + n; i++) if (IsStar(d[i])) return true; return false; }
        private static bool HasAuto(DefinitionBase[] d, int s, int n) { for (int i = s; i < s + n; i++) if (IsAuto(d[i])) return true; return false; }
        private static double Sum(DefinitionBase[] d, int s, int n) { double t = 0; for (int i = s; i < s + n; i++) t += d[i].Size; return t; }

        private static void GrowAuto(DefinitionBase[] d, int s, int n, double desired)
        {
            double have = Sum(d, s, n);
            if (desired <= have) return;
            // A child spanning several definitions adds its whole shortfall to the last Auto
            // definition of its span, whereas Silverlight's Grid spreads the extra over the
            // spanned definitions. For example, desired 120 over two Auto columns of 30 each gives
            // have 60, so the second becomes 30 + 120 - 60 = 90, making 30 and 90.
            for (int i = s + n - 1; i >= s; i--)
                if (IsAuto(d[i])) { d[i].Size = Clamp(d[i].Size + desired - have, d[i].Min, d[i].Max); return; }
        }

        private static void Distribute(DefinitionBase[] d, double total)
        {
            if (double.IsInfinity(total)) return;
            double fixedSum = 0, weights = 0;
            foreach (var x in d) { if (IsStar(x)) weights += x.Weight; else fixedSum += x.Size; }
            double remaining = Math.Max(0, total - fixedSum);
            // Each star share is clamped on its own, and the space a clamp frees is not passed on
            // to the other star definitions, whereas Silverlight's Grid gives it to them. For
            // example, with 300 to fill and two 1* columns, the first capped at MaxWidth 50, the
            // shares are 50 and 150 and 100 is left unused; Silverlight gives the second column
            // 250.
            foreach (var x in d)
                if (IsStar(x)) x.Size = weights > 0 ? Clamp(remaining * x.Weight / weights, x.Min, x.Max) : 0;
        }

        private void Cell(UIElement c, out int c0, out int cn, out int r0, out int rn)
        {
            var fe = c as FrameworkElement;
            int col = fe == null ? 0 : GetColumn(fe), row = fe == null ? 0 : GetRow(fe);
            int cs = fe == null ? 1 : GetColumnSpan(fe), rs = fe == null ? 1 : GetRowSpan(fe);
            Span(_c, col, cs, out c0, out cn);
            Span(_r, row, rs, out r0, out rn);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            _c = Build(_cols, double.IsInfinity(availableSize.Width));
            _r = Build(_rows, double.IsInfinity(availableSize.Height));
            int c0, cn, r0, rn;
            foreach (var ch in Children)
            {
                Cell(ch, out c0, out cn, out r0, out rn);
                if (HasStar(_c, c0, cn) || HasStar(_r, r0, rn)) continue;
                ch.Measure(new Size(HasAuto(_c, c0, cn) ? double.PositiveInfinity : Sum(_c, c0, cn), HasAuto(_r, r0, rn) ? double.PositiveInfinity : Sum(_r, r0, rn)));
                GrowAuto(_c, c0, cn, ch.DesiredSize.Width);
                GrowAuto(_r, r0, rn, ch.DesiredSize.Height);
            }
            Distribute(_c, availableSize.Width);
            Distribute(_r, availableSize.Height);
            foreach (var ch in Children)
            {
                Cell(ch, out c0, out cn, out r0, out rn);
                bool cs = HasStar(_c, c0, cn), rs = HasStar(_r, r0, rn);
                if (!cs && !rs) continue;
                double w = !cs && HasAuto(_c, c0, cn) ? double.PositiveInfinity : Sum(_c, c0, cn);
                double h = !rs && HasAuto(_r, r0, rn) ? double.PositiveInfinity : Sum(_r, r0, rn);
                ch.Measure(new Size(w, h));
                if (!cs) GrowAuto(_c, c0, cn, ch.DesiredSize.Width);
                else if (cn == 1) _c[c0].StarDesired = Math.Max(_c[c0].StarDesired, ch.DesiredSize.Width);
                if (!rs) GrowAuto(_r, r0, rn, ch.DesiredSize.Height);
                else if (rn == 1) _r[r0].StarDesired = Math.Max(_r[r0].StarDesired, ch.DesiredSize.Height);
            }
            double dw = 0, dh = 0;
            foreach (var d in _c) dw += IsStar(d) ? Math.Min(d.StarDesired, d.Size) : d.Size;
            foreach (var d in _r) dh += IsStar(d) ? Math.Min(d.StarDesired, d.Size) : d.Size;
            return new Size(dw, dh);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (_c == null) MeasureOverride(finalSize);
            foreach (var d in _c) if (d.StarAsAuto) { d.StarAsAuto = false; }
            foreach (var d in _r) if (d.StarAsAuto) { d.StarAsAuto = false; }
            Distribute(_c, finalSize.Width);
            Distribute(_r, finalSize.Height);
            double o = 0;
            foreach (var d in _c) { d.Offset = o; o += d.Size; if (d is ColumnDefinition cd) cd.ActualWidth = d.Size; }
            o = 0;
            foreach (var d in _r) { d.Offset = o; o += d.Size; if (d is RowDefinition rd) rd.ActualHeight = d.Size; }
            int c0, cn, r0, rn;
            foreach (var ch in Children)
            {
                Cell(ch, out c0, out cn, out r0, out rn);
                ch.Arrange(new Rect(_c[c0].Offset, _r[r0].Offset, Sum(_c, c0, cn), Sum(_r, r0, rn)));
            }
            return finalSize;
        }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Reg<Border, Brush>("Background", layout: false);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Reg<Border, Thickness>("BorderThickness");
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Reg<Border, Thickness>("Padding");
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Reg<Border, CornerRadius>("CornerRadius", layout: false);
        private UIElement _child;

        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public Thickness BorderThickness { get { return (Thickness)GetValue(BorderThicknessProperty); } set { SetValue(BorderThicknessProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        public CornerRadius CornerRadius { get { return (CornerRadius)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }

        public UIElement Child
        {
            get { return _child; }
            set
            {
                if (_child == value) return;
                var old = _child;
                _child = null;
                DetachChild(old);
                _child = value;
                AttachChild(value);
            }
        }

        internal override int VisualChildrenCount { get { return _child == null ? 0 : 1; } }
        internal override UIElement GetVisualChild(int index) { if (_child == null || index != 0) throw new ArgumentOutOfRangeException("index"); return _child; }
        internal override void DetachChildFromOldParent(UIElement child) { if (_child == child) _child = null; child._visualParent = null; }

        internal static Size Deflate(Size s, Thickness a, Thickness b)
        {
            return new Size(Math.Max(0, s.Width - a.Left - a.Right - b.Left - b.Right), Math.Max(0, s.Height - a.Top - a.Bottom - b.Top - b.Bottom));
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var bt = BorderThickness; var p = Padding;
            double w = bt.Left + bt.Right + p.Left + p.Right, h = bt.Top + bt.Bottom + p.Top + p.Bottom;
            if (_child == null) return new Size(w, h);
            _child.Measure(Deflate(availableSize, bt, p));
            return new Size(_child.DesiredSize.Width + w, _child.DesiredSize.Height + h);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var bt = BorderThickness; var p = Padding;
            if (_child != null)
            {
                var inner = Deflate(finalSize, bt, p);
                _child.Arrange(new Rect(bt.Left + p.Left, bt.Top + p.Top, inner.Width, inner.Height));
            }
            return finalSize;
        }
    }
}
