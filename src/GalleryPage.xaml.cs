/*
 * Shows the feed of the category at the top of App.path as an image grid or list, and opens
 * GalleryDetailsPage for a tapped item by its index. The constructor styles the header once from
 * App.configViewModel. It uses header_* keys when the page acts as a top-level tab in the
 * "lowpanel" layout, and header2_* keys otherwise. OnNavigatedTo reads the category, reuses or
 * creates the shared App.xmlFeedViewModel and binds the list to it. Both back paths pop App.path
 * and App.tabsPath and clear the shared feed model.
 */
using System.Windows.Navigation;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System;
using dornedex.ViewModels;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using System.ComponentModel;
using Microsoft.Phone.Shell;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Resources;


namespace dornedex
{
    public partial class ImagesGalleryPage : PhoneApplicationPage
    {
        /// <summary>
        /// Taken from the last App.path entry in OnNavigatedTo. CreateDataTemplate reads it, so it
        /// is null until the first navigation.
        /// </summary>
        Categoria selCategory;

        public ImagesGalleryPage()
        {
            InitializeComponent();            
            App.setSupportedOrientations(this);

            if (App.configViewModel.Layout.Equals("lowpanel"))
                this.Style = Application.Current.Resources["SlidePage"] as Style;
            
            MainListBox.ItemsPanel = ((ItemsPanelTemplate)this.Resources["List"]);
            // True only in "lowpanel" when the last tabsPath entry is below 5 and is either the
            // only entry or differs from the one before it. Traced: [2] gives true and [1,3] gives
            // true; [3,3] gives false because the last entry repeats, and [4,6] gives false
            // because 6 is not below 5.
            if (App.configViewModel.Layout.Equals("lowpanel") && ((App.tabsPath.Count == 1 && App.tabsPath.ElementAt(0) < 5)
                || (App.tabsPath.Count > 1 && App.tabsPath.ElementAt(App.tabsPath.Count - 1) < 5 && App.tabsPath.ElementAt(App.tabsPath.Count - 1) != App.tabsPath.ElementAt(App.tabsPath.Count-2))))
            {
                BackButton.Visibility = System.Windows.Visibility.Collapsed;
                this.Style = null;
                if (App.configViewModel.Styles.style.header_bgcolor != null)
                {
                    Brush b = dornedex.App.GetBrushFromHexString(App.configViewModel.Styles.style.header_bgcolor);
                    // Alpha is parsed with the invariant culture, so "0.8" reads as 0.8 whatever
                    // the phone's locale.
                    if (App.configViewModel.Styles.style.header_alpha != null)
                        b.Opacity = Double.Parse(App.configViewModel.Styles.style.header_alpha, CultureInfo.InvariantCulture);
                    TitlePanel.Background = b;
                }
                if (App.configViewModel.Styles.style.header_320_bgimg != null)
                {
                    TitlePanelBorder.Background = new ImageBrush { ImageSource = Helper.getImage(App.configViewModel.Styles.style.header_320_bgimg) };
                }
            }
            else
            {
                if (App.configViewModel.Styles.style.header2_bgcolor != null)
                {
                    Brush b = dornedex.App.GetBrushFromHexString(App.configViewModel.Styles.style.header2_bgcolor);
                    if (App.configViewModel.Styles.style.header2_alpha != null)
                        b.Opacity = Double.Parse(App.configViewModel.Styles.style.header2_alpha, CultureInfo.InvariantCulture);
                    TitlePanel.Background = b;
                }
                if (App.configViewModel.Styles.style.header2_320_bgimg != null)
                {
                    TitlePanelBorder.Background = new ImageBrush { ImageSource = Helper.getImage(App.configViewModel.Styles.style.header2_320_bgimg) };
                }
            }

            // The back image always comes from header2_back_img, even in the branch that hides the
            // button.
            BackButton.Source = Helper.getImage(App.configViewModel.Styles.style.header2_back_img);

            if (App.configViewModel.Styles.style.header2_title_color != null)
                PageTitle.Foreground = dornedex.App.GetBrushFromHexString(App.configViewModel.Styles.style.header2_title_color);
            // Applies to whichever brush Foreground holds at this point: the one set from
            // header2_title_color, or the one already there.
            if (App.configViewModel.Styles.style.header2_title_alpha != null)
                PageTitle.Foreground.Opacity = Double.Parse(App.configViewModel.Styles.style.header2_title_alpha, CultureInfo.InvariantCulture);
            string header2_title_weight = "normal", header2_title_style = "normal", header2_title_size = "21", header2_title_fontfamily = "Segoe WP";
            if (App.configViewModel.Styles.style.header2_title_font_windows != null && App.configViewModel.Styles.style.header2_title_font_windows.Split(' ').Length >= 4)
            {
                // The font setting must hold four space-separated parts in the order style,
                // weight, size, family, and the size must contain "px". Example: "italic bold 24px
                // Arial" gives size "24". Fewer parts are ignored; a size without "px" keeps the
                // default.
                String[] headerfont = App.configViewModel.Styles.style.header2_title_font_windows.Split(new Char[] { ' ' }, 4);
                // Because the split stops at four parts, a family name with spaces stays whole:
                // "normal bold 20px Segoe WP" gives family "Segoe WP".
                header2_title_style = headerfont[0]; header2_title_weight = headerfont[1]; header2_title_fontfamily = headerfont[3];
                int index = headerfont[2].IndexOf("px");
                if (index >= 0) header2_title_size = headerfont[2].Remove(index, 2);
            }
            // Any style other than exactly "normal", such as "oblique", becomes italic; likewise
            // any weight other than "normal", such as "600", becomes bold.
            if (header2_title_style.Equals("normal"))
                PageTitle.FontStyle = FontStyles.Normal;
            else
                PageTitle.FontStyle = FontStyles.Italic;
            if (header2_title_weight.Equals("normal"))
                PageTitle.FontWeight = FontWeights.Normal;
            else
                PageTitle.FontWeight = FontWeights.Bold;
            // Scaled by App.fontMultiplier: "24px" with a multiplier of 1.5 gives a size of 36.
            PageTitle.FontSize = Double.Parse(header2_title_size, CultureInfo.InvariantCulture) * App.fontMultiplier;
            PageTitle.FontFamily = new System.Windows.Media.FontFamily(header2_title_fontfamily);
        }

