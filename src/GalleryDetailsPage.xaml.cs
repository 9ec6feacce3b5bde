/*
 * Shows one gallery item at a time in a pivot bound to App.xmlFeedViewModel, with a title,
 * previous and next buttons, and a share panel for browser, SMS, email and saving to the media
 * library. The constructor styles the header and footer from App.configViewModel, choosing a
 * tab-bar header or a back-button header by the lowpanel rule. OnNavigatedTo either loads a feed
 * for the last category in App.path when its layout is "slider", or uses an already filled view
 * model and the selectedItem index from the query string. selIndex and selFeed follow the pivot's
 * selection, and the share and save handlers act on them. Leaving a slider page pops App.path and
 * App.tabsPath and clears the view model.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using dornedex.ViewModels;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;
using System.IO;
using Microsoft.Xna.Framework.Media;
using Microsoft.Phone.Tasks;
using System.Diagnostics;
using System.Windows.Navigation;
using dornedex.Common;

namespace dornedex
{
    public partial class GalleryDetailPage : PhoneApplicationPage
    {
        /// <summary>
        /// The item the share and save handlers act on. It is set on load and again on every pivot
        /// selection change.
        /// </summary>
        XMLItem selFeed;
        int selIndex;
        /// <summary>
        /// The last entry of App.path at navigation time. Both back handlers read its layout to
        /// decide whether to pop the shared navigation state.
        /// </summary>
        Categoria selCategory;
        /// <summary>
        /// Folder in isolated storage that Save reads cached images from, each named by the MD5
        /// hash string of an item's content. The constructor only makes sure the folder exists.
        /// </summary>
        private string cachedImagesDirectory = "CachedImages";
        private IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
        public GalleryDetailPage()
        {
            this.InitializeComponent();
            // A failure to create the folder is only logged, and page setup carries on.
            try
            {
                if (!isf.DirectoryExists(cachedImagesDirectory))
                    isf.CreateDirectory(cachedImagesDirectory);
            }
            catch (IsolatedStorageException isfex)
            {
                Debug.WriteLine(isfex.Message);
            }
            // The tab-bar header applies under the lowpanel layout when the current tab index is
            // below 5 and either it is the only entry in App.tabsPath or it differs from the entry
            // before it. Example: tabsPath [2] or [1, 3] gives the tab bar, while [3, 3] or [6]
            // gives the back-button header.
            if (App.configViewModel.Layout.Equals("lowpanel") && ((App.tabsPath.Count == 1 && App.tabsPath.ElementAt(0) < 5) || App.tabsPath.Count > 1 && App.tabsPath.ElementAt(App.tabsPath.Count - 1) < 5 && App.tabsPath.ElementAt(App.tabsPath.Count - 1) != App.tabsPath.ElementAt(App.tabsPath.Count - 2)))
            {
                BackButton.Visibility = Visibility.Collapsed;
                Style = null;
                TabBarControl.Visibility = Visibility.Visible;
                if (App.configViewModel.Styles.style.header_bgcolor != null)
                {
                    Brush b = App.GetBrushFromHexString(App.configViewModel.Styles.style.header_bgcolor);
                    // Alpha strings are parsed with the invariant culture, so "0.5" reads as one
                    // half whatever the phone's locale is.
                    if (App.configViewModel.Styles.style.header_alpha != null)
                        b.Opacity = double.Parse(App.configViewModel.Styles.style.header_alpha, CultureInfo.InvariantCulture);
                    TitlePanel.Background = b;
                }
                if (App.configViewModel.Styles.style.header_320_bgimg != null)
                {
                    TitlePanelBorder.Background = new ImageBrush() { ImageSource = Helper.getImage(App.configViewModel.Styles.style.header_320_bgimg) };
                }
            }
            else
            {
                if (App.configViewModel.Styles.style.header2_bgcolor != null)
                {
                    Brush b = App.GetBrushFromHexString(App.configViewModel.Styles.style.header2_bgcolor);
                    if (App.configViewModel.Styles.style.header2_alpha != null)
                        b.Opacity = double.Parse(App.configViewModel.Styles.style.header2_alpha, CultureInfo.InvariantCulture);
                    TitlePanel.Background = b;
                }
                if (App.configViewModel.Styles.style.header2_320_bgimg != null)
                {
                    TitlePanelBorder.Background = new ImageBrush() { ImageSource = Helper.getImage(App.configViewModel.Styles.style.header2_320_bgimg) };
                }
            }
            // The back image and the title colour and alpha come from the header2 settings in both
            // header modes.
            BackButton.Source = Helper.getImage(App.configViewModel.Styles.style.header2_back_img);
            if (App.configViewModel.Styles.style.header2_title_color != null)
                PageTitle.Foreground = App.GetBrushFromHexString(App.configViewModel.Styles.style.header2_title_color);
            if (App.configViewModel.Styles.style.header2_title_alpha != null)
                PageTitle.Foreground.Opacity = double.Parse(App.configViewModel.Styles.style.header2_title_alpha, CultureInfo.InvariantCulture);

            // Defaults used when header2_title_font_windows is missing or has fewer than four
            // space-separated parts.
            string weight = "normal";
            string style = "normal";
            string fsize = "21";
            string ffamily = "Segoe WP";

            if (App.configViewModel.Styles.style.header2_title_font_windows != null && App.configViewModel.Styles.style.header2_title_font_windows.Split(' ').Length >= 4)
            {
                // Expected form is "style weight size family", e.g. "italic bold 24px Segoe": four
                // space-separated parts, or the setting is ignored. The family is the rest of the
                // string, spaces included.
                string[] mystyle = App.configViewModel.Styles.style.header2_title_font_windows.Split(new char[] { ' ' }, 4);
                style = mystyle[0];
                weight = mystyle[1];
                ffamily = mystyle[3];

                int fIndex = mystyle[2].IndexOf("px");
                // Strips "px", so "24px" becomes "24"; a size without "px" keeps the default.
                if (fIndex >= 0) fsize = mystyle[2].Remove(fIndex, 2);
            }            

            // Any style other than "normal" becomes italic, and any weight other than "normal"
            // becomes bold, so values such as "oblique" or "600" also switch them on.
            if (style.Equals("normal"))
                PageTitle.FontStyle = FontStyles.Normal;
            else
                PageTitle.FontStyle = FontStyles.Italic;

            if (weight.Equals("normal"))
                PageTitle.FontWeight = FontWeights.Normal;
            else
                PageTitle.FontWeight = FontWeights.Bold;

            // The parsed size is scaled by App.fontMultiplier. A size that is not a plain number,
            // such as "24pt", makes double.Parse throw from the constructor.
            PageTitle.FontSize = double.Parse(fsize, CultureInfo.InvariantCulture) * App.fontMultiplier;

            PageTitle.FontFamily = new FontFamily(ffamily);
            // Each footer button keeps its default background unless its image setting is present.
            if (App.configViewModel.Styles.style.footer_prev_img != null)
            {
                PrevButton.Background = new ImageBrush() { ImageSource = Helper.getImage(App.configViewModel.Styles.style.footer_prev_img) };
            }
            if (App.configViewModel.Styles.style.footer_next_img != null)
            {
                NextButton.Background = new ImageBrush() { ImageSource = Helper.getImage(App.configViewModel.Styles.style.footer_next_img) };
            }
            if (App.configViewModel.Styles.style.footer_share_img != null)
            {
                ShareButton.Background = new ImageBrush() { ImageSource = Helper.getImage(App.configViewModel.Styles.style.footer_share_img) };
            }
        }

        /// <summary>
        /// A slider category loads its feed only while App.xmlFeedViewModel is null, so when the
        /// view model already exists nothing here runs. Any other category expects the view model
        /// already filled and a selectedItem index in the query string. Without that parameter, the
        /// progress bar keeps spinning and the footer stays hidden.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            selCategory = App.path[App.path.Count - 1];
            if (selCategory.layout != null && selCategory.layout.Equals("slider"))
            {
                if (App.xmlFeedViewModel == null)
                {
                    string urlfeed = selCategory.option.url;
                    int pid = selCategory.option.pid;                    
                    // The callback may run off the UI thread, so all control updates go through
                    // the Dispatcher. The progress bar is hidden even when the feed came back
                    // empty; the footer, whose buttons act on an item, only when it has one.
                    Action updateUI = new Action(delegate()
                    {
                        Dispatcher.BeginInvoke(() =>
                        {
                            if ((App.xmlFeedViewModel != null) && (App.xmlFeedViewModel.Items.Count > 0))
                            {
                                // A slider page always opens on the first item.
                                selIndex = 0;
                                selFeed = App.xmlFeedViewModel.Items[selIndex];
                                PageTitle.DataContext = selFeed;
                                pivotGallery.DataContext = App.xmlFeedViewModel;
                                pivotGallery.SelectedIndex = selIndex;
                                Footer.Visibility = Visibility.Visible;
                            }
                            progressBar1.IsIndeterminate = false;
                            progressBar1.Visibility = Visibility.Collapsed;
                        });
                    });
                    // XMLFeedViewModel is given updateUI, and the page shows nothing of the feed
                    // until that callback runs.
                    App.xmlFeedViewModel = new XMLFeedViewModel(urlfeed, pid, updateUI);                    
                }
            }
            else
            {
                string selectedItem = "";                
                if (NavigationContext.QueryString.TryGetValue("selectedItem", out selectedItem))
                {
                    // The pivot gets its items first: it selects item 0 then, and
                    // pivotGallery_SelectionChanged would overwrite the index read here.
                    pivotGallery.DataContext = App.xmlFeedViewModel;
                    // A non-numeric value makes int.Parse throw, and an index outside Items throws
                    // on the next line.
                    selIndex = int.Parse(selectedItem);
                    selFeed = App.xmlFeedViewModel.Items[selIndex];
                    PageTitle.DataContext = selFeed;
                    pivotGallery.SelectedIndex = selIndex;
                    progressBar1.IsIndeterminate = false;
                    progressBar1.Visibility = Visibility.Collapsed;
                    Footer.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Walks the pivot's visual tree (root Grid, ItemsPresenter, its Grid, then the PivotItem
        /// at the selected index) to reach the GalleryPivotItem and reset its zoom and pan, so the
        /// item leaves at scale 1 and offset 0. The casts depend on that exact template, and a
        /// different tree makes one of them throw.
        /// </summary>
        private void ApplicationBarIconButton_Click_Prev(object sender, EventArgs e)
        {
            Grid elem = (Grid)VisualTreeHelper.GetChild(pivotGallery, 0);
            ItemsPresenter itempresenter = (ItemsPresenter)VisualTreeHelper.GetChild(elem, 0);
            Grid gridpivot = (Grid)VisualTreeHelper.GetChild(itempresenter, 0);
            PivotItem item = (PivotItem)VisualTreeHelper.GetChild(gridpivot, pivotGallery.SelectedIndex);
            GalleryPivotItem gpi = (GalleryPivotItem)VisualTreeHelper.GetChild(item, 0);
            gpi.myTransform.ScaleX = gpi.myTransform.ScaleY = 1;
            gpi.myTransform.TranslateX = gpi.myTransform.TranslateY = 0;
            gpi._previousScale = 1;
            // Adding Items.Count before the modulo keeps the index non-negative, so Prev from the
            // first item wraps to the last. With 5 items: 0 - 1 + 5 = 4, and 4 % 5 = 4.
            int index = (pivotGallery.SelectedIndex - 1 + pivotGallery.Items.Count()) % pivotGallery.Items.Count();
            pivotGallery.SelectedIndex = index;
        }

        /// <summary>
        /// Resets the current item's zoom the same way as Prev, then steps forward.
        /// </summary>
        private void ApplicationBarIconButton_Click_Next(object sender, EventArgs e)
        {
            Grid elem = (Grid)VisualTreeHelper.GetChild(pivotGallery, 0);
            ItemsPresenter itempresenter = (ItemsPresenter)VisualTreeHelper.GetChild(elem, 0);
            Grid gridpivot = (Grid)VisualTreeHelper.GetChild(itempresenter, 0);
            PivotItem item = (PivotItem)VisualTreeHelper.GetChild(gridpivot, pivotGallery.SelectedIndex);
            GalleryPivotItem gpi = (GalleryPivotItem)VisualTreeHelper.GetChild(item, 0);
            gpi.myTransform.ScaleX = gpi.myTransform.ScaleY = 1;
            gpi.myTransform.TranslateX = gpi.myTransform.TranslateY = 0;
            gpi._previousScale = 1;
            // The last item wraps to the first: (4 + 1 + 5) % 5 = 0. The added Count changes
            // nothing going forward but keeps the formula like Prev's.
            int index = (pivotGallery.SelectedIndex + 1 + pivotGallery.Items.Count()) % pivotGallery.Items.Count();
            pivotGallery.SelectedIndex = index;
        }

        /// <summary>
        /// Prev, Next and swipes change the pivot only; the title, share and save follow it here.
        /// </summary>
        private void pivotGallery_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 while the pivot has no selection, and there is no item to read
            // then.
            if (pivotGallery.SelectedIndex < 0)
                return;
            selIndex = pivotGallery.SelectedIndex;
            selFeed = App.xmlFeedViewModel.Items[selIndex];
            PageTitle.DataContext = selFeed;
        }

        private void ApplicationBarIconButton_Click_Share_Open(object sender, EventArgs e)
        {
            // While the panel is visible, a back press or the back button closes it instead of
            // leaving the page.
            SharePanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Closes the panel and opens an external sharing page in the browser, carrying the item's
        /// link and title.
        /// </summary>
        private void ApplicationBarIconButton_Click_Share(object sender, EventArgs e)
        {
            SharePanel.Visibility = Visibility.Collapsed;
            WebBrowserTask browser = new WebBrowserTask();
            // The link and title are escaped so they stay single query values.
            browser.URL = "http://api.addthis.com/oexchange/0.8/offer?url="+Uri.EscapeDataString(selFeed.link ?? "")+"&title="+Uri.EscapeDataString(selFeed.title ?? "");          
            browser.Show();
        }

        private void ApplicationBarIconButton_Click_Share_Sms(object sender, EventArgs e)
        {
            // The message body is the item's link alone.
            SmsComposeTask smsComposeTask = new SmsComposeTask();
            smsComposeTask.Body = selFeed.link;
            SharePanel.Visibility = Visibility.Collapsed;
            smsComposeTask.Show();
        }

        private void ApplicationBarIconButton_Click_Share_Email(object sender, EventArgs e)
        {
            EmailComposeTask emailComposeTask = new EmailComposeTask();
            // The subject is fixed, and the body is the item's link.
            emailComposeTask.Subject = "Share this";
            emailComposeTask.Body = selFeed.link;
            SharePanel.Visibility = Visibility.Collapsed;
            emailComposeTask.Show();
        }

        /// <summary>
        /// Saves only an image that is already cached, looked up by the MD5 hash string of
        /// selFeed.content. An item with null or empty content, or whose image was never cached,
        /// saves nothing. The panel is closed in every case.
        /// </summary>
        private void ApplicationBarIconButton_Click_Save(object sender, EventArgs e)
        {
            try
            {
                if ((selFeed.content != null) && (!selFeed.content.Equals("")) && (isf.FileExists(cachedImagesDirectory + "\\" + MD5Core.GetHashString(selFeed.content))))
                {
                    IsolatedStorageFileStream isfs = isf.OpenFile(cachedImagesDirectory + "\\" + MD5Core.GetHashString(selFeed.content), System.IO.FileMode.Open, System.IO.FileAccess.Read);                   
                    MediaLibrary library = new MediaLibrary();
                    // Every save uses the same file name; the stream is closed whether or not
                    // SavePicture throws.
                    try
                    {
                        library.SavePicture("SavedPic.jpg", isfs);
                    }
                    finally
                    {
                        isfs.Close();
                    }
                }
            }
            // A picture that cannot be saved, for example while the phone is connected to a PC,
            // only closes the panel.
            catch (Exception isfex)
            {
                Debug.WriteLine(isfex.Message);
            }
            SharePanel.Visibility = Visibility.Collapsed;
           
        }

        private void ApplicationBarIconButton_Click_Share_Cancel(object sender, EventArgs e)
        {
            SharePanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The bitwise test accepts PortraitUp and PortraitDown as well as Portrait, since both
        /// carry the Portrait flag. Portrait brings back the footer and title and, by the same
        /// lowpanel rule as the constructor, either the tab bar or the back button. Landscape hides
        /// all four.
        /// </summary>
        private void PhoneApplicationPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            
            if ((e.Orientation & PageOrientation.Portrait) == PageOrientation.Portrait)
            {
                Footer.Visibility = Visibility.Visible;
                TitlePanel.Visibility = Visibility.Visible;
                if (App.configViewModel.Layout.Equals("lowpanel") && ((App.tabsPath.Count == 1 && App.tabsPath.ElementAt(0) < 5) || App.tabsPath.Count > 1 && App.tabsPath.ElementAt(App.tabsPath.Count - 1) < 5 && App.tabsPath.ElementAt(App.tabsPath.Count - 1) != App.tabsPath.ElementAt(App.tabsPath.Count - 2)))
                {
                    TabBarControl.Visibility = Visibility.Visible;
                }
                else
                    BackButton.Visibility = Visibility.Visible;
            }
            else
            {
                Footer.Visibility = Visibility.Collapsed;
                TitlePanel.Visibility = Visibility.Collapsed;
                BackButton.Visibility = Visibility.Collapsed;
                TabBarControl.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// An open share panel takes the back press and closes without leaving the page. Otherwise
        /// the system back navigation goes ahead. A slider page first pops the last App.path entry,
        /// which is the category read on arrival, and clears the feed so the next slider loads
        /// afresh. It also pops the current tab when App.tabsPath has one.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            if (SharePanel.Visibility == Visibility.Visible)
            {
                SharePanel.Visibility = Visibility.Collapsed;
                e.Cancel = true;
            }
            else
            { 
                if (selCategory.layout != null && selCategory.layout.Equals("slider"))
                {
                    App.path.RemoveAt(App.path.Count - 1);
                    App.xmlFeedViewModel = null;
                    if (App.tabsPath != null && App.tabsPath.Count > 0)
                        App.tabsPath.RemoveAt(App.tabsPath.Count - 1);                
                }
            }
        }

        /// <summary>
        /// Mirrors OnBackKeyPress for the on-screen button, but has to call GoBack itself. With the
        /// share panel open, it only closes the panel.
        /// </summary>
        private void Back_Click(object sender, EventArgs e)
        {
            if (SharePanel.Visibility == Visibility.Visible)
            {
                SharePanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (selCategory.layout != null && selCategory.layout.Equals("slider"))
                {
                    App.path.RemoveAt(App.path.Count - 1);
                    App.xmlFeedViewModel = null;
                    if (App.tabsPath != null && App.tabsPath.Count > 0)
                        App.tabsPath.RemoveAt(App.tabsPath.Count - 1);
                    
                }
                NavigationService.GoBack();
            }
        }

    }
}
