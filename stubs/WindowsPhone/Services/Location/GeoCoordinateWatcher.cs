// Stand-in for System.Device.Location (Windows Phone 8 SDK): GeoCoordinateWatcher and its types; fixes come from the host through PhoneHost.Gps.
using System;
using System.Collections.Generic;

namespace System.Device.Location
{
    public enum GeoPositionAccuracy { Default, High }

    public enum GeoPositionStatus { Ready, Initializing, NoData, Disabled }

    public class GeoCoordinate
    {
        public static readonly GeoCoordinate Unknown = new GeoCoordinate();

        public GeoCoordinate() { Latitude = Longitude = double.NaN; }
        public GeoCoordinate(double latitude, double longitude)
        {
            if (latitude < -90 || latitude > 90) throw new ArgumentOutOfRangeException(nameof(latitude));
            if (longitude < -180 || longitude > 180) throw new ArgumentOutOfRangeException(nameof(longitude));
            Latitude = latitude; Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool IsUnknown { get { return double.IsNaN(Latitude) || double.IsNaN(Longitude); } }

        // Great-circle distance in metres.
        public double GetDistanceTo(GeoCoordinate other)
        {
            if (IsUnknown || other == null || other.IsUnknown) throw new ArgumentException("Unknown coordinate.");
            const double r = 6376500.0, d = Math.PI / 180;
            double dLat = (other.Latitude - Latitude) * d, dLon = (other.Longitude - Longitude) * d;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Latitude * d) * Math.Cos(other.Latitude * d) * Math.Pow(Math.Sin(dLon / 2), 2);
            return r * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }

    public class GeoPosition<T>
    {
        public GeoPosition(T position) { Location = position; }
        public T Location { get; set; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position) { Position = position; }
        public GeoPosition<T> Position { get; private set; }
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status) { Status = status; }
        public GeoPositionStatus Status { get; private set; }
    }

    public class GeoCoordinateWatcher
    {
        static readonly List<GeoCoordinateWatcher> started = new List<GeoCoordinateWatcher>();
        GeoCoordinate lastReported;

        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy) { }

        public double MovementThreshold { get; set; }
        public GeoPositionStatus Status { get; private set; } = GeoPositionStatus.Disabled;
        public GeoPosition<GeoCoordinate> Position { get; private set; } = new GeoPosition<GeoCoordinate>(GeoCoordinate.Unknown);

        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;
        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;

        public void Start()
        {
            lock (started) { if (started.Contains(this)) return; started.Add(this); }
            SetStatus(GeoPositionStatus.Initializing);
        }

        internal static List<GeoCoordinateWatcher> Started() { lock (started) return new List<GeoCoordinateWatcher>(started); }

        // A fix from the host: Ready on the first one, PositionChanged unless within MovementThreshold of the last reported fix.
        internal void Fix(GeoCoordinate where)
        {
            Position = new GeoPosition<GeoCoordinate>(where);
            if (Status != GeoPositionStatus.Ready) SetStatus(GeoPositionStatus.Ready);
            if (lastReported != null && lastReported.GetDistanceTo(where) < MovementThreshold) return;
            lastReported = where;
            PositionChanged?.Invoke(this, new GeoPositionChangedEventArgs<GeoCoordinate>(Position));
        }

        internal void SetStatus(GeoPositionStatus status)
        {
            Status = status;
            StatusChanged?.Invoke(this, new GeoPositionStatusChangedEventArgs(status));
        }
    }
}
