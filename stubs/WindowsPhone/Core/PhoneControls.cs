// Stand-in for Microsoft.Phone.Controls (Windows Phone 8 SDK): PhoneApplicationPage, PhoneApplicationFrame, orientations, WebBrowser, Pivot/PivotItem; and System.Windows.Controls.MediaElement. The browser and the media player record what they are asked and tell the host.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation
    {
        None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34
    }

    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation) { Orientation = orientation; }
        public PageOrientation Orientation { get; private set; }
    }

    [ContentProperty("Content")]
    public class PhoneApplicationPage : Page
    {
        public static readonly DependencyProperty SupportedOrientationsProperty = DependencyProperty.Reg<PhoneApplicationPage, SupportedPageOrientation>("SupportedOrientations", SupportedPageOrientation.Portrait, layout: false);
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Reg<PhoneApplicationPage, PageOrientation>("Orientation", PageOrientation.PortraitUp);
        public static readonly DependencyProperty ApplicationBarProperty = DependencyProperty.Reg<PhoneApplicationPage, IApplicationBar>("ApplicationBar", layout: false);

        private readonly Dictionary<string, object> _state = new Dictionary<string, object>();

        public SupportedPageOrientation SupportedOrientations { get { return (SupportedPageOrientation)GetValue(SupportedOrientationsProperty); } set { SetValue(SupportedOrientationsProperty, value); } }
        public PageOrientation Orientation { get { return (PageOrientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }
        public IApplicationBar ApplicationBar { get { return (IApplicationBar)GetValue(ApplicationBarProperty); } set { SetValue(ApplicationBarProperty, value); } }
        public IDictionary<string, object> State { get { return _state; } }

        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;
        public event EventHandler<CancelEventArgs> BackKeyPress;

        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e) { OrientationChanged?.Invoke(this, e); }

        protected virtual void OnBackKeyPress(CancelEventArgs e) { }

        internal void RaiseBackKeyPress(CancelEventArgs e)
        {
            BackKeyPress?.Invoke(this, e);
            OnBackKeyPress(e);
        }

        internal void RaiseOrientationChanged(PageOrientation o) { OnOrientationChanged(new OrientationChangedEventArgs(o)); }

        internal bool Supports(bool landscape)
        {
            var s = SupportedOrientations;
            return landscape ? (s & SupportedPageOrientation.Landscape) != 0 : (s & SupportedPageOrientation.Portrait) != 0;
        }
    }

    public class PhoneApplicationFrame : Frame
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Reg<PhoneApplicationFrame, PageOrientation>("Orientation", PageOrientation.PortraitUp);

        public PhoneApplicationFrame() { PhoneHost.FrameCreated(this); }

        public PageOrientation Orientation { get { return (PageOrientation)GetValue(OrientationProperty); } internal set { SetValue(OrientationProperty, value); } }

        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;
        public event EventHandler<CancelEventArgs> BackKeyPress;

        internal void RaiseBackKeyPress(CancelEventArgs e) { BackKeyPress?.Invoke(this, e); }

        internal void SetOrientation(PageOrientation o)
        {
            if (Orientation == o) return;
            Orientation = o;
            OrientationChanged?.Invoke(this, new OrientationChangedEventArgs(o));
        }

        /// <summary>A page shown in the frame takes the device's orientation if it supports it.</summary>
        internal override void OnPageShown(Page page, bool isNew)
        {
            var p = page as PhoneApplicationPage;
            if (p == null) return;
            bool landscape = PhoneHost.DeviceLandscape;
            if (!p.Supports(landscape)) landscape = !landscape;
            var o = landscape ? PageOrientation.LandscapeLeft : PageOrientation.PortraitUp;
            bool isLandscape = (p.Orientation & PageOrientation.Landscape) != 0;
            bool turn = isLandscape != landscape || p.Orientation == PageOrientation.None;
            if (turn) p.Orientation = o;
            SetOrientation(p.Orientation);
            // a page coming back from the back stack in another orientation is told, as on the phone
            if (turn && !isNew) p.RaiseOrientationChanged(o);
        }
    }

    public sealed class NavigatingEventArgs : CancelEventArgs
    {
        public NavigatingEventArgs(Uri uri) { Uri = uri; }
        public Uri Uri { get; private set; }
    }

    /// <summary>No browser engine: records the address or HTML it was given, raises the events, tells the host.</summary>
    public sealed class WebBrowser : Control
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Reg<WebBrowser, Uri>("Source", null, layout: false);
        /// <summary>
        /// Scripts never run in this stub, so this flag is only stored. On the phone, it decides
        /// whether the loaded page's JavaScript runs.
        /// </summary>
        public static readonly DependencyProperty IsScriptEnabledProperty = DependencyProperty.Reg<WebBrowser, bool>("IsScriptEnabled", false, layout: false);

        /// <summary>
        /// SaveToString reads this field. The phone's browser returns the HTML of the document it
        /// is showing, including pages loaded from an address. This stub gives back only the string
        /// passed to NavigateToString.
        /// </summary>
        private string _html;

        public Uri Source { get { return (Uri)GetValue(SourceProperty); } set { if (value != null) Navigate(value); else SetValue(SourceProperty, null); } }
        public bool IsScriptEnabled { get { return (bool)GetValue(IsScriptEnabledProperty); } set { SetValue(IsScriptEnabledProperty, value); } }

        public event EventHandler<NavigatingEventArgs> Navigating;
        public event EventHandler<NavigationEventArgs> Navigated;

        private void EnsureLoaded()
        {
            if (!IsLoadedInternal) throw new InvalidOperationException("You cannot call WebBrowser methods until it is in the visual tree.");
        }

        public void Navigate(Uri uri)
        {
            if (uri == null) throw new ArgumentNullException("uri");
            EnsureLoaded();
            Dispatcher.BeginInvoke(() => Go(uri, false));
        }

        public void NavigateToString(string html)
        {
            EnsureLoaded();
            Dispatcher.BeginInvoke(() =>
            {
                _html = html ?? "";
                SetValueInternal(SourceProperty, null);
                PhoneHost.Tell("WebBrowser: html " + Shorten(_html));
                var args = new NavigationEventArgs(null, null);
                Navigated?.Invoke(this, args);
            });
        }

        /// <summary>Navigating (cancellable), then the new address and Navigated.</summary>
        internal void Go(Uri uri, bool followedLink)
        {
            var nav = new NavigatingEventArgs(uri);
            Navigating?.Invoke(this, nav);
            if (nav.Cancel) { PhoneHost.Tell("WebBrowser: navigation to " + uri.OriginalString + " cancelled"); return; }
            _html = null;
            SetValueInternal(SourceProperty, uri);
            PhoneHost.Tell("WebBrowser: " + (followedLink ? "link " : "") + uri.OriginalString);
            var args = new NavigationEventArgs(null, uri);
            Navigated?.Invoke(this, args);
        }

        private static string Shorten(string s)
        {
            s = s.Replace("\r", " ").Replace("\n", " ");
            return s.Length > 80 ? s.Substring(0, 80) + "..." : s;
        }

        /// <summary>The HTML given to NavigateToString (null after navigating to an address).</summary>
        public string SaveToString() { return _html; }
    }

    /// <summary>Pivot of the phone: Pivot → Grid → ItemsPresenter → Grid → PivotItem → item content; only the selected item is visible.</summary>
    public class TemplatedItemsControl<T> : ItemsControl where T : FrameworkElement, new()
    {
        protected override bool IsItemItsOwnContainerOverride(object item) { return item is T; }
        protected override DependencyObject GetContainerForItemOverride() { return new T(); }
    }

    public class Pivot : TemplatedItemsControl<PivotItem>
    {
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Reg<Pivot, int>("SelectedIndex", -1, (d, e) => ((Pivot)d).Selection.OnIndexChanged((int)e.OldValue, (int)e.NewValue));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Reg<Pivot, object>("SelectedItem", null, (d, e) => ((Pivot)d).Selection.OnItemChanged(e.NewValue));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Reg<Pivot, object>("Title");

        internal readonly System.Windows.Controls.Primitives.SelectionLogic Selection;

        public Pivot()
        {
            Selection = new System.Windows.Controls.Primitives.SelectionLogic(this, SelectedIndexProperty, SelectedItemProperty, e => SelectionChanged?.Invoke(this, e));
        }

        public int SelectedIndex { get { return (int)GetValue(SelectedIndexProperty); } set { SetValue(SelectedIndexProperty, value); } }
        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }
        public object Title { get { return GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }

        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// The template holds only the items presenter. Title and each PivotItem's Header are
        /// stored but never drawn, and there is no swiping between items. The phone's Pivot draws a
        /// title and a header strip.
        /// </summary>
        internal override UIElement BuildTemplateRoot(ItemsPresenter presenter)
        {
            var g = new Grid();
            g.Children.Add(presenter);
            return g;
        }

        internal override Panel DefaultPanel() { return new Grid(); }

        internal override void OnItemsSourceReplaced() { Selection.OnSourceReplaced(); }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Selection.OnItemsChanged();
            if (SelectedIndex < 0 && Items.Count > 0) SelectedIndex = 0;
        }

        internal override void OnContainersGenerated() { Selection.MarkContainers(); }
    }

    public class PivotItem : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Reg<PivotItem, object>("Header");
        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
    }

    /// <summary>Toolkit's WrapPanel: children left to right, wrapping at the available width.</summary>
    public class WrapPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Reg<WrapPanel, System.Windows.Controls.Orientation>("Orientation", System.Windows.Controls.Orientation.Horizontal);
        public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.Reg<WrapPanel, double>("ItemWidth", double.NaN);
        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Reg<WrapPanel, double>("ItemHeight", double.NaN);

        public System.Windows.Controls.Orientation Orientation { get { return (System.Windows.Controls.Orientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }
        public double ItemWidth { get { return (double)GetValue(ItemWidthProperty); } set { SetValue(ItemWidthProperty, value); } }
        public double ItemHeight { get { return (double)GetValue(ItemHeightProperty); } set { SetValue(ItemHeightProperty, value); } }

        private Size ItemSize(UIElement c)
        {
            return new Size(double.IsNaN(ItemWidth) ? c.DesiredSize.Width : ItemWidth, double.IsNaN(ItemHeight) ? c.DesiredSize.Height : ItemHeight);
        }

        private Size Layout(Size limit, bool arrange)
        {
            bool h = Orientation == System.Windows.Controls.Orientation.Horizontal;
            double max = h ? limit.Width : limit.Height;
            double line = 0, lineThick = 0, total = 0, widest = 0;
            foreach (var c in Children)
            {
                var s = ItemSize(c);
                double along = h ? s.Width : s.Height, across = h ? s.Height : s.Width;
                if (line > 0 && line + along > max) { total += lineThick; widest = Math.Max(widest, line); line = 0; lineThick = 0; }
                if (arrange) c.Arrange(h ? new Rect(line, total, s.Width, s.Height) : new Rect(total, line, s.Width, s.Height));
                line += along;
                lineThick = Math.Max(lineThick, across);
            }
            total += lineThick; widest = Math.Max(widest, line);
            return h ? new Size(widest, total) : new Size(total, widest);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var childAvail = new Size(double.IsNaN(ItemWidth) ? availableSize.Width : ItemWidth, double.IsNaN(ItemHeight) ? availableSize.Height : ItemHeight);
            foreach (var c in Children) c.Measure(childAvail);
            return Layout(availableSize, false);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Layout(finalSize, true);
            return finalSize;
        }
    }
}

