// Stand-in for Silverlight's UIElement and FrameworkElement (Windows Phone 8 SDK): visual tree, measure/arrange with margins, sizes and alignment, Loaded/Unloaded/LayoutUpdated, names, resources, styles, DataContext.
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Media;

namespace System.Windows
{
    public abstract class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Reg<UIElement, Visibility>("Visibility", Visibility.Visible);
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Reg<UIElement, double>("Opacity", 1.0, layout: false);
        public static readonly DependencyProperty IsHitTestVisibleProperty = DependencyProperty.Reg<UIElement, bool>("IsHitTestVisible", true, layout: false);
        public static readonly DependencyProperty RenderTransformProperty = DependencyProperty.Reg<UIElement, Transform>("RenderTransform", null, layout: false);

        internal UIElement _visualParent;
        internal Point VisualOffset;
        internal bool IsLoadedInternal;

        public Visibility Visibility { get { return (Visibility)GetValue(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }
        public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
        public bool IsHitTestVisible { get { return (bool)GetValue(IsHitTestVisibleProperty); } set { SetValue(IsHitTestVisibleProperty, value); } }
        public Transform RenderTransform { get { return (Transform)GetValue(RenderTransformProperty); } set { SetValue(RenderTransformProperty, value); } }

        public Size DesiredSize { get; private set; }
        public Size RenderSize { get; private set; }

        public event EventHandler<System.Windows.Input.GestureEventArgs> Tap;

        internal bool RaiseTap(System.Windows.Input.GestureEventArgs e) { var h = Tap; if (h == null) return false; h(this, e); return true; }

        public void Measure(Size availableSize)
        {
            if (Visibility == Visibility.Collapsed) { DesiredSize = new Size(0, 0); return; }
            DesiredSize = MeasureCore(availableSize);
        }

        public void Arrange(Rect finalRect)
        {
            if (Visibility == Visibility.Collapsed) { RenderSize = new Size(0, 0); VisualOffset = new Point(finalRect.X, finalRect.Y); return; }
            RenderSize = ArrangeCore(finalRect);
        }

        internal virtual Size MeasureCore(Size availableSize) { return new Size(0, 0); }
        internal virtual Size ArrangeCore(Rect finalRect) { VisualOffset = new Point(finalRect.X, finalRect.Y); return new Size(finalRect.Width, finalRect.Height); }

        // ---- visual tree ----
        internal virtual int VisualChildrenCount { get { return 0; } }
        /// <summary>Brings generated children (item containers) up to date before the tree is read.</summary>
        internal virtual void EnsureVisualsForQuery() { }
        internal virtual UIElement GetVisualChild(int index) { throw new ArgumentOutOfRangeException("index"); }

        internal override DependencyObject InheritanceParent { get { return _visualParent; } }

        internal override IEnumerable<DependencyObject> InheritanceChildren
        {
            get
            {
                int n = VisualChildrenCount;
                for (int i = 0; i < n; i++) yield return GetVisualChild(i);
            }
        }

        /// <summary>Makes child a visual child of this element (removing it from a former parent).</summary>
        internal void AttachChild(UIElement child)
        {
            if (child == null) return;
            if (child._visualParent != null && child._visualParent != this) child._visualParent.DetachChildFromOldParent(child);
            child._visualParent = this;
            child.RefreshBindingsDeep();
            LayoutManager.Invalidate();
        }

        internal void DetachChild(UIElement child)
        {
            if (child == null || child._visualParent != this) return;
            child._visualParent = null;
            child.RefreshBindingsDeep();
            LayoutManager.Invalidate();
        }

        /// <summary>Called on the old parent when a child moves to another parent.</summary>
        internal virtual void DetachChildFromOldParent(UIElement child) { child._visualParent = null; }

        internal override void OnPropertyChangedInternal(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property.AffectsLayout) LayoutManager.Invalidate();
        }
    }

    public abstract class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Reg<FrameworkElement, double>("Width", double.NaN);
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Reg<FrameworkElement, double>("Height", double.NaN);
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Reg<FrameworkElement, double>("MinWidth", 0.0);
        public static readonly DependencyProperty MinHeightProperty = DependencyProperty.Reg<FrameworkElement, double>("MinHeight", 0.0);
        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Reg<FrameworkElement, double>("MaxWidth", double.PositiveInfinity);
        public static readonly DependencyProperty MaxHeightProperty = DependencyProperty.Reg<FrameworkElement, double>("MaxHeight", double.PositiveInfinity);
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Reg<FrameworkElement, Thickness>("Margin");
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Reg<FrameworkElement, HorizontalAlignment>("HorizontalAlignment", HorizontalAlignment.Stretch);
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Reg<FrameworkElement, VerticalAlignment>("VerticalAlignment", VerticalAlignment.Stretch);
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Reg<FrameworkElement, object>("DataContext", null, OnDataContextChanged, inherits: true, layout: false);
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Reg<FrameworkElement, Style>("Style", null, OnStyleChanged);
        public static readonly DependencyProperty NameProperty = DependencyProperty.Reg<FrameworkElement, string>("Name", "", layout: false);

