// Stand-in for Microsoft.Phone.Notification (Windows Phone 8 SDK): HttpNotificationChannel with a loopback channel URI on Open and toasts given by the host; events come on the thread pool as on the phone.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Phone.Notification
{
    /// <summary>
    /// Nothing in this stub raises ErrorOccurred; on the phone it reports failures such as a
    /// channel that could not be opened or a notification rate that is too high.
    /// </summary>
    public enum ChannelErrorType { ChannelOpenFailed, PayloadFormatError, MessageBadContent, NotificationRateTooHigh, PowerLevelChanged, Unknown }

    public class NotificationChannelUriEventArgs : EventArgs
    {
        internal NotificationChannelUriEventArgs(Uri uri) { ChannelUri = uri; }
        public Uri ChannelUri { get; private set; }
    }

    public class NotificationChannelErrorEventArgs : EventArgs
    {
        public ChannelErrorType ErrorType { get; internal set; }
        public string Message { get; internal set; }
        public int ErrorCode { get; internal set; }
        public int ErrorAdditionalData { get; internal set; }
    }

    public class NotificationEventArgs : EventArgs
    {
        internal NotificationEventArgs(IDictionary<string, string> collection) { Collection = collection; }
        public IDictionary<string, string> Collection { get; private set; }
    }

    public class HttpNotificationChannel
    {
        // The phone keeps channels by name for the app; here, for the process.
        static readonly Dictionary<string, HttpNotificationChannel> channels = new Dictionary<string, HttpNotificationChannel>();

        public HttpNotificationChannel(string channelName)
        {
            if (string.IsNullOrEmpty(channelName)) throw new ArgumentNullException(nameof(channelName));
            lock (channels)
                if (channels.ContainsKey(channelName)) throw new InvalidOperationException("A channel named " + channelName + " already exists.");
            ChannelName = channelName;
        }

        public string ChannelName { get; private set; }
        public Uri ChannelUri { get; private set; }

        public event EventHandler<NotificationChannelUriEventArgs> ChannelUriUpdated;
        public event EventHandler<NotificationChannelErrorEventArgs> ErrorOccurred;
        public event EventHandler<NotificationEventArgs> ShellToastNotificationReceived;

        public static HttpNotificationChannel Find(string channelName)
        {
            lock (channels) return channels.TryGetValue(channelName, out var c) ? c : null;
        }

        internal static List<HttpNotificationChannel> OpenChannels()
        {
            lock (channels) return new List<HttpNotificationChannel>(channels.Values);
        }

        public void Open()
        {
            lock (channels)
            {
                if (channels.ContainsKey(ChannelName)) throw new InvalidOperationException("The channel is already open.");
                channels[ChannelName] = this;
            }
            // The address is a made-up localhost one with a fresh GUID, where the phone gets it
            // from the Microsoft Push Notification Service, so messages posted to it reach nothing
            // and toasts come only through RaiseToast.
            ChannelUri = new Uri("http://localhost/pushchannel/" + Guid.NewGuid().ToString("N"));
            PhoneHost.Tell("HttpNotificationChannel: " + ChannelName + " opened at " + ChannelUri);
            var args = new NotificationChannelUriEventArgs(ChannelUri);
            Later(() => ChannelUriUpdated?.Invoke(this, args));
        }

        public void BindToShellToast()
        {
            if (ChannelUri == null) throw new InvalidOperationException("The channel is not open.");
            PhoneHost.Tell("HttpNotificationChannel: " + ChannelName + " bound to shell toast");
        }

        public void Close()
        {
            lock (channels) if (channels.TryGetValue(ChannelName, out var c) && c == this) channels.Remove(ChannelName);
            ChannelUri = null;
        }

        internal void RaiseToast(IDictionary<string, string> collection)
        {
            var args = new NotificationEventArgs(collection);
            Later(() => ShellToastNotificationReceived?.Invoke(this, args));
        }

        // Raised on a thread-pool thread, counted as pending network work until the handler returns.
        static void Later(Action raise)
        {
            Interlocked.Increment(ref PhoneHost.PendingNetwork);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try { raise(); }
                finally { Interlocked.Decrement(ref PhoneHost.PendingNetwork); }
            });
        }
    }
}
