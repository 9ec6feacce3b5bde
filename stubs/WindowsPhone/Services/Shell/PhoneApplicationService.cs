// Stand-in for Microsoft.Phone.Shell.PhoneApplicationService and its lifetime event args (Windows Phone 8 SDK): the host raises the events through PhoneHost.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public sealed class LaunchingEventArgs : EventArgs { }

    public sealed class ActivatedEventArgs : EventArgs { }

    public sealed class DeactivatedEventArgs : EventArgs { }

    public sealed class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        IdleDetectionMode userIdle = IdleDetectionMode.Enabled;

        // Created by App.xaml's ApplicationLifetimeObjects, as on the phone.
        public PhoneApplicationService() { Current = this; }

        public static PhoneApplicationService Current { get; private set; }

        /// <summary>
        /// A plain in-memory dictionary whose values are serialized only by PhoneHost.Activate for
        /// a tombstoned app, while the phone serializes State whenever the app is deactivated.
        /// </summary>
        public IDictionary<string, object> State { get; internal set; } = new Dictionary<string, object>();

        public IdleDetectionMode UserIdleDetectionMode
        {
            get { return userIdle; }
            set { userIdle = value; PhoneHost.Tell("UserIdleDetectionMode: " + value); }
        }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching() { Launching?.Invoke(this, new LaunchingEventArgs()); }
        internal void RaiseActivated() { Activated?.Invoke(this, new ActivatedEventArgs()); }
        internal void RaiseDeactivated() { Deactivated?.Invoke(this, new DeactivatedEventArgs()); }
        internal void RaiseClosing() { Closing?.Invoke(this, new ClosingEventArgs()); }
    }
}
