// Stand-in for Silverlight's layout pass and System.Windows.Media.VisualTreeHelper (Windows Phone 8 SDK): measure/arrange from the root visual at the screen size, then Loaded/Unloaded and LayoutUpdated.
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    internal static class LayoutManager
    {
        private static bool _dirty = true;
        private static readonly List<UIElement> _loaded = new List<UIElement>();
        private static bool _inPass;

        internal static void Invalidate() { _dirty = true; }

        internal static void Reset()
        {
            _loaded.Clear();
            _dirty = true;
        }

        /// <summary>One layout pass if something changed. True if a pass ran.</summary>
        internal static bool RunPass()
        {
            if (!_dirty || _inPass) return false;
            _dirty = false;
            _inPass = true;
            try
            {
                var root = Application.Current == null ? null : Application.Current.RootVisual;
                var live = new List<UIElement>();
                if (root != null)
                {
                    var size = Microsoft.Phone.PhoneHost.ScreenSize;
                    Dispatcher.Run(() =>
                    {
                        root.Measure(size);
                        root.Arrange(new Rect(0, 0, size.Width, size.Height));
                    });
                    Collect(root, live);
                }
                var liveSet = new HashSet<UIElement>(live);
                foreach (var e in _loaded.ToArray())
                {
                    if (liveSet.Contains(e)) continue;
                    _loaded.Remove(e);
                    e.IsLoadedInternal = false;
                    if (e is FrameworkElement fe) Dispatcher.Run(fe.RaiseUnloaded);
                }
                foreach (var e in live)
                {
                    if (e.IsLoadedInternal) continue;
                    e.IsLoadedInternal = true;
                    _loaded.Add(e);
                    if (e is FrameworkElement fe) Dispatcher.Run(fe.RaiseLoaded);
                }
                foreach (var e in live)
                    if (e is FrameworkElement fe && fe.HasLayoutUpdated && fe.IsLoadedInternal) Dispatcher.Run(fe.RaiseLayoutUpdated);
            }
            finally { _inPass = false; }
            return true;
        }

        private static void Collect(UIElement e, List<UIElement> into)
        {
            into.Add(e);
            int n = e.VisualChildrenCount;
            for (int i = 0; i < n; i++)
            {
                var c = e.GetVisualChild(i);
                if (c != null) Collect(c, into);
            }
        }

        /// <summary>Position of the element's top-left corner on the screen (render transforms ignored).</summary>
        internal static Point RootPosition(UIElement e)
        {
            double x = 0, y = 0;
            for (; e != null; e = e._visualParent) { x += e.VisualOffset.X; y += e.VisualOffset.Y; }
            return new Point(x, y);
        }
    }
}

namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            var e = reference as UIElement;
            // Item containers are built here on demand, so children can show up before any layout
            // pass. In Silverlight, a control that has not been templated or loaded yet reports no
            // visual children.
            if (e != null) e.EnsureVisualsForQuery();
            if (e == null || childIndex < 0 || childIndex >= e.VisualChildrenCount) throw new ArgumentOutOfRangeException("childIndex");
            return e.GetVisualChild(childIndex);
        }

        public static int GetChildrenCount(DependencyObject reference)
        {
            var e = reference as UIElement;
            if (e != null) e.EnsureVisualsForQuery();
            return e == null ? 0 : e.VisualChildrenCount;
        }

        public static DependencyObject GetParent(DependencyObject reference)
        {
            var e = reference as UIElement;
            return e == null ? null : e._visualParent;
        }
    }
}
