/*
 * Shows one level of a category tree: each navigation to the page reads the last entry of the
 * shared App.path and binds its children to a list box. The list's item template is built as a
 * XAML string and parsed at run time. The constructor styles the header and content panels from
 * the app's style config, using one set of keys in the "lowpanel" tab case and the "2" keys
 * otherwise. Tapping a child pushes it onto App.path, and a copy of the last tab index onto
 * App.tabsPath, then navigates to a page chosen by the child's option. Selections that open no
 * page, the back key and the back button pop both lists again, keeping them in step with the page
 * stack.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace dornedex
{
    public partial class SubCategoriesPage : PhoneApplicationPage
    {
        /// <summary>
        /// Set by OnNavigatedTo from the last App.path entry. CreateDataTemplate and the selection
        /// handler read it, so both rely on OnNavigatedTo having run first.
        /// </summary>
        private Categoria selCategory;

        // Properties
        private string cat_title_color = "#FF000000";
        /// <summary>
        /// Defaults for category title and description styling, with sizes in pixels before
        /// scaling. CreateFontStyle overwrites them from the style config wherever a value is
        /// present.
        /// </summary>
        private string cat_desc_color = "#FF000000";
        private string cat_title_alpha = "1.0";
        private string cat_desc_alpha = "1.0";
        private string cat_title_font_weight = "normal";
        private string cat_title_font_style = "normal";
        private string cat_title_font_size = "21";
        private string cat_title_font_family = "Segoe WP";
        private string cat_desc_font_weight = "normal";
        private string cat_desc_font_style = "normal";
        private string cat_desc_font_size = "15";
        private string cat_desc_font_family = "Segoe WP";
        /// <summary>
        /// Scaled integer sizes that CreateFontStyle recomputes from the string sizes on every
        /// call.
        /// </summary>
        private int cat_title_font_size2 = 21;
        private int cat_desc_font_size2 = 15;

        public SubCategoriesPage()
        {
            InitializeComponent();

            // With the "lowpanel" layout the SlidePage style is applied here; the tab branch below
            // may clear it again.
            App.setSupportedOrientations(this);

            if (App.configViewModel.Layout.Equals("lowpanel"))
            {
                this.Style = Application.Current.Resources["SlidePage"] as Style;
            }

            // Items are laid out with the page's own "List" panel resource.
            MainListBox.ItemsPanel = (ItemsPanelTemplate)this.Resources["List"];

            // Takes the tab-style branch only in "lowpanel" layout when the current tab index is
            // below 5 and either it is the only tab entry or it differs from the one before it.
            // The selection handler pushes a copy of the last index, so a page reached by drilling
            // down sees equal last entries. For example, [2] or [1,2] take this branch, while
            // [2,2] or [7] take the else branch.
            if (App.configViewModel.Layout.Equals("lowpanel") && (
                (App.tabsPath.Count == 1 && App.tabsPath.ElementAt<int>(0) < 5) ||
                (App.tabsPath.Count > 1 && App.tabsPath.ElementAt<int>(App.tabsPath.Count - 1) < 5 &&
                    App.tabsPath.ElementAt<int>(App.tabsPath.Count - 1) != App.tabsPath.ElementAt<int>(App.tabsPath.Count - 2))))
            {
                // A tab root page gets no back button, and its style is cleared so the SlidePage
                // background is not shown.
                BackButton.Visibility = Visibility.Collapsed;

                // background image
                this.Style = null;

                // titlepanel
                if (App.configViewModel.Styles.style.header_bgcolor != null)
                {
                    // The alpha is parsed with the invariant culture, so "0.5" reads as one half
                    // whatever the phone's locale.
                    var brush = App.GetBrushFromHexString(App.configViewModel.Styles.style.header_bgcolor);

                    if (App.configViewModel.Styles.style.header_alpha != null)
                        brush.Opacity = double.Parse(App.configViewModel.Styles.style.header_alpha, System.Globalization.CultureInfo.InvariantCulture);
                    TitlePanel.Background = brush;
                }

                // Header background image, used only when the config names one.
                if (App.configViewModel.Styles.style.header_320_bgimg != null)
                {
                    TitlePanelBorder.Background = new ImageBrush
                    {
                        ImageSource = Helper.getImage(App.configViewModel.Styles.style.header_320_bgimg)
                    };
                }

                // contentpanel
                if (App.configViewModel.Styles.style.bg_bgcolor != null)
                {
                    var brush = App.GetBrushFromHexString(App.configViewModel.Styles.style.bg_bgcolor);

                    if (App.configViewModel.Styles.style.bg_alpha != null)
                        brush.Opacity = double.Parse(App.configViewModel.Styles.style.bg_alpha, System.Globalization.CultureInfo.InvariantCulture);
                    ContentPanel.Background = brush;

                }

                // Portrait menu background image for the whole page, set only when configured.
                if (App.configViewModel.Styles.style.bg_menu_portrait_bgimg != null)
                {
                    BackgroundPanel.Background = new ImageBrush
                    {
                        ImageSource = Helper.getImage(App.configViewModel.Styles.style.bg_menu_portrait_bgimg)
                    };
                }
            }
            else
            {
                // titlepanel
                if (App.configViewModel.Styles.style.header2_bgcolor != null)
                {
                    var brush = App.GetBrushFromHexString(App.configViewModel.Styles.style.header2_bgcolor);

                    if (App.configViewModel.Styles.style.header2_alpha != null)
                        brush.Opacity = double.Parse(App.configViewModel.Styles.style.header2_alpha, System.Globalization.CultureInfo.InvariantCulture);
                    TitlePanel.Background = brush;
                }

                if (App.configViewModel.Styles.style.header2_320_bgimg != null)
                {
                    TitlePanelBorder.Background = new ImageBrush
                    {
                        ImageSource = Helper.getImage(App.configViewModel.Styles.style.header2_320_bgimg)
                    };
                }

                // contentpanel
                if (App.configViewModel.Styles.style.bg2_bgcolor != null)
                {
                    var brush = App.GetBrushFromHexString(App.configViewModel.Styles.style.bg2_bgcolor);

                    if (App.configViewModel.Styles.style.bg2_alpha != null)
                        brush.Opacity = double.Parse(App.configViewModel.Styles.style.bg2_alpha, System.Globalization.CultureInfo.InvariantCulture);
                    ContentPanel.Background = brush;
                }

                if (App.configViewModel.Styles.style.bg2_menu_portrait_bgimg != null)
                {
                    BackgroundPanel.Background = new ImageBrush
                    {
                        ImageSource = Helper.getImage(App.configViewModel.Styles.style.bg2_menu_portrait_bgimg)
                    };
                }
            }

            // The back image is always taken from the header2 key, even when the button is
            // collapsed above.
            BackButton.Source = Helper.getImage(App.configViewModel.Styles.style.header2_back_img);

            if (App.configViewModel.Styles.style.header2_title_color != null)
                PageTitle.Foreground = App.GetBrushFromHexString(App.configViewModel.Styles.style.header2_title_color);

            // The opacity goes to whatever Foreground brush PageTitle has at this point, which is
            // the configured one only when header2_title_color is set.
            if (App.configViewModel.Styles.style.header2_title_alpha != null)
                PageTitle.Foreground.Opacity = double.Parse(App.configViewModel.Styles.style.header2_title_alpha, System.Globalization.CultureInfo.InvariantCulture);

            // Title font defaults, used when the config has no font spec or one with fewer than
            // four parts.
            string header2_title_font_weight = "normal";
            string header2_title_font_style = "normal";
            string header2_title_font_size = "21";
            string header2_title_font_family = "Segoe WP";

            if (App.configViewModel.Styles.style.header2_title_font_windows != null && App.configViewModel.Styles.style.header2_title_font_windows.Split(' ').Length >= 4)
            {
                // Font spec is four space-separated parts: style, weight, size with a "px" suffix,
                // family, e.g. "italic bold 24px Segoe WP" gives size "24". Fewer parts are
                // ignored; a size without "px" keeps the default.
                String[] fontProperties = App.configViewModel.Styles.style.header2_title_font_windows.Split(new char[] { ' ' }, 4);

                header2_title_font_style = fontProperties[0];
                header2_title_font_weight = fontProperties[1];
                header2_title_font_family = fontProperties[3];

                int index = fontProperties[2].IndexOf("px");
                if (index >= 0) header2_title_font_size = fontProperties[2].Remove(index, 2);
            }

            // Any style other than "normal" becomes italic and any weight other than "normal"
            // becomes bold, so "oblique" gives italic and "600" gives bold.
            if (header2_title_font_style.Equals("normal")) PageTitle.FontStyle = FontStyles.Normal;
            else PageTitle.FontStyle = FontStyles.Italic;
            if (header2_title_font_weight.Equals("normal")) PageTitle.FontWeight = FontWeights.Normal;
            else PageTitle.FontWeight = FontWeights.Bold;

            // The pixel size is scaled by App.fontMultiplier; for example, "24" with a multiplier
            // of 1.25 gives 30.
            PageTitle.FontSize = double.Parse(header2_title_font_size, System.Globalization.CultureInfo.InvariantCulture) * App.fontMultiplier;
            PageTitle.FontFamily = new FontFamily(header2_title_font_family);
        }

        /// <summary>
        /// This runs on every arrival, including a return by back navigation, so the page always
        /// shows whichever category is last in App.path at that moment.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            selCategory = App.path[App.path.Count - 1];

            // title
            MainListBox.ItemTemplate = CreateDataTemplate();
            // The app-wide row alternation state is reset to these start values before the new
            // list is bound.
            App.alternateRowColor = true;
            App.alternateRowColorGrid = 0;

            // bind
            MainListBox.ItemsSource = selCategory.child;

            // titlepanel 
            PageTitle.DataContext = selCategory;
            // A banner is loaded only when layoutoption, banner and url are all present; otherwise
            // BannerImage keeps its current source.
            if (selCategory.layoutoption != null && selCategory.layoutoption.banner != null &&
                selCategory.layoutoption.banner.url != null)
                BannerImage.Source = Helper.getImage(selCategory.layoutoption.banner.url);
        }

        /// <summary>
        /// Copies every non-null style value from the config over the fields, splits the font specs
        /// the same way as the page title, and reduces style and weight to "normal", "italic" or
        /// "bold". It then computes the scaled integer sizes. Because it writes into the fields, a
        /// value that is absent from the config keeps whatever the fields already hold.
        /// </summary>
        private void CreateFontStyle()
        {
            // style
            if (App.configViewModel.Styles.style.cat_title_color != null)
                cat_title_color = App.configViewModel.Styles.style.cat_title_color;

            if (App.configViewModel.Styles.style.cat_title_alpha != null)
                cat_title_alpha = App.configViewModel.Styles.style.cat_title_alpha;

            if (App.configViewModel.Styles.style.cat_desc_color != null)
                cat_desc_color = App.configViewModel.Styles.style.cat_desc_color;

            if (App.configViewModel.Styles.style.cat_desc_alpha != null)
                cat_desc_alpha = App.configViewModel.Styles.style.cat_desc_alpha;


            // font style
            if (App.configViewModel.Styles.style.cat_title_font_windows != null && App.configViewModel.Styles.style.cat_title_font_windows.Split(' ').Length >= 4)
            {
                String[] fontProperties = App.configViewModel.Styles.style.cat_title_font_windows.Split(new char[] { ' ' }, 4);
                cat_title_font_style = fontProperties[0];
                cat_title_font_weight = fontProperties[1];
                cat_title_font_family = fontProperties[3];

                int index = fontProperties[2].IndexOf("px");
                if (index >= 0) cat_title_font_size = fontProperties[2].Remove(index, 2);
            }

            if (!cat_title_font_style.Equals("normal"))
                cat_title_font_style = "italic";

            if (!cat_title_font_weight.Equals("normal"))
                cat_title_font_weight = "bold";

            // The cast truncates, so "21" with a multiplier of 1.5 gives 31.5 and then 31.
            cat_title_font_size2 = (int) (double.Parse(cat_title_font_size, System.Globalization.CultureInfo.InvariantCulture) * App.fontMultiplier);


            // The description spec follows the same four-part format; a shorter spec leaves the
            // description fields unchanged.
            if (App.configViewModel.Styles.style.cat_desc_font_windows != null && App.configViewModel.Styles.style.cat_desc_font_windows.Split(' ').Length >= 4)
            {
                String[] fontProperties = App.configViewModel.Styles.style.cat_desc_font_windows.Split(new char[] { ' ' }, 4);
                cat_desc_font_style = fontProperties[0];
                cat_desc_font_weight = fontProperties[1];
                cat_desc_font_family = fontProperties[3];

                int index = fontProperties[2].IndexOf("px");
                if (index >= 0) cat_desc_font_size = fontProperties[2].Remove(index, 2);
            }

            if (!cat_desc_font_style.Equals("normal"))
                cat_desc_font_style = "italic";

            if (!cat_desc_font_weight.Equals("normal"))
                cat_desc_font_weight = "bold";

            cat_desc_font_size2 = (int)(double.Parse(cat_desc_font_size, System.Globalization.CultureInfo.InvariantCulture) * App.fontMultiplier);
        }

        /// <summary>
        /// Rebuilds the styling fields, chooses a layout and asks the matching App builder for a
        /// template string, which is then parsed. A layout set on the category overrides the
        /// app-wide one. Any layout not listed, including "lowpanel", falls to the list builder,
        /// which alone receives the extra true argument.
        /// </summary>
        private DataTemplate CreateDataTemplate()
        {
            var dataTemplateStr = "";

            CreateFontStyle();

            // layout
            String layout = "";
            if (selCategory.layout != null) layout = selCategory.layout;
            else layout = App.configViewModel.Layout;

            switch (layout)
            {
                case "grid":
                    dataTemplateStr = App.CreateGridDataTemplate(MainListBox,
                            cat_title_alpha, cat_title_color, cat_title_font_weight, cat_title_font_style, cat_title_font_size2, cat_title_font_family,
                            cat_desc_alpha, cat_desc_color, cat_desc_font_weight, cat_desc_font_style, cat_desc_font_size2, cat_desc_font_family);
                    break;
                case "grid3":
                    dataTemplateStr = App.CreateGrid3DataTemplate(MainListBox,
                            cat_title_alpha, cat_title_color, cat_title_font_weight, cat_title_font_style, cat_title_font_size2, cat_title_font_family,
                            cat_desc_alpha, cat_desc_color, cat_desc_font_weight, cat_desc_font_style, cat_desc_font_size2, cat_desc_font_family);
                    break;
                case "grid4":
                    dataTemplateStr = App.CreateGrid4DataTemplate(MainListBox,
                           cat_title_alpha, cat_title_color, cat_title_font_weight, cat_title_font_style, cat_title_font_size2, cat_title_font_family,
                           cat_desc_alpha, cat_desc_color, cat_desc_font_weight, cat_desc_font_style, cat_desc_font_size2, cat_desc_font_family);
                    break;
                case "lowpanel4":
                    dataTemplateStr = App.CreateLowpanel4DataTemplate(MainListBox,
                           cat_title_alpha, cat_title_color, cat_title_font_weight, cat_title_font_style, cat_title_font_size2, cat_title_font_family,
                           cat_desc_alpha, cat_desc_color, cat_desc_font_weight, cat_desc_font_style, cat_desc_font_size2, cat_desc_font_family);
                    break;
                case "lowpanel5":
                    dataTemplateStr = App.CreateLowpanel5DataTemplate(MainListBox,
                           cat_title_alpha, cat_title_color, cat_title_font_weight, cat_title_font_style, cat_title_font_size2, cat_title_font_family,
                           cat_desc_alpha, cat_desc_color, cat_desc_font_weight, cat_desc_font_style, cat_desc_font_size2, cat_desc_font_family);
                    break;
                default:
                    dataTemplateStr = App.CreateListDataTemplate(MainListBox,
                            cat_title_alpha, cat_title_color, cat_title_font_weight, cat_title_font_style, cat_title_font_size2, cat_title_font_family,
                            cat_desc_alpha, cat_desc_color, cat_desc_font_weight, cat_desc_font_style, cat_desc_font_size2, cat_desc_font_family,
                            true);
                    break;
            }

            // XamlReader.Load parses the string into a live template; a malformed string throws
            // here.
            return (DataTemplate)XamlReader.Load(dataTemplateStr);
        }

        private void MainListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex to -1 at the end of this handler raises SelectionChanged
            // again; this check ends that second call.
            if (MainListBox.SelectedIndex == -1) return;

            // The selected index lines up with selCategory.child because that array is the list's
            // ItemsSource.
            Categoria selChild = selCategory.child[MainListBox.SelectedIndex];

            // Entries with neither an option nor children (none or an empty array), or marked
            // disabled, do nothing; they also leave the selection set, so tapping the same entry
            // again raises no SelectionChanged.
            if ((selChild.option == null && (selChild.child == null || selChild.child.Length == 0)) ||
                (selChild.pageoption != null && selChild.pageoption.disabled == 1))
                return;

            // The child is pushed before navigating, because the target page reads it as the last
            // App.path entry.
            App.path.Add(selChild);

            // The last tab index is repeated so that tabsPath grows with path; the next page's
            // constructor then sees equal last entries and uses the drilled-down styling.
            if (App.tabsPath != null && App.tabsPath.Count > 0)
                App.tabsPath.Add(App.tabsPath.ElementAt<int>(App.tabsPath.Count - 1));

            // Children, or an option with no type, open another level of this same page. The time
            // query makes the URI differ from the current page's URI. Past this test the option
            // and its type are both non-null, so the branches below can dereference them.
            if ((selChild.child != null && selChild.child.Length > 0) || (selChild.option != null && selChild.option.type == null))
            {
                NavigationService.Navigate(new Uri("/SubCategoriesPage.xaml?time=" + DateTime.Now, UriKind.Relative));
            }
            else if (selChild.option.type.Equals("xml"))
            {
                // An xml option without urltype opens nothing and takes the path pushes back.
                if (selChild.option.urltype != null)
                {
                    if (selChild.option.urltype.Equals("image"))
                    {
                        if (selChild.layout != null && selChild.layout.Equals("slider"))
                            NavigationService.Navigate(new Uri("/GalleryDetailsPage.xaml", UriKind.Relative));
                        else NavigationService.Navigate(new Uri("/GalleryPage.xaml", UriKind.Relative));
                    }
                    else if (selChild.option.urltype.Equals("audio"))
                        NavigationService.Navigate(new Uri("/StreamingPage.xaml", UriKind.Relative));
                    else if (selChild.option.urltype.Equals("feeds"))
                    {
                        // Feeds are downloaded first, with an indeterminate progress bar shown
                        // until the success callback runs.
                        progressBar1.IsIndeterminate = true;
                        progressBar1.Visibility = Visibility.Visible;

                        Action success = () =>
                        {
                            // The callback may run off the UI thread, so the progress bar change
                            // and the navigation are marshalled through the Dispatcher.
                            Dispatcher.BeginInvoke(() =>
                            {
                                progressBar1.IsIndeterminate = false;
                                progressBar1.Visibility = Visibility.Collapsed;

                                NavigationService.Navigate(new Uri("/SubCategoriesPage.xaml", UriKind.Relative));
                            });
                        };

                        // DownloadFeed is handed the child itself along with its url and pid.
                        // Navigation happens only in the success callback; the selection reset
                        // below runs right away.
                        XMLFeed.DownloadFeed(null, success, selChild.option.url, selChild.option.pid, selChild);
                    }
                    else
                    {
                        if (selChild.layout != null && selChild.layout.Equals("slider"))
                            NavigationService.Navigate(new Uri("/XMLFeedsDetailsPage.xaml", UriKind.Relative));
                        else NavigationService.Navigate(new Uri("/XMLFeedsPage.xaml", UriKind.Relative));
                    }
                }
                else popPath();
            }
            else if (selChild.option.type.Equals("video"))
            {
                // The list position is stored app-wide for the video page to read.
                App.feedIndex = MainListBox.SelectedIndex;
                NavigationService.Navigate(new Uri("/VideoPage.xaml", UriKind.Relative));
            }
            else if (selChild.option.type.Equals("text"))
                NavigationService.Navigate(new Uri("/WebPage.xaml?type=text", UriKind.Relative));
            else if (selChild.option.type.Equals("site"))
            {
                // A site option without open opens nothing and takes the path pushes back.
                if (selChild.option.open != null)
                {
                    if (selChild.option.open.Equals("outside"))
                    {
                        // The outside browser leaves this page in place, so the entry pushed onto
                        // path is taken back.
                        var task = new WebBrowserTask();
                        // The browser gets the option's CompleteUrl, not its plain url.
                        task.URL = selChild.option.CompleteUrl;
                        task.Show();
                        popPath();
                    }
                    else
                        NavigationService.Navigate(new Uri("/WebPage.xaml?type=site", UriKind.Relative));
                }
                else popPath();
            }
            else if (selChild.option.type.Equals("special"))
            {
                if (selChild.option.subtype != null)
                {
                    if (selChild.option.subtype.Equals("contact"))
                        NavigationService.Navigate(new Uri("/ContactsPage.xaml", UriKind.Relative));
                    else popPath();
                }
                else popPath();
            }
            else popPath();

            // Clearing the selection lets the same entry be tapped again after returning. Early
            // returns above skip this step.
            MainListBox.SelectedIndex = -1;
        }

        /// <summary>
        /// Takes back the entries pushed for a selection that opened no page.
        /// </summary>
        private void popPath()
        {
            // The tabsPath guard matches the push: an entry was added only when tabsPath was
            // non-null and non-empty, so one is removed only under the same condition.
            App.path.RemoveAt(App.path.Count - 1);
            if (App.tabsPath != null && App.tabsPath.Count > 0)
                App.tabsPath.RemoveAt(App.tabsPath.Count - 1);
        }

        /// <summary>
        /// Pops the entry this page was showing before the system back navigation goes ahead; the
        /// previous page then reads its own category again in OnNavigatedTo.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            App.path.RemoveAt(App.path.Count - 1);
            if (App.tabsPath != null && App.tabsPath.Count > 0)
                App.tabsPath.RemoveAt(App.tabsPath.Count - 1);

            // The back navigation is left uncancelled, so the key always leaves this page.
            e.Cancel = false;
        }

        /// <summary>
        /// Same bookkeeping as the back key, followed by an explicit return to the previous page.
        /// </summary>
        private void Back_Click(object sender, EventArgs e)
        {
            App.path.RemoveAt(App.path.Count - 1);
            if (App.tabsPath != null && App.tabsPath.Count > 0)
                App.tabsPath.RemoveAt(App.tabsPath.Count - 1);

            NavigationService.GoBack();
        }

        /// <summary>
        /// Rebuilds the item template on rotation, which reruns CreateFontStyle and the layout
        /// choice. This happens only once the config and its Config object are loaded.
        /// </summary>
        private void PhoneApplicationPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            if (App.configViewModel != null && App.configViewModel.Config != null)
                MainListBox.ItemTemplate = CreateDataTemplate();
        }

    }
}