namespace System.Windows.Controls
{
    /// <summary>No player: keeps Source and state, raises MediaOpened/CurrentStateChanged through the dispatcher, tells the host.</summary>
    public sealed class MediaElement : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Reg<MediaElement, Uri>("Source", null, (d, e) => ((MediaElement)d).Open(), layout: false);
        /// <summary>
        /// Nothing is played in this stub, so Volume and Stretch only keep their values. On the
        /// phone, they set the sound level and how the video fills the element.
        /// </summary>
        public static readonly DependencyProperty VolumeProperty = DependencyProperty.Reg<MediaElement, double>("Volume", 0.5, layout: false);
        public static readonly DependencyProperty AutoPlayProperty = DependencyProperty.Reg<MediaElement, bool>("AutoPlay", true, layout: false);
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Reg<MediaElement, Stretch>("Stretch", Stretch.Uniform);

        private MediaElementState _state = MediaElementState.Closed;
        private bool _playRequested;
        private int _openId;

        public Uri Source { get { return (Uri)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        public double Volume { get { return (double)GetValue(VolumeProperty); } set { SetValue(VolumeProperty, value); } }
        public bool AutoPlay { get { return (bool)GetValue(AutoPlayProperty); } set { SetValue(AutoPlayProperty, value); } }
        public Stretch Stretch { get { return (Stretch)GetValue(StretchProperty); } set { SetValue(StretchProperty, value); } }
        public MediaElementState CurrentState { get { return _state; } }

        public event RoutedEventHandler CurrentStateChanged;
        public event RoutedEventHandler MediaOpened;

        /// <summary>Leaving the visual tree closes the media; coming back opens the Source again.</summary>
        internal override void OnUnloadedInternal()
        {
            if (_state == MediaElementState.Closed) return;
            _openId++;
            _playRequested = false;
            PhoneHost.Tell("MediaElement: close " + (Source == null ? "" : Source.OriginalString));
            SetState(MediaElementState.Closed, null);
        }

        internal override void OnLoadedInternal()
        {
            if (Source != null && _state == MediaElementState.Closed) Open();
        }

        /// <summary>
        /// Every Source opens successfully in this stub, and MediaOpened follows one dispatcher
        /// turn later. The real MediaElement can raise MediaFailed instead, and it also reports a
        /// natural duration and position, which this stub lacks.
        /// </summary>
        private void Open()
        {
            int id = ++_openId;
            _playRequested = false;
            if (Source == null) { SetState(MediaElementState.Closed, null); return; }
            PhoneHost.Tell("MediaElement: open " + Source.OriginalString);
            SetState(MediaElementState.Opening, null);
            Dispatcher.BeginInvoke(() =>
            {
                if (id != _openId) return;
                MediaOpened?.Invoke(this, new RoutedEventArgs());
                if (AutoPlay || _playRequested) SetState(MediaElementState.Playing, "play");
                else SetState(MediaElementState.Stopped, null);
            });
        }

        private void SetState(MediaElementState s, string told)
        {
            if (told != null) PhoneHost.Tell("MediaElement: " + told + " " + (Source == null ? "" : Source.OriginalString));
            if (_state == s) return;
            _state = s;
            Dispatcher.BeginInvoke(() => CurrentStateChanged?.Invoke(this, new RoutedEventArgs()));
        }

        public void Play()
        {
            if (_state == MediaElementState.Opening) { _playRequested = true; return; }
            if (Source == null) return;
            SetState(MediaElementState.Playing, "play");
        }

        public void Pause()
        {
            if (_state == MediaElementState.Playing) SetState(MediaElementState.Paused, "pause");
        }

        public void Stop()
        {
            if (_state == MediaElementState.Opening) { _playRequested = false; return; }
            if (Source != null && _state != MediaElementState.Closed) SetState(MediaElementState.Stopped, "stop");
        }
    }
}
