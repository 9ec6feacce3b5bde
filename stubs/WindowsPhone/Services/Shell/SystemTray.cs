// Stand-in for Microsoft.Phone.Shell.SystemTray (Windows Phone 8 SDK): the attached IsVisible on a page, and the static IsVisible that reads/writes it on the current page.
using System.Windows;

namespace Microsoft.Phone.Shell
{
    public static class SystemTray
    {
        static bool noPageVisible = true;

        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(SystemTray), new PropertyMetadata(true));

        public static bool GetIsVisible(DependencyObject element) { return (bool)element.GetValue(IsVisibleProperty); }

        public static void SetIsVisible(DependencyObject element, bool isVisible) { element.SetValue(IsVisibleProperty, isVisible); }

        public static bool IsVisible
        {
            get { var page = PhoneHost.CurrentPage; return page != null ? GetIsVisible(page) : noPageVisible; }
            set { var page = PhoneHost.CurrentPage; if (page != null) SetIsVisible(page, value); else noPageVisible = value; }
        }
    }
}
