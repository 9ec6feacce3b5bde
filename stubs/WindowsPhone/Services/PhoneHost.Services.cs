// Stand-in for the phone itself (host side, services part): lifetime events (a tombstoned app restarted), application bar clicks, GPS fixes, toasts, toolkit gestures, the saved-pictures folder, and the pending-network counter.
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Notification;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone
{
    public static partial class PhoneHost
    {
        // Network work started through the stand-in (WebClient downloads, push-channel callbacks) that has not yet
        // queued its result on the UI dispatcher; RunUntilIdle waits while it is above zero.
        internal static int PendingNetwork;

        /// <summary>Where MediaLibrary.SavePicture writes (created when first needed).</summary>
        public static string SavedPicturesFolder { get; set; } = Path.Combine(Path.GetTempPath(), "dornedex-saved-pictures");

        static PhoneApplicationService Service()
        {
            return PhoneApplicationService.Current ?? throw new InvalidOperationException("No PhoneApplicationService: App.xaml's ApplicationLifetimeObjects did not create one.");
        }

        /// <summary>Raises PhoneApplicationService.Launching (a fresh start).</summary>
        public static void Launch() { Service().RaiseLaunching(); }

        /// <summary>Raises Deactivated (the app is sent to the background; State is kept).</summary>
        public static void Deactivate() { Service().RaiseDeactivated(); RunUntilIdle(); }

        /// <summary>Raises Activated. With instancePreserved false (tombstoned) the app's process was gone: the app
        /// starts over as if new (its statics at their initial values, a new App, no Launching), State comes back
        /// serialized as the phone keeps it, and the frame shows the page that was current, made anew from its
        /// address, over a back stack of addresses only.</summary>
        public static void Activate(bool instancePreserved)
        {
            if (instancePreserved)
            {
                Service().RaiseActivated();
                RunUntilIdle();
                return;
            }
            var saved = new List<(string Key, Type Type, byte[] Json)>();
            foreach (var pair in Service().State)
            {
                var buffer = new MemoryStream();
                if (pair.Value != null) new DataContractJsonSerializer(pair.Value.GetType()).WriteObject(buffer, pair.Value);
                saved.Add((pair.Key, pair.Value?.GetType(), buffer.ToArray()));
            }
            var oldFrame = Frame;
            Type appType = Application.Current.GetType();
            Reset();
            RestartStatics(appType.Assembly);
            Activator.CreateInstance(appType);
            var state = new Dictionary<string, object>();
            foreach (var (key, type, json) in saved)
                state[key] = type == null ? null : new DataContractJsonSerializer(type).ReadObject(new MemoryStream(json));
            Service().State = state;
            Service().RaiseActivated();
            Frame.Restore(oldFrame);
            RunUntilIdle();
        }

        // A new process: every static field of the app's assembly back at its initial value. Readonly ones (set
        // once, by their type's initializer, which in the app sets nothing else) keep theirs; the initializers of
        // the other types run again, called through their code's address since reflection runs one only once.
        public static unsafe void RestartStatics(Assembly app)
        {
            foreach (Type type in app.GetTypes())
            {
                bool readOnly = false;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly) readOnly = true;
                    else if (!field.IsLiteral) field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                }
                if (!readOnly && type.TypeInitializer != null) ((delegate*<void>)type.TypeInitializer.MethodHandle.GetFunctionPointer())();
            }
        }

        /// <summary>Raises Closing (the app is leaving, e.g. back from its first page).</summary>
        public static void Close() { Service().RaiseClosing(); }

        /// <summary>Clicks button <paramref name="index"/> of the current page's ApplicationBar; false if
        /// there is no such visible, enabled button.</summary>
        public static bool AppBarClick(int index)
        {
            var bar = CurrentPage?.ApplicationBar;
            if (bar == null || !bar.IsVisible || index < 0 || index >= bar.Buttons.Count) return false;
            var button = bar.Buttons[index] as ApplicationBarIconButton;
            if (button == null || !button.IsEnabled) return false;
            button.RaiseClick();
            RunUntilIdle();
            return true;
        }

        /// <summary>A location fix for every started GeoCoordinateWatcher; returns how many got it.</summary>
        public static int Gps(double latitude, double longitude)
        {
            var where = new GeoCoordinate(latitude, longitude);
            var watchers = GeoCoordinateWatcher.Started();
            foreach (var w in watchers) w.Fix(where);
            RunUntilIdle();
            return watchers.Count;
        }

        /// <summary>A toast pushed to every open notification channel (raised on the thread pool);
        /// returns how many channels got it.</summary>
        public static int Toast(string text1, string text2)
        {
            var channels = HttpNotificationChannel.OpenChannels();
            Tell("Toast: " + text1 + " | " + text2 + " (" + channels.Count + " open channel(s))");
            foreach (var c in channels)
                c.RaiseToast(new Dictionary<string, string> { { "wp:Text1", text1 ?? "" }, { "wp:Text2", text2 ?? "" } });
            RunUntilIdle();
            return channels.Count;
        }

        // The element itself or the first descendant (visual tree) that has a toolkit GestureListener.
        static UIElement WithListener(DependencyObject element, out GestureListener listener)
        {
            listener = GestureService.Find(element);
            if (listener != null) return element as UIElement;
            int n = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < n; i++)
            {
                var found = WithListener(VisualTreeHelper.GetChild(element, i), out listener);
                if (found != null) return found;
            }
            return null;
        }

        static Point Centre(UIElement e)
        {
            var fe = e as FrameworkElement;
            return fe == null ? new Point(0, 0) : new Point(fe.ActualWidth / 2, fe.ActualHeight / 2);
        }

        /// <summary>A double tap at (x, y): a tap, then a second touch that raises DoubleTap.</summary>
        public static bool DoubleTap(DependencyObject element, double x, double y)
        {
            var target = WithListener(element, out var l);
            if (target == null) return false;
            var at = new Point(x, y);
            l.RaiseGestureBegin(target, new GestureEventArgs(at));
            l.RaiseTap(target, new GestureEventArgs(at));
            l.RaiseGestureCompleted(target, new GestureEventArgs(at));
            l.RaiseGestureBegin(target, new GestureEventArgs(at));
            l.RaiseDoubleTap(target, new GestureEventArgs(at));
            l.RaiseGestureCompleted(target, new GestureEventArgs(at));
            RunUntilIdle();
            return true;
        }

        /// <summary>A pinch about the element's centre, fingers 100 apart horizontally, ending at
        /// <paramref name="ratio"/> times that distance in one PinchDelta event.</summary>
        public static bool Pinch(DependencyObject element, double ratio)
        {
            var target = WithListener(element, out var l);
            if (target == null) return false;
            var c = Centre(target);
            Point F(double r, int sign) { return new Point(c.X + sign * 50 * r, c.Y); }
            l.RaiseGestureBegin(target, new GestureEventArgs(c));
            l.RaisePinchStarted(target, new PinchStartedGestureEventArgs(F(1, -1), F(1, 1)));
            l.RaisePinchDelta(target, new PinchGestureEventArgs(F(ratio, -1), F(ratio, 1), ratio));
            l.RaiseGestureCompleted(target, new GestureEventArgs(F(ratio, -1)));
            RunUntilIdle();
            return true;
        }

        /// <summary>A drag from the element's centre by (dx, dy) in one DragDelta event.</summary>
        public static bool Drag(DependencyObject element, double dx, double dy)
        {
            var target = WithListener(element, out var l);
            if (target == null) return false;
            var c = Centre(target);
            l.RaiseGestureBegin(target, new GestureEventArgs(c));
            var end = new Point(c.X + dx, c.Y + dy);
            l.RaiseDragDelta(target, new DragDeltaGestureEventArgs(end, dx, dy));
            l.RaiseGestureCompleted(target, new GestureEventArgs(end));
            RunUntilIdle();
            return true;
        }
    }
}
