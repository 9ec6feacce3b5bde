// Stand-in for the phone itself (host side, core part): runs the UI dispatcher, timers and layout; back key, rotation, taps, clicks, list selection, typing, links in a browser control; tells the host what the app asks of the phone.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Microsoft.Phone.Controls;

namespace Microsoft.Phone
{
    // Each person's action (in this part and the services part) runs the phone until idle before it returns.
    public static partial class PhoneHost
    {
        private static readonly List<Exception> _unhandled = new List<Exception>();

        /// <summary>One readable line per thing the app asks of the phone (task shown, message box, browser, media...).</summary>
        public static event Action<string> Asked;

        internal static void Tell(string line)
        {
            var h = Asked;
            if (h != null) h(line);
        }

        /// <summary>Exceptions that reached Application.UnhandledException without being handled (the phone would close the app).</summary>
        public static IList<Exception> UnhandledExceptions { get { lock (_unhandled) return _unhandled.ToArray(); } }

        internal static void ReportUnhandled(Exception ex)
        {
            bool handled = false;
            try { handled = Application.Current != null && Application.Current.RaiseUnhandledException(ex); }
            catch (Exception inner) { ex = new AggregateException(ex, inner); }
            if (handled) return;
            lock (_unhandled) _unhandled.Add(ex);
            Tell("Unhandled exception: " + ex.GetType().FullName + ": " + ex.Message);
        }

        /// <summary>The phone's frame (the last PhoneApplicationFrame created, normally App.RootFrame).</summary>
        public static PhoneApplicationFrame Frame { get; private set; }

        internal static void FrameCreated(PhoneApplicationFrame frame) { Frame = frame; }

        /// <summary>The page the frame shows.</summary>
        public static PhoneApplicationPage CurrentPage { get { return Frame == null ? null : Frame.Content as PhoneApplicationPage; } }

        /// <summary>How the device is held; a page that does not support it stays as it is.</summary>
        internal static bool DeviceLandscape;

        /// <summary>True when the frame shows its page in landscape.</summary>
        public static bool IsLandscape
        {
            get { return Frame != null && (Frame.Orientation & PageOrientation.Landscape) != 0; }
        }

        /// <summary>480x800 in portrait, 800x480 in landscape.</summary>
        public static Size ScreenSize { get { return IsLandscape ? new Size(800, 480) : new Size(480, 800); } }

        /// <summary>Where the element was arranged on the screen (render transforms ignored).</summary>
        public static Rect Bounds(UIElement element)
        {
            var p = LayoutManager.RootPosition(element);
            return new Rect(p.X, p.Y, element.RenderSize.Width, element.RenderSize.Height);
        }

        /// <summary>Runs queued UI work, due timers and the layout pass until nothing is queued, no network work
        /// started through the stand-in (or by the app through HttpWebRequest) is pending and 150 ms passed quietly
        /// (750 ms after an HTTP response). False if 10 s ran out first.</summary>
        public static bool RunUntilIdle()
        {
            return Loop(10000, true);
        }

        /// <summary>Keeps the phone running for ms milliseconds (timers fire).</summary>
        public static void Pump(int ms)
        {
            Loop(ms, false);
        }

        private static int _httpInFlight;
        private static long _lastHttpStop;

        private static long _cpuMarkAt;
        private static TimeSpan _cpuMark;
        private static bool _busy;

        /// <summary>True once 750 ms passed since the last HTTP response came in and the process no longer keeps
        /// half a core busy (the app's own HttpWebRequest callback may still be parsing the answer on another
        /// thread before it queues its result on the dispatcher).</summary>
        private static bool HttpSettled
        {
            get
            {
                long last = Volatile.Read(ref _lastHttpStop);
                if (last == 0) return true;
                long now = Stopwatch.GetTimestamp();
                double sinceMark = (now - _cpuMarkAt) * 1000.0 / Stopwatch.Frequency;
                if (sinceMark >= 100)
                {
                    TimeSpan cpu = Environment.CpuUsage.TotalTime;
                    _busy = (cpu - _cpuMark).TotalMilliseconds > sinceMark / 2;
                    _cpuMark = cpu;
                    _cpuMarkAt = now;
                }
                return !_busy && (now - last) * 1000.0 / Stopwatch.Frequency >= 750;
            }
        }
        private static IDisposable _httpWatch;

