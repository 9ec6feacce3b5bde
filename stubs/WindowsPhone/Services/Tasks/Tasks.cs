// Stand-in for Microsoft.Phone.Tasks' launchers (Windows Phone 8 SDK): WebBrowserTask, PhoneCallTask, SmsComposeTask, EmailComposeTask; Show() only tells the host.
using System;

namespace Microsoft.Phone.Tasks
{
    public sealed class WebBrowserTask
    {
        [Obsolete("Use Uri")] public string URL { get; set; }
#pragma warning disable CS0618
        /// <summary>
        /// Show only logs the request; on the phone it opens the browser, dialer or message
        /// composer and the app is deactivated.
        /// </summary>
        public void Show() { PhoneHost.Tell("WebBrowserTask: " + URL); }
#pragma warning restore CS0618
    }

    public sealed class PhoneCallTask
    {
        public string PhoneNumber { get; set; }
        public void Show() { PhoneHost.Tell("PhoneCallTask: " + PhoneNumber); }
    }

    public sealed class SmsComposeTask
    {
        public string To { get; set; }
        public string Body { get; set; }
        public void Show() { PhoneHost.Tell("SmsComposeTask: to=" + To + " body=" + Body); }
    }

    public sealed class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public void Show() { PhoneHost.Tell("EmailComposeTask: to=" + To + " subject=" + Subject + " body=" + Body); }
    }
}
