// Stand-in for Microsoft.Phone.Shell's application bar (Windows Phone 8 SDK): IApplicationBar, ApplicationBar, ApplicationBarIconButton; plain objects, clicks come from PhoneHost.AppBarClick.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Markup;

namespace Microsoft.Phone.Shell
{
    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        IList Buttons { get; }
    }

    [ContentProperty("Buttons")]
    public class ApplicationBar : IApplicationBar
    {
        public bool IsVisible { get; set; } = true;
        /// <summary>
        /// Any number and kind of item is accepted here; the phone allows at most four icon
        /// buttons.
        /// </summary>
        public IList Buttons { get; } = new List<object>();
    }

    public class ApplicationBarIconButton
    {
        public ApplicationBarIconButton() { }
        public Uri IconUri { get; set; }
        public bool IsEnabled { get; set; } = true;
        public string Text { get; set; }
        public event EventHandler Click;
        internal void RaiseClick() { Click?.Invoke(this, EventArgs.Empty); }
    }
}