        /// <summary>Counts .NET HTTP requests in flight (HttpWebRequest runs on HttpClient, which reports
        /// through the "HttpHandlerDiagnosticListener"), so RunUntilIdle also waits for requests the app starts itself.</summary>
        internal static void WatchHttp()
        {
            if (_httpWatch != null) return;
            _httpWatch = DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name != "HttpHandlerDiagnosticListener") return;
                listener.Subscribe(new Observer<KeyValuePair<string, object>>(kv =>
                {
                    if (kv.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref _httpInFlight);
                    else if (kv.Key == "System.Net.Http.HttpRequestOut.Stop")
                    {
                        int v;
                        do { v = Volatile.Read(ref _httpInFlight); } while (v > 0 && Interlocked.CompareExchange(ref _httpInFlight, v - 1, v) != v);
                        Volatile.Write(ref _lastHttpStop, Stopwatch.GetTimestamp());
                    }
                }), (name, a, b) => name.StartsWith("System.Net.Http.HttpRequestOut", StringComparison.Ordinal));
            }));
        }

        private sealed class Observer<T> : IObserver<T>
        {
            private readonly Action<T> _next;
            public Observer(Action<T> next) { _next = next; }
            public void OnNext(T value) { _next(value); }
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }

        private static bool Loop(int ms, bool stopWhenIdle)
        {
            WatchHttp();
            var d = Dispatcher.Current;
            d.TakeThread();
            var sw = Stopwatch.StartNew();
            long quietSince = 0;
            int layoutOnly = 0;
            while (sw.ElapsedMilliseconds < ms)
            {
                bool work = d.RunQueued();
                work |= d.RunDueTimers();
                if (work) layoutOnly = 0;
                bool layout = false;
                if (!d.HasQueued && layoutOnly < 50)
                {
                    layout = LayoutManager.RunPass();
                    if (layout && ++layoutOnly == 50) Tell("Layout: LayoutUpdated handlers keep changing the layout; stopped after 50 passes");
                }
                if (work || layout) { quietSince = sw.ElapsedMilliseconds; continue; }
                if (Volatile.Read(ref PendingNetwork) > 0 || Volatile.Read(ref _httpInFlight) > 0) { d.WaitForWork(5); quietSince = sw.ElapsedMilliseconds; continue; }
                if (stopWhenIdle && sw.ElapsedMilliseconds - quietSince >= 150 && HttpSettled) return true;
                int wait = 10;
                var next = d.NextTimerDue;
                if (next.HasValue) wait = (int)Math.Max(1, Math.Min(wait, (next.Value - Dispatcher.Now).TotalMilliseconds));
                d.WaitForWork(wait);
            }
            return !stopWhenIdle;
        }

        /// <summary>Lets ms milliseconds pass at once for DispatcherTimers (e.g. a 30 s refresh), then runs until idle.</summary>
        public static bool AdvanceTime(int ms)
        {
            Dispatcher.Skip(TimeSpan.FromMilliseconds(ms));
            return RunUntilIdle();
        }

        private static void Ui(Action a)
        {
            Dispatcher.Current.TakeThread();
            Dispatcher.Run(a);
        }

        /// <summary>The back key: the page's OnBackKeyPress, then back unless cancelled. False when there is
        /// nowhere to go back to (the phone would leave the app).</summary>
        public static bool Back()
        {
            var page = CurrentPage;
            if (page == null || Frame == null) return false;
            var e = new CancelEventArgs();
            Ui(() => { Frame.RaiseBackKeyPress(e); if (!e.Cancel) page.RaiseBackKeyPress(e); });
            if (!e.Cancel)
            {
                if (!Frame.CanGoBack) return false;
                Ui(Frame.GoBack);
            }
            RunUntilIdle();
            return true;
        }

        /// <summary>Turns the device between portrait and landscape; the current page follows if it supports
        /// the new orientation (OrientationChanged). True if the page turned.</summary>
        public static bool Rotate()
        {
            DeviceLandscape = !DeviceLandscape;
            var page = CurrentPage;
            bool turned = false;
            if (page != null && page.Supports(DeviceLandscape))
            {
                var o = DeviceLandscape ? PageOrientation.LandscapeLeft : PageOrientation.PortraitUp;
                turned = true;
                Ui(() =>
                {
                    page.Orientation = o;
                    Frame.SetOrientation(o);
                    page.RaiseOrientationChanged(o);
                });
                LayoutManager.Invalidate();
            }
            RunUntilIdle();
            return turned;
        }

        private static bool Reachable(UIElement e)
        {
            for (var x = e; x != null; x = x._visualParent)
                if (x.Visibility == Visibility.Collapsed || !x.IsHitTestVisible) return false;
            return true;
        }

        /// <summary>A finger tap on the element: selects the list item it is in, clicks the button it is in,
        /// then raises Tap from the element up. False if the element cannot be hit.</summary>
        public static bool Tap(UIElement element)
        {
            if (element == null || !Reachable(element)) return false;
            var b = Bounds(element);
            var args = new System.Windows.Input.GestureEventArgs(new Point(b.X + b.Width / 2, b.Y + b.Height / 2));
            Ui(() =>
            {
                for (var x = element; x != null; x = x._visualParent)
                {
                    if (x is ListBoxItem item)
                    {
                        var owner = ItemsControl.ItemsControlFromItemContainer(item) as Selector;
                        if (owner != null) owner.SelectedIndex = owner.IndexOfContainer(item);
                        break;
                    }
                    if (x is ButtonBase button) { button.PerformClick(); break; }
                }
                for (var x = element; x != null && !args.Handled; x = x._visualParent) x.RaiseTap(args);
            });
            RunUntilIdle();
            return true;
        }

        /// <summary>Clicks the button (Click event).</summary>
        public static bool Click(ButtonBase button)
        {
            if (button == null || !Reachable(button) || !button.IsEnabled) return false;
            Ui(button.PerformClick);
            RunUntilIdle();
            return true;
        }

        /// <summary>Picks item index of a list (SelectedIndex, SelectionChanged).</summary>
        public static bool Select(Selector list, int index)
        {
            if (list == null || index < -1 || index >= list.Items.Count) return false;
            Ui(() => list.SelectedIndex = index);
            RunUntilIdle();
            return true;
        }

        /// <summary>Swipes a pivot to item index.</summary>
        public static bool Select(Pivot pivot, int index)
        {
            if (pivot == null || index < 0 || index >= pivot.Items.Count) return false;
            Ui(() => pivot.SelectedIndex = index);
            RunUntilIdle();
            return true;
        }

        /// <summary>Types text into the box (replacing its text; TextChanged).</summary>
        public static void Type(TextBox box, string text)
        {
            Ui(() => box.Text = text ?? "");
            RunUntilIdle();
        }

        /// <summary>A link followed inside the browser control: Navigating (cancellable), then Navigated.</summary>
        public static void FollowLink(WebBrowser browser, Uri uri)
        {
            Ui(() => browser.Go(uri, true));
            RunUntilIdle();
        }

        /// <summary>Forgets the running app (queued work, timers, frame, orientation, recorded exceptions) so another can start.</summary>
        public static void Reset()
        {
            Dispatcher.Current.Clear();
            LayoutManager.Reset();
            Application.Current = null;
            Frame = null;
            DeviceLandscape = false;
            lock (_unhandled) _unhandled.Clear();
        }
    }
}
