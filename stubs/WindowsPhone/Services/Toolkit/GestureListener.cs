// Stand-in for the Windows Phone Toolkit's GestureService / GestureListener and gesture event args (Microsoft.Phone.Controls): gestures are raised by the host through PhoneHost.GestureTap/DoubleTap/Pinch/Drag.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public static class GestureService
    {
        public static readonly DependencyProperty GestureListenerProperty =
            DependencyProperty.RegisterAttached("GestureListener", typeof(GestureListener), typeof(GestureService), new PropertyMetadata(null));

        public static GestureListener GetGestureListener(DependencyObject obj)
        {
            var listener = (GestureListener)obj.GetValue(GestureListenerProperty);
            if (listener == null) { listener = new GestureListener(); obj.SetValue(GestureListenerProperty, listener); }
            return listener;
        }

        public static void SetGestureListener(DependencyObject obj, GestureListener value) { obj.SetValue(GestureListenerProperty, value); }

        internal static GestureListener Find(DependencyObject obj) { return (GestureListener)obj.GetValue(GestureListenerProperty); }
    }

    public class GestureListener : DependencyObject
    {
        public event EventHandler<GestureEventArgs> GestureBegin;
        public event EventHandler<GestureEventArgs> GestureCompleted;
        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> DoubleTap;
        public event EventHandler<DragStartedGestureEventArgs> DragStarted;
        public event EventHandler<DragDeltaGestureEventArgs> DragDelta;
        public event EventHandler<DragCompletedGestureEventArgs> DragCompleted;
        public event EventHandler<PinchStartedGestureEventArgs> PinchStarted;
        public event EventHandler<PinchGestureEventArgs> PinchDelta;
        public event EventHandler<PinchGestureEventArgs> PinchCompleted;

        // The toolkit raises them with the element the listener is attached to as sender.
        internal void RaiseGestureBegin(object s, GestureEventArgs e) { GestureBegin?.Invoke(s, e); }
        internal void RaiseGestureCompleted(object s, GestureEventArgs e) { GestureCompleted?.Invoke(s, e); }
        internal void RaiseTap(object s, GestureEventArgs e) { Tap?.Invoke(s, e); }
        internal void RaiseDoubleTap(object s, GestureEventArgs e) { DoubleTap?.Invoke(s, e); }
        internal void RaiseDragStarted(object s, DragStartedGestureEventArgs e) { DragStarted?.Invoke(s, e); }
        internal void RaiseDragDelta(object s, DragDeltaGestureEventArgs e) { DragDelta?.Invoke(s, e); }
        internal void RaiseDragCompleted(object s, DragCompletedGestureEventArgs e) { DragCompleted?.Invoke(s, e); }
        internal void RaisePinchStarted(object s, PinchStartedGestureEventArgs e) { PinchStarted?.Invoke(s, e); }
        internal void RaisePinchDelta(object s, PinchGestureEventArgs e) { PinchDelta?.Invoke(s, e); }
        internal void RaisePinchCompleted(object s, PinchGestureEventArgs e) { PinchCompleted?.Invoke(s, e); }
    }

    // Positions are in the coordinates of the element the gesture was given on (no rendering, so no transforms between elements).
    public class GestureEventArgs : EventArgs
    {
        internal Point Where;
        internal GestureEventArgs(object source, Point where) { OriginalSource = source; Where = where; }
        public object OriginalSource { get; private set; }
        public bool Handled { get; set; }
        public Point GetPosition(UIElement relativeTo) { return Where; }
    }

    public class MultiTouchGestureEventArgs : GestureEventArgs
    {
        readonly Point second;
        internal MultiTouchGestureEventArgs(object source, Point first, Point second) : base(source, first) { this.second = second; }
        public Point GetPosition(UIElement relativeTo, int index) { return index == 0 ? Where : second; }
    }

    public class PinchStartedGestureEventArgs : MultiTouchGestureEventArgs
    {
        internal PinchStartedGestureEventArgs(object source, Point first, Point second) : base(source, first, second) { }
        public double Distance { get; internal set; }
        public double Angle { get; internal set; }
    }

    public class PinchGestureEventArgs : MultiTouchGestureEventArgs
    {
        internal PinchGestureEventArgs(object source, Point first, Point second, double ratio) : base(source, first, second) { DistanceRatio = ratio; }
        public double DistanceRatio { get; private set; }
        public double TotalAngleDelta { get; internal set; }
    }

    public class DragStartedGestureEventArgs : GestureEventArgs
    {
        internal DragStartedGestureEventArgs(object source, Point where, Orientation direction) : base(source, where) { Direction = direction; }
        public Orientation Direction { get; private set; }
    }

    public class DragDeltaGestureEventArgs : GestureEventArgs
    {
        internal DragDeltaGestureEventArgs(object source, Point where, double dx, double dy) : base(source, where)
        {
            HorizontalChange = dx; VerticalChange = dy;
            Direction = Math.Abs(dx) >= Math.Abs(dy) ? Orientation.Horizontal : Orientation.Vertical;
        }
        public double HorizontalChange { get; private set; }
        public double VerticalChange { get; private set; }
        public Orientation Direction { get; private set; }
    }

    public class DragCompletedGestureEventArgs : GestureEventArgs
    {
        internal DragCompletedGestureEventArgs(object source, Point where, double dx, double dy) : base(source, where)
        {
            HorizontalChange = dx; VerticalChange = dy;
            Direction = Math.Abs(dx) >= Math.Abs(dy) ? Orientation.Horizontal : Orientation.Vertical;
        }
        public double HorizontalChange { get; private set; }
        public double VerticalChange { get; private set; }
        public Orientation Direction { get; private set; }
        public double HorizontalVelocity { get; internal set; }
        public double VerticalVelocity { get; internal set; }
    }
}
