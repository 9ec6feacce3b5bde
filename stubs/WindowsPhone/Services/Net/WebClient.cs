// Stand-in for Silverlight's System.Net.WebClient (OpenReadAsync only): downloads the whole response in the background through HttpWebRequest (so WebRequest.DefaultWebProxy / http_proxy apply), then raises OpenReadCompleted on the UI dispatcher with a MemoryStream.
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Phone;

namespace System.Net
{
    public delegate void OpenReadCompletedEventHandler(object sender, OpenReadCompletedEventArgs e);

    public class OpenReadCompletedEventArgs : AsyncCompletedEventArgs
    {
        readonly Stream result;
        internal OpenReadCompletedEventArgs(Stream result, Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState) { this.result = result; }
        public Stream Result { get { RaiseExceptionIfNecessary(); return result; } }
    }

    public class WebClient
    {
        /// <summary>
        /// Private in this stub; Silverlight's WebClient exposes IsBusy publicly.
        /// </summary>
        bool IsBusy { get; set; }

        public event OpenReadCompletedEventHandler OpenReadCompleted;

        public void OpenReadAsync(Uri address) { OpenReadAsync(address, null); }

        public void OpenReadAsync(Uri address, object userState)
        {
            if (address == null) throw new ArgumentNullException(nameof(address));
            if (IsBusy) throw new NotSupportedException("WebClient does not support concurrent I/O operations.");
            IsBusy = true;
            Interlocked.Increment(ref PhoneHost.PendingNetwork);
            Task.Run(() =>
            {
                Stream result = null;
                Exception error = null;
                try
                {
                    var request = (HttpWebRequest)WebRequest.Create(address);
                    using (var response = request.GetResponse())
                    using (var body = response.GetResponseStream())
                    {
                        var buffer = new MemoryStream();
                        body.CopyTo(buffer);
                        buffer.Position = 0;
                        result = buffer;
                    }
                }
                catch (Exception ex) { error = ex; }
                // Cancelled is always false, since this stub has no CancelAsync, unlike
                // Silverlight's WebClient.
                var args = new OpenReadCompletedEventArgs(result, error, false, userState);
                try
                {
                    System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        IsBusy = false;
                        OpenReadCompleted?.Invoke(this, args);
                    });
                }
                finally { Interlocked.Decrement(ref PhoneHost.PendingNetwork); }
            });
        }
    }
}