        // When page is navigated to set data context
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The caller must push the category onto App.path before navigating here.
            selCategory = App.path[App.path.Count - 1];
            
            // A feed model that already exists is reused, not rebuilt; only the back handlers set
            // it to null. The callback given to the model hides the progress bar through
            // Dispatcher.BeginInvoke, so it can be run off the UI thread.
            if (App.xmlFeedViewModel == null)
                App.xmlFeedViewModel = new XMLFeedViewModel(selCategory.option.url, selCategory.option.pid,
                     new Action(() => { Dispatcher.BeginInvoke(new Action(() => { progressBar1.IsIndeterminate = false; progressBar1.Visibility = System.Windows.Visibility.Collapsed;})); })); 
            
            // Built only after selCategory is set, because the template choice reads its layout.
            MainListBox.ItemTemplate = CreateDataTemplate();

            //set data source
            PageTitle.DataContext = selCategory;
            MainListBox.DataContext = App.xmlFeedViewModel;

            if (selCategory.layoutoption != null && selCategory.layoutoption.banner != null && selCategory.layoutoption.banner.url != null)
                BannerImage.Source = Helper.getImage(selCategory.layoutoption.banner.url); 
        }

        /// <summary>
        /// A layout of "grid", or no layout at all, gives the Grid3 gallery template; any other
        /// value gives the list template. The returned XAML string is parsed by XamlReader.Load.
        /// </summary>
        private DataTemplate CreateDataTemplate()
        {
            string str;

            if (selCategory.layout != null)
            {
                if (selCategory.layout.Equals("grid"))
                    str = dornedex.App.CreateGrid3DataTemplateGallery();
                else
                    str = dornedex.App.CreateListDataTemplateGallery();
            }
            else
                str = dornedex.App.CreateGrid3DataTemplateGallery();
             
           return (DataTemplate)System.Windows.Markup.XamlReader.Load(str);
        }

        private void MainListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex to -1 below raises this handler again; this return keeps
            // that second call from navigating.
            if (MainListBox.SelectedIndex == -1)
                return;

            // The detail page gets the list position, not the item itself: the fourth item gives
            // "?selectedItem=3".
            NavigationService.Navigate(new Uri("/GalleryDetailsPage.xaml?selectedItem=" + MainListBox.SelectedIndex, UriKind.Relative));        

            // Reset selected index to -1 (no selection)
            MainListBox.SelectedIndex = -1;
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // Pops this page's category and clears the shared feed, so the next list page builds a
            // model for its own category. e.Cancel stays false, so the normal back navigation
            // follows.
            App.path.RemoveAt(App.path.Count - 1);
            App.xmlFeedViewModel = null;
            if (App.tabsPath != null && App.tabsPath.Count > 0)
                App.tabsPath.RemoveAt(App.tabsPath.Count - 1);
            e.Cancel = false;

        }

        /// <summary>
        /// The on-screen back button does the same cleanup as the hardware back key, then navigates
        /// back itself.
        /// </summary>
        private void Back_Click(object sender, EventArgs e)
        {
            App.path.RemoveAt(App.path.Count - 1);
            App.xmlFeedViewModel = null;
            if (App.tabsPath != null && App.tabsPath.Count > 0)
                App.tabsPath.RemoveAt(App.tabsPath.Count - 1);
            NavigationService.GoBack();
        }

        /// <summary>
        /// Rebuilds the item template on each orientation change, but only once App.configViewModel
        /// and its Config are loaded.
        /// </summary>
        private void PhoneApplicationPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            if (App.configViewModel != null && App.configViewModel.Config != null)
                MainListBox.ItemTemplate = CreateDataTemplate();
        }        
    }
}
