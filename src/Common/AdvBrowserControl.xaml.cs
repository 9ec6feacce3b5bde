/*
 * Shows a web view that loads App.advURL, reloads it every 30 seconds while the control is loaded,
 * and sends every other link to the phone's external browser. Loading the control loads the page
 * once and attaches the timer handler; unloading detaches that handler and stops the timer.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Phone.Tasks;

namespace dornedex.Common
{
    public partial class AdvBrowserControl : UserControl
    {
        private DispatcherTimer advTimer;

        public AdvBrowserControl()
        {
            InitializeComponent();
            advTimer = new DispatcherTimer();
            // The five-argument TimeSpan takes milliseconds last, so 30000 gives a 30-second
            // reload period.
            advTimer.Interval = new TimeSpan(0,0,0,0,30000);            
        }

        public void updateAdv(object sender, EventArgs ev)
        {
            // The height becomes 69 only when the config enables adv; otherwise the height set
            // elsewhere stays.
            if (advBrowser.Height != 69 && App.configViewModel != null && App.configViewModel.Config != null && App.configViewModel.Config.adv)
                advBrowser.Height = 69;
            try
            {
                advBrowser.Navigate(new Uri(App.advURL));
            }
            catch (InvalidOperationException ex)
            {
                System.Diagnostics.Debug.WriteLine("InvalidOperationException: " + ex.Message);
            }
        }

        public void startTimer()
        {
            updateAdv(this, null);
            // The first load happens at once; the timer then repeats it on each tick until
            // Unloaded removes this handler.
            advTimer.Tick += new EventHandler(updateAdv);
            advTimer.Start();
        }

        private void advBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            startTimer();
        }

        private void advBrowser_Navigating(object sender, Microsoft.Phone.Controls.NavigatingEventArgs e)
        {
            // Any target whose text lacks App.advURL opens in the external browser and is
            // cancelled here, so only the ad page itself loads inside the control.
            if (!e.Uri.ToString().Contains(App.advURL))
            {
                WebBrowserTask task = new WebBrowserTask();
                task.URL = e.Uri.ToString();
                task.Show();
                e.Cancel = true;
            }
        }

        private void advBrowser_Unloaded(object sender, RoutedEventArgs e)
        {
            advTimer.Tick -= new EventHandler(updateAdv);
            advTimer.Stop();
        }
    }
}