        private ResourceDictionary _resources;
        private Size _unclippedDesired;

        /// <summary>Names of the XAML scope rooted here (set by the XAML loader on loaded roots and template roots).</summary>
        internal Dictionary<string, object> NameScope;

        public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public double MinWidth { get { return (double)GetValue(MinWidthProperty); } set { SetValue(MinWidthProperty, value); } }
        public double MinHeight { get { return (double)GetValue(MinHeightProperty); } set { SetValue(MinHeightProperty, value); } }
        public double MaxWidth { get { return (double)GetValue(MaxWidthProperty); } set { SetValue(MaxWidthProperty, value); } }
        public double MaxHeight { get { return (double)GetValue(MaxHeightProperty); } set { SetValue(MaxHeightProperty, value); } }
        public Thickness Margin { get { return (Thickness)GetValue(MarginProperty); } set { SetValue(MarginProperty, value); } }
        public HorizontalAlignment HorizontalAlignment { get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); } set { SetValue(HorizontalAlignmentProperty, value); } }
        public VerticalAlignment VerticalAlignment { get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); } set { SetValue(VerticalAlignmentProperty, value); } }
        public object DataContext { get { return GetValue(DataContextProperty); } set { SetValue(DataContextProperty, value); } }
        public Style Style { get { return (Style)GetValue(StyleProperty); } set { SetValue(StyleProperty, value); } }
        public string Name { get { return (string)GetValue(NameProperty); } set { SetValue(NameProperty, value); } }

        public double ActualWidth { get { return RenderSize.Width; } }
        public double ActualHeight { get { return RenderSize.Height; } }

        public ResourceDictionary Resources
        {
            get { return _resources ?? (_resources = new ResourceDictionary()); }
            set { _resources = value; }
        }

        public DependencyObject Parent { get { return _visualParent; } }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;

        private EventHandler _layoutUpdated;
        public event EventHandler LayoutUpdated
        {
            add { _layoutUpdated += value; }
            remove { _layoutUpdated -= value; }
        }

        internal bool HasLayoutUpdated { get { return _layoutUpdated != null; } }
        internal void RaiseLayoutUpdated() { _layoutUpdated?.Invoke(this, EventArgs.Empty); }
        internal void RaiseLoaded() { OnLoadedInternal(); Loaded?.Invoke(this, new RoutedEventArgs()); }
        internal void RaiseUnloaded() { OnUnloadedInternal(); Unloaded?.Invoke(this, new RoutedEventArgs()); }
        internal virtual void OnLoadedInternal() { }
        internal virtual void OnUnloadedInternal() { }

        public object FindName(string name)
        {
            for (UIElement e = this; e != null; e = e._visualParent)
            {
                var fe = e as FrameworkElement;
                if (fe != null && fe.NameScope != null)
                {
                    object o;
                    return fe.NameScope.TryGetValue(name, out o) ? o : null;
                }
            }
            return null;
        }

        public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
        {
            return BindingOperations.SetBinding(this, dp, binding);
        }

        private static void OnDataContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d._bindings == null) return;
            foreach (var kv in new List<KeyValuePair<DependencyProperty, BindingExpression>>(d._bindings))
                if (kv.Key != DataContextProperty) kv.Value.Refresh(false);
        }

        private static void OnStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var props = new HashSet<DependencyProperty>();
            Style.CollectProperties(e.OldValue as Style, props);
            Style.CollectProperties(e.NewValue as Style, props);
            var fe = (FrameworkElement)d;
            foreach (var p in props)
            {
                if (fe.HasLocalValue(p)) continue;
                object oldV; if (!Style.TryGet(e.OldValue as Style, p, out oldV)) oldV = p.Metadata.DefaultValue;
                fe.Changed(p, oldV, fe.GetValue(p));
            }
        }

        internal override bool TryGetStyleValue(DependencyProperty dp, out object value)
        {
            var s = _localStyle();
            if (s != null) return Style.TryGet(s, dp, out value);
            value = null; return false;
        }

        private Style _localStyle()
        {
            // the Style property itself is never styled: read it from the local value only
            var v = ReadLocalValue(StyleProperty);
            return v as Style;
        }

        // ---- layout ----
        private static void MinMax(double value, double min, double max, out double lo, out double hi)
        {
            hi = max;
            lo = Math.Min(min, hi);
            if (!double.IsNaN(value)) { hi = Math.Max(Math.Min(value, hi), lo); lo = hi; }
        }

        internal override Size MeasureCore(Size availableSize)
        {
            var m = Margin;
            double w = Math.Max(0, availableSize.Width - m.Left - m.Right);
            double h = Math.Max(0, availableSize.Height - m.Top - m.Bottom);
            double minW, maxW, minH, maxH;
            MinMax(Width, MinWidth, MaxWidth, out minW, out maxW);
            MinMax(Height, MinHeight, MaxHeight, out minH, out maxH);
            w = Math.Max(minW, Math.Min(w, maxW));
            h = Math.Max(minH, Math.Min(h, maxH));
            var d = MeasureOverride(new Size(w, h));
            double dw = Math.Max(d.Width, minW), dh = Math.Max(d.Height, minH);
            dw = Math.Min(dw, maxW); dh = Math.Min(dh, maxH);
            _unclippedDesired = new Size(dw, dh);
            dw += m.Left + m.Right; dh += m.Top + m.Bottom;
            dw = Math.Max(0, Math.Min(dw, availableSize.Width));
            dh = Math.Max(0, Math.Min(dh, availableSize.Height));
            if (double.IsNaN(dw) || double.IsInfinity(dw)) dw = 0;
            if (double.IsNaN(dh) || double.IsInfinity(dh)) dh = 0;
            return new Size(dw, dh);
        }

        internal override Size ArrangeCore(Rect finalRect)
        {
            var m = Margin;
            double slotW = Math.Max(0, finalRect.Width - m.Left - m.Right);
            double slotH = Math.Max(0, finalRect.Height - m.Top - m.Bottom);
            double w = slotW, h = slotH;
            if (HorizontalAlignment != HorizontalAlignment.Stretch) w = Math.Min(w, _unclippedDesired.Width);
            if (VerticalAlignment != VerticalAlignment.Stretch) h = Math.Min(h, _unclippedDesired.Height);
            double minW, maxW, minH, maxH;
            MinMax(Width, MinWidth, MaxWidth, out minW, out maxW);
            MinMax(Height, MinHeight, MaxHeight, out minH, out maxH);
            w = Math.Max(minW, Math.Min(w, maxW));
            h = Math.Max(minH, Math.Min(h, maxH));
            var r = ArrangeOverride(new Size(w, h));
            double rw = double.IsNaN(Width) ? Math.Max(minW, Math.Min(r.Width, maxW)) : w;
            double rh = double.IsNaN(Height) ? Math.Max(minH, Math.Min(r.Height, maxH)) : h;
            if (double.IsInfinity(rw) || double.IsNaN(rw)) rw = 0;
            if (double.IsInfinity(rh) || double.IsNaN(rh)) rh = 0;
            double x = finalRect.X + m.Left, y = finalRect.Y + m.Top;
            switch (HorizontalAlignment)
            {
                case HorizontalAlignment.Right: x += slotW - rw; break;
                case HorizontalAlignment.Center:
                case HorizontalAlignment.Stretch: x += (slotW - rw) / 2; break;
            }
            switch (VerticalAlignment)
            {
                case VerticalAlignment.Bottom: y += slotH - rh; break;
                case VerticalAlignment.Center:
                case VerticalAlignment.Stretch: y += (slotH - rh) / 2; break;
            }
            if (HorizontalAlignment == HorizontalAlignment.Stretch && rw >= slotW) x = finalRect.X + m.Left;
            if (VerticalAlignment == VerticalAlignment.Stretch && rh >= slotH) y = finalRect.Y + m.Top;
            VisualOffset = new Point(x, y);
            return new Size(rw, rh);
        }

        /// <summary>Default: measure every visual child with the available size; desired = the largest.</summary>
        protected virtual Size MeasureOverride(Size availableSize)
        {
            double w = 0, h = 0;
            int n = VisualChildrenCount;
            for (int i = 0; i < n; i++)
            {
                var c = GetVisualChild(i);
                c.Measure(availableSize);
                w = Math.Max(w, c.DesiredSize.Width);
                h = Math.Max(h, c.DesiredSize.Height);
            }
            return new Size(w, h);
        }

        protected virtual Size ArrangeOverride(Size finalSize)
        {
            int n = VisualChildrenCount;
            for (int i = 0; i < n; i++) GetVisualChild(i).Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            return finalSize;
        }
    }
}
