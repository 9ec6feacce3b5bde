/*
 * Shows the feed items of the category at the end of App.path as a styled list, with panels for
 * options and search. The constructor chooses one of two style sets from App.configViewModel,
 * using the layout and App.tabsPath, and sets the header and title font. OnNavigatedTo reuses or
 * creates the shared App.xmlFeedViewModel, builds the item template from XAML text and binds the
 * list to it. Tapping an item either opens its link in the browser or opens the details page by
 * index. Leaving backward pops App.path and App.tabsPath and clears the shared view model, so the
 * next content page builds a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using dornedex.ViewModels;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Media;
using System.ComponentModel;
using System.Windows.Markup;
using dornedex.Common;

namespace dornedex
{
    public partial class ContentPage : PhoneApplicationPage
    {
        /// <summary>
        /// Category shown by this page, taken from the last entry of App.path in OnNavigatedTo;
        /// template building, refresh and add all read it afterwards.
        /// </summary>
        private Categoria selCategory;        
        /// <summary>
        /// Reads App.configViewModel and App.tabsPath, so both must be set before the page is
        /// constructed.
        /// </summary>
        public ContentPage(){
            InitializeComponent();

			App.setSupportedOrientations(this);

            // The "lowpanel" layout gives the page the SlidePage style, but the tab condition
            // below can clear it again.
            if (App.configViewModel.Layout.Equals("lowpanel")){
                this.Style = Application.Current.Resources["SlidePage"] as Style;
            }
            
            MainListBox.ItemsPanel = (ItemsPanelTemplate)Resources["List"];

            //style
            Brush brush;
            // The first style set (header/bg) is used under "lowpanel" when the page sits directly
            // under a tab. That means tabsPath has one entry below 5, or its last entry is below 5
            // and differs from the one before it. For example, [2] and [2,3] take this branch,
            // while [3,3] and [2,7] fall to the header2/bg2 set. In this branch the back button is
            // hidden and the slide style is dropped.
            if (App.configViewModel.Layout.Equals("lowpanel") && ((App.tabsPath.Count == 1 && App.tabsPath.ElementAt(0) < 5) || 
                (App.tabsPath.Count > 1 && App.tabsPath.ElementAt(App.tabsPath.Count-1) < 5 && App.tabsPath.ElementAt(App.tabsPath.Count - 1) != App.tabsPath.ElementAt(App.tabsPath.Count - 2)))){
                this.BackButton.Visibility = Visibility.Collapsed;
                this.Style = null;
                //header
                if (App.configViewModel.Styles.style.header_bgcolor != null)
                {
                    brush = App.GetBrushFromHexString(App.configViewModel.Styles.style.header_bgcolor);
                    // Alpha is parsed with the invariant culture, so "0.5" reads as a half on any
                    // phone locale. Without a configured color the panel keeps its XAML
                    // background.
                    if (App.configViewModel.Styles.style.header_alpha != null) brush.Opacity = Double.Parse(App.configViewModel.Styles.style.header_alpha, System.Globalization.CultureInfo.InvariantCulture);
                    TitlePanel.Background = brush;
                }
                if (App.configViewModel.Styles.style.header_320_bgimg != null)
                {

                    // The header image goes on TitlePanelBorder, while the color goes on
                    // TitlePanel, so the two settings apply to separate elements.
                    TitlePanelBorder.Background = new ImageBrush { ImageSource = Helper.getImage(App.configViewModel.Styles.style.header_320_bgimg) };
                }
                //content
                if (App.configViewModel.Styles.style.bg_bgcolor != null)
                {
                    brush = App.GetBrushFromHexString(App.configViewModel.Styles.style.bg_bgcolor);
                    if (App.configViewModel.Styles.style.bg_alpha != null) brush.Opacity = Double.Parse(App.configViewModel.Styles.style.bg_alpha, System.Globalization.CultureInfo.InvariantCulture);
                    ContentPanel.Background = brush;
                }
                if (App.configViewModel.Styles.style.bg_menu_portrait_bgimg != null)
                {
                    BackgroundPanel.Background = new ImageBrush { ImageSource = Helper.getImage(App.configViewModel.Styles.style.bg_menu_portrait_bgimg) };
                }
            }
            else {
                //header
                if (App.configViewModel.Styles.style.header2_bgcolor != null)
                {
                    // Same steps as the first branch, but reading the header2/bg2 keys.
                    brush = App.GetBrushFromHexString(App.configViewModel.Styles.style.header2_bgcolor);
                    if (App.configViewModel.Styles.style.header2_alpha != null) brush.Opacity = Double.Parse(App.configViewModel.Styles.style.header2_alpha, System.Globalization.CultureInfo.InvariantCulture);
                    TitlePanel.Background = brush;
                }
                if (App.configViewModel.Styles.style.header2_320_bgimg != null)
                {

                    TitlePanelBorder.Background = new ImageBrush { ImageSource = Helper.getImage(App.configViewModel.Styles.style.header2_320_bgimg) };
                }
                //content
                if (App.configViewModel.Styles.style.bg2_bgcolor != null)
                {
                    brush = App.GetBrushFromHexString(App.configViewModel.Styles.style.bg2_bgcolor);
                    if (App.configViewModel.Styles.style.bg2_alpha != null) brush.Opacity = Double.Parse(App.configViewModel.Styles.style.bg2_alpha, System.Globalization.CultureInfo.InvariantCulture);
                    ContentPanel.Background = brush;
                }
                if (App.configViewModel.Styles.style.bg2_menu_portrait_bgimg != null)
                {
                    BackgroundPanel.Background = new ImageBrush { ImageSource = Helper.getImage(App.configViewModel.Styles.style.bg2_menu_portrait_bgimg) };
                }
            }

            // The option and back images come from the header2 keys in both branches.
            this.OptionsButton.Source = Helper.getImage(App.configViewModel.Styles.style.header2_option_img);
            this.BackButton.Source = Helper.getImage(App.configViewModel.Styles.style.header2_back_img);
            
            //title
            if (App.configViewModel.Styles.style.header2_title_color != null) PageTitle.Foreground = App.GetBrushFromHexString(App.configViewModel.Styles.style.header2_title_color);
            // The alpha is applied to whatever brush is now in Foreground, whether configured just
            // above or left from XAML.
            if (App.configViewModel.Styles.style.header2_title_alpha != null) PageTitle.Foreground.Opacity = Double.Parse(App.configViewModel.Styles.style.header2_title_alpha, System.Globalization.CultureInfo.InvariantCulture);
            // These defaults remain when header2_title_font_windows is absent or has fewer than
            // four space-separated tokens.
            string page_title_font_weight = "normal";
            string page_title_font_style = "normal";
            string page_title_font_size = "21";
            string page_title_font_family = "Segoe WP";
            if (App.configViewModel.Styles.style.header2_title_font_windows != null && App.configViewModel.Styles.style.header2_title_font_windows.Split(' ').Length >= 4)
            {
                // The setting is expected as four space-separated tokens in the order style,
                // weight, size, family, with the size ending in "px", e.g. "italic bold 24px
                // Arial". Fewer tokens are ignored; a size without "px" keeps the default.
                string[] page_title_font_windows = App.configViewModel.Styles.style.header2_title_font_windows.Split(new char[] { ' ' }, 4);

                // Because Split is limited to four parts, a family name with spaces stays whole,
                // e.g. "normal bold 24px Segoe WP" gives the family "Segoe WP".
                page_title_font_style = page_title_font_windows[0];
                page_title_font_weight = page_title_font_windows[1];
                page_title_font_family = page_title_font_windows[3];

                //remove px
                int index = page_title_font_windows[2].IndexOf("px");
                // Strips the two characters of "px" so the size parses as a number, e.g. "24px"
                // becomes "24"; a keyword such as "medium" keeps the default.
                if (index >= 0) page_title_font_size = page_title_font_windows[2].Remove(index, 2);
            }
            // Only the exact value "normal" keeps the normal style or weight; any other token,
            // such as "oblique" or "600", becomes italic or bold.
            if (page_title_font_style.Equals("normal")) this.PageTitle.FontStyle = FontStyles.Normal;
            else this.PageTitle.FontStyle = FontStyles.Italic;

            if (page_title_font_weight.Equals("normal")) this.PageTitle.FontWeight = FontWeights.Normal;
            else this.PageTitle.FontWeight = FontWeights.Bold;

            // The parsed size is scaled by App.fontMultiplier, e.g. "24" with a multiplier of 1.5
            // gives 36.
            this.PageTitle.FontSize = Double.Parse(page_title_font_size, System.Globalization.CultureInfo.InvariantCulture) * App.fontMultiplier;
            this.PageTitle.FontFamily = new FontFamily(page_title_font_family);
        }

        /// <summary>
        /// Defaults for feed item text, overwritten by CreateFontStyle only when a setting is
        /// present. They are never reset, so values from an earlier call remain if a later
        /// configuration lacks them.
        /// </summary>
        string feed_title_color = "#FF000000";
        string feed_desc_color = "#FF000000";
        String feed_title_alpha = "1.0";
        String feed_desc_alpha = "1.0";
        string feed_title_font_weight = "normal"; // normal | bold
        string feed_title_font_style = "normal"; // normal | italic
        string feed_title_font_size = "21";
        string feed_title_font_family = "Segoe WP";
        /// <summary>
        /// Integer sizes passed into the template text: the parsed string size times
        /// App.fontMultiplier, truncated.
        /// </summary>
        int feed_title_font_size2 = 21;
        string feed_desc_font_weight = "normal"; // normal | bold
        string feed_desc_font_style = "normal"; // normal | italic
        string feed_desc_font_size = "15";
        string feed_desc_font_family = "Segoe WP";
        int feed_desc_font_size2 = 15;

        /// <summary>
        /// Parses feed title and description styles the same way as the page title. Here style and
        /// weight are normalized to the strings "italic" and "bold", because they are written into
        /// XAML text rather than set as properties.
        /// </summary>
        private void CreateFontStyle()
        {
            // Title color
            if (App.configViewModel.Styles.style.feed_title_color != null) feed_title_color = App.configViewModel.Styles.style.feed_title_color;
            if (App.configViewModel.Styles.style.feed_title_alpha != null) feed_title_alpha = App.configViewModel.Styles.style.feed_title_alpha;
            if (App.configViewModel.Styles.style.feed_desc_color != null) feed_desc_color = App.configViewModel.Styles.style.feed_desc_color;
            if (App.configViewModel.Styles.style.feed_desc_alpha != null) feed_desc_alpha = App.configViewModel.Styles.style.feed_desc_alpha;

            // Font
            if (App.configViewModel.Styles.style.feed_title_font_windows != null && App.configViewModel.Styles.style.feed_title_font_windows.Split(' ').Length >= 4)
            {
                string[] feed_title_font_windows = App.configViewModel.Styles.style.feed_title_font_windows.Split(new char[] { ' ' }, 4);

                feed_title_font_style = feed_title_font_windows[0];
                feed_title_font_weight = feed_title_font_windows[1];
                feed_title_font_family = feed_title_font_windows[3];

                // remove px
                int index = feed_title_font_windows[2].IndexOf("px");
                if (index >= 0) feed_title_font_size = feed_title_font_windows[2].Remove(index, 2);
            }

            if (!feed_title_font_style.Equals("normal")) feed_title_font_style = "italic";
            if (!feed_title_font_weight.Equals("normal")) feed_title_font_weight = "bold";

            // The cast truncates toward zero, e.g. "15" with a multiplier of 1.5 gives 22.5 and
            // then 22.
            feed_title_font_size2 = (int)(Double.Parse(feed_title_font_size, System.Globalization.CultureInfo.InvariantCulture) * App.fontMultiplier);
            
            if (App.configViewModel.Styles.style.feed_desc_font_windows != null && App.configViewModel.Styles.style.feed_desc_font_windows.Split(' ').Length >= 4)
            {
                string[] feed_desc_font_windows = App.configViewModel.Styles.style.feed_desc_font_windows.Split(new char[] { ' ' }, 4);

                feed_desc_font_style = feed_desc_font_windows[0];
                feed_desc_font_weight = feed_desc_font_windows[1];
                feed_desc_font_family = feed_desc_font_windows[3];

                // remove px
                int index = feed_desc_font_windows[2].IndexOf("px");
                if (index >= 0) feed_desc_font_size = feed_desc_font_windows[2].Remove(index, 2);
            }

            if (!feed_desc_font_style.Equals("normal")) feed_desc_font_style = "italic";
            if (!feed_desc_font_weight.Equals("normal")) feed_desc_font_weight = "bold";

            // Same scaling for the description, e.g. the default "15" with a multiplier of 1.0
            // stays 15.
            feed_desc_font_size2 = (int)(Double.Parse(feed_desc_font_size, System.Globalization.CultureInfo.InvariantCulture) * App.fontMultiplier);
        }


        /// <summary>
        /// Builds the item template as a XAML string from App and parses it with XamlReader.Load,
        /// so bad style values in the text surface as a parse error here. Only the list template
        /// receives the category image and font values; the grid template takes none.
        /// </summary>
        private DataTemplate CreateDataTemplate(){
            CreateFontStyle();
            string xaml;
            // A null layout falls back to the list template, just like any value other than
            // "grid".
            if (selCategory.layout != null)
            {
                if (selCategory.layout.Equals("grid")) xaml = App.CreateGridDataTemplateFeeds();
                else xaml = App.CreateListDataTemplateFeeds(selCategory.option.img, feed_title_alpha, feed_title_color, feed_title_font_weight, feed_title_font_style, feed_title_font_size2, feed_title_font_family, feed_desc_alpha, feed_desc_color, feed_desc_font_weight, feed_desc_font_style, feed_desc_font_size2, feed_desc_font_family);
            }
            else xaml = App.CreateListDataTemplateFeeds(selCategory.option.img, feed_title_alpha, feed_title_color, feed_title_font_weight, feed_title_font_style, feed_title_font_size2, feed_title_font_family, feed_desc_alpha, feed_desc_color, feed_desc_font_weight, feed_desc_font_style, feed_desc_font_size2, feed_desc_font_family);

            return (DataTemplate)XamlReader.Load(xaml);
        }

        /// <summary>
        /// An existing App.xmlFeedViewModel is reused, e.g. when returning from the details page,
        /// so loaded items are kept. This page clears it only when leaving backward or replaces it
        /// on refresh.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            selCategory = App.path[App.path.Count - 1];

            if (App.xmlFeedViewModel == null)
            {
                // Callback handed to the view model; BeginInvoke makes the progress bar change on
                // the UI thread whatever thread calls it.
                System.Action c = ()=> {
                    this.Dispatcher.BeginInvoke(() =>
                    {
                        progressBar1.IsIndeterminate = false;
                        progressBar1.Visibility = Visibility.Collapsed;
                    });
                };

                // Loading uses the category's url and pid; the callback hides the bar when the
                // view model invokes it.
                App.xmlFeedViewModel = new dornedex.ViewModels.XMLFeedViewModel(selCategory.option.url, selCategory.option.pid, c);
            }

            MainListBox.ItemTemplate = CreateDataTemplate();
            // Both App row-alternation values are reset after the template is built and before the
            // list is bound.
            App.alternateRowColor = true;
            App.alternateRowColorGrid = 0;
            this.PageTitle.DataContext = selCategory;
            MainListBox.DataContext = App.xmlFeedViewModel;
            
            // The banner is set only when layoutoption, its banner and the banner url are all
            // present.
            if (selCategory.layoutoption != null && selCategory.layoutoption.banner != null && selCategory.layoutoption.banner.url != null) BannerImage.Source = Helper.getImage(selCategory.layoutoption.banner.url);
            // The add button appears only for categories with an add value, matching the check in
            // the add handler.
            if (selCategory.option.add != null)
            {
                this.AddButton.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Setting SelectedIndex to -1 at the end raises this handler again, hence the early
        /// return. The reset also lets the same item be tapped again.
        /// </summary>
        private void MainListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			if (MainListBox.SelectedIndex == (-1))
				return;
			// The item the list shows, which may come from a search's filtered view model.
			XMLItem s = (XMLItem)MainListBox.SelectedItem;

            // A null show value or "none" does nothing, "link" opens the item's link in the
            // browser, and any other value opens the details page.
            if (s.show != null){
                if (s.show.Equals("none")) { }
                else if (s.show.Equals("link"))
                {
                    WebBrowserTask webBrowserTask = new WebBrowserTask();

                    webBrowserTask.URL = s.link;

                    webBrowserTask.Show();
                }
                else
                {
                    // The detail page receives only the index, so it is the item's index in
                    // App.xmlFeedViewModel, which that page reads.
                    NavigationService.Navigate(new Uri("/XMLFeedsDetailsPage.xaml?selectedItem=" + App.xmlFeedViewModel.Items.IndexOf(s), UriKind.Relative));
                }
            }
			// Reset selected index to -1 (no selection)

			MainListBox.SelectedIndex = -1;
        }

        /// <summary>
        /// The first press only closes an open options or search panel and cancels navigation.
        /// Otherwise it undoes the page's entries in App.path and App.tabsPath and clears the
        /// shared view model before the default back navigation proceeds.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            if (OptionsPanel.Visibility == System.Windows.Visibility.Visible || SearchPanel.Visibility == System.Windows.Visibility.Visible)
            {
                this.OptionsPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.SearchPanel.Visibility = System.Windows.Visibility.Collapsed;
                e.Cancel = true;
            }
            else
            {
                App.path.RemoveAt(App.path.Count - 1);
                App.xmlFeedViewModel = null;
                // tabsPath is checked for null and empty before popping, so a page opened outside
                // a tab still leaves cleanly.
                if (App.tabsPath != null && App.tabsPath.Count > 0) App.tabsPath.RemoveAt(App.tabsPath.Count - 1);
                e.Cancel = false;
            }
        }

        /// <summary>
        /// Mirrors OnBackKeyPress for the on-screen button but calls GoBack itself. OnBackKeyPress
        /// is raised only by the hardware key, so the stacks are popped once.
        /// </summary>
        private void Back_Click(object sender, EventArgs e)
        {
            if (OptionsPanel.Visibility == System.Windows.Visibility.Visible || SearchPanel.Visibility == System.Windows.Visibility.Visible)
            {
                this.OptionsPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.SearchPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                App.path.RemoveAt(App.path.Count - 1);
                App.xmlFeedViewModel = null;
                if (App.tabsPath != null && App.tabsPath.Count > 0) App.tabsPath.RemoveAt(App.tabsPath.Count - 1);
                NavigationService.GoBack();
            }
        }

        private void ApplicationBarIconButton_Click_Options_Show(object sender, EventArgs e)
        {
            this.OptionsPanel.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Shows the progress bar, replaces the shared view model with a fresh load and rebinds the
        /// list. Any applied search filter is dropped as well.
        /// </summary>
        private void ApplicationBarIconButton_Click_Options_Refresh(object sender, EventArgs e)
        {
            progressBar1.IsIndeterminate = true;
            progressBar1.Visibility = Visibility.Visible;
            System.Action c = () =>
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    progressBar1.IsIndeterminate = false;
                    progressBar1.Visibility = Visibility.Collapsed;
                });
            };
            App.xmlFeedViewModel = new dornedex.ViewModels.XMLFeedViewModel(selCategory.option.url, selCategory.option.pid, c);
            MainListBox.DataContext = App.xmlFeedViewModel;
            this.OptionsPanel.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Does nothing when the category has no add value.
        /// </summary>
        private void ApplicationBarIconButton_Click_Options_Add(object sender, EventArgs e)
        {
            if (selCategory.option.add != null)
            {
                // The add value is escaped so its own query string stays in the one value.
                this.NavigationService.Navigate(new Uri("/SharePage.xaml?addurl=" + Uri.EscapeDataString(selCategory.option.add), UriKind.Relative));
                this.OptionsPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Swaps the options panel for the search panel, so only one is open at a time.
        /// </summary>
        private void ApplicationBarIconButton_Click_Options_Search(object sender, EventArgs e)
        {
            this.OptionsPanel.Visibility = System.Windows.Visibility.Collapsed;
            this.SearchPanel.Visibility = System.Windows.Visibility.Visible;
        }

        private void ApplicationBarIconButton_Click_Options_Cancel(object sender, EventArgs e)
        {
            this.OptionsPanel.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Binds a filtered view model built from the shared items and the search text.
        /// App.xmlFeedViewModel stays unfiltered, which keeps refresh and the details-page index
        /// based on the full list.
        /// </summary>
        private void ApplicationBarIconButton_Click_Search_Ok(object sender, EventArgs e)
        {
            ViewModels.XMLFeedViewModel filteredItems = new ViewModels.XMLFeedViewModel(App.xmlFeedViewModel.Items, SearchBox.Text);
            MainListBox.DataContext = filteredItems;
            this.SearchPanel.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Only hides the panel; a filter already applied stays bound until refresh or leaving the
        /// page.
        /// </summary>
        private void ApplicationBarIconButton_Click_Search_Cancel(object sender, EventArgs e)
        {
            this.SearchPanel.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Rebuilds the item template, re-reading the feed styles, but only once the configuration
        /// and its Config are loaded.
        /// </summary>
        private void PhoneApplicationPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            if (App.configViewModel != null && App.configViewModel.Config != null) MainListBox.ItemTemplate = CreateDataTemplate();
        }
    }
}
