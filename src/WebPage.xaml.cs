/*
 * Shows a category's content in an embedded web browser, either a Base64-encoded text body
 * rendered as HTML or a site URL, and keeps its own history of visited URIs so that Back steps
 * through earlier pages before leaving. The constructor styles the header from the app
 * configuration, OnNavigatedTo takes the category from the end of App.path, and webBrowser_Loaded
 * starts the first navigation. webBrowser_Navigated records each new URI, while OnBackKeyPress and
 * Back_Click replay earlier entries and set fromHistory so the replay is not recorded again.
 * Leaving the page pops the last entry of App.path and, when there is one, of App.tabsPath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using dornedex.Common;
using dornedex.ViewModels;

namespace dornedex
{
    public partial class WebPage : PhoneApplicationPage
    {
        private Categoria selCategory;
        /// <summary>
        /// Visited URIs in order; entries past HistoryStack_Index are forward history, which the
        /// next fresh navigation discards.
        /// </summary>
        private List<Uri> HistoryStack;
        /// <summary>
        /// Number of entries up to and including the current page, so the page on screen is
        /// HistoryStack[HistoryStack_Index - 1] and 0 means nothing has been recorded yet.
        /// </summary>
        private int HistoryStack_Index;
        /// <summary>
        /// Set just before a navigation to an entry already in the stack, so webBrowser_Navigated
        /// skips recording it; that handler clears it again after every navigation.
        /// </summary>
        private bool fromHistory;

        public WebPage()
        {
            InitializeComponent();
            App.setSupportedOrientations(this);

            // In the lowpanel layout the page starts with the SlidePage style; the branch below
            // removes it again for pages that use the primary header.
            if (App.configViewModel.Layout.Equals("lowpanel"))
                this.Style = System.Windows.Application.Current.Resources["SlidePage"] as Style;

            HistoryStack = new List<Uri>();
            HistoryStack_Index = 0;
            fromHistory = false;
            System.Windows.Media.Brush brush;
            // Takes the header_* styling with no back button when the layout is lowpanel and the
            // last App.tabsPath entry is below 5 and is either the only entry or differs from the
            // entry before it; every other case takes the header2_* styling. For example, tabsPath
            // [2] or [1, 3] takes the first branch, while [3, 3] or [7] takes the second.
            if (App.configViewModel.Layout.Equals("lowpanel") && ((App.tabsPath.Count == 1 && App.tabsPath.ElementAt(0) < 5)
                || (App.tabsPath.Count > 1 && App.tabsPath.ElementAt(App.tabsPath.Count - 1) < 5 && App.tabsPath.ElementAt(App.tabsPath.Count - 1) != App.tabsPath.ElementAt(App.tabsPath.Count - 2))))
            {
                BackButton.Visibility = Visibility.Collapsed;
                this.Style = null;

                if (App.configViewModel.Styles.style.header_bgcolor != null)
                {
                    brush = App.GetBrushFromHexString(App.configViewModel.Styles.style.header_bgcolor);
                    // Alpha strings are parsed with the invariant culture, so a value such as
                    // "0.8" reads the same whatever the device locale.
                    if(App.configViewModel.Styles.style.header_alpha != null)
                        brush.Opacity = double.Parse(App.configViewModel.Styles.style.header_alpha, System.Globalization.CultureInfo.InvariantCulture);
                    TitlePanel.Background = brush;
                }

                if (App.configViewModel.Styles.style.header_320_bgimg != null)
                {
                    TitlePanelBorder.Background = new ImageBrush()
                    {
                        ImageSource = Helper.getImage(App.configViewModel.Styles.style.header_320_bgimg)
                    };
                }

            }
            else
            {
                if (App.configViewModel.Styles.style.header2_bgcolor != null)
                {
                    brush = App.GetBrushFromHexString(App.configViewModel.Styles.style.header2_bgcolor);
                    if (App.configViewModel.Styles.style.header2_alpha != null)
                        brush.Opacity = double.Parse(App.configViewModel.Styles.style.header2_alpha, System.Globalization.CultureInfo.InvariantCulture);
                    TitlePanel.Background = brush;
                }

                if (App.configViewModel.Styles.style.header2_320_bgimg != null)
                {
                    TitlePanelBorder.Background = new ImageBrush()
                    {
                        ImageSource = Helper.getImage(App.configViewModel.Styles.style.header2_320_bgimg)
                    };
                }
            }

            BackButton.Source = Helper.getImage(App.configViewModel.Styles.style.header2_back_img);

            if (App.configViewModel.Styles.style.header2_title_color != null)
                PageTitle.Foreground = App.GetBrushFromHexString(App.configViewModel.Styles.style.header2_title_color);
            if (App.configViewModel.Styles.style.header2_title_alpha != null)
                PageTitle.Foreground.Opacity = double.Parse(App.configViewModel.Styles.style.header2_title_alpha, System.Globalization.CultureInfo.InvariantCulture);

            string font_weight = "normal";
            string font_style = "normal";
            string font_size = "21";
            string font_family = "Segoe WP";
            if (App.configViewModel.Styles.style.header2_title_font_windows != null && App.configViewModel.Styles.style.header2_title_font_windows.Split(' ').Length >= 4)
            {
                // The expected format is "style weight sizepx family", for example "italic bold
                // 18px Arial", which gives Italic, Bold and 18 * fontMultiplier. The family is
                // the rest of the string after the third space.
                string[] font_params = App.configViewModel.Styles.style.header2_title_font_windows.Split(new char[] { ' ' }, 4);
                font_style = font_params[0];
                font_weight = font_params[1];
                font_family = font_params[3]; 

                // A size token without "px" keeps the default.
                int index = font_params[2].IndexOf("px");
                if (index >= 0) font_size = font_params[2].Remove(index, 2);
            }

            // Any style other than the exact word "normal" gives italic, and any weight other than
            // "normal" gives bold.
            if (font_style.Equals("normal"))
                PageTitle.FontStyle = FontStyles.Normal;
            else
                PageTitle.FontStyle = System.Windows.FontStyles.Italic; 

            if (font_weight.Equals("normal"))
                PageTitle.FontWeight = System.Windows.FontWeights.Normal;
            else
                PageTitle.FontWeight = System.Windows.FontWeights.Bold; 

            // With no usable font setting the title size is 21 * App.fontMultiplier; a size token
            // such as "18px" gives 18 * App.fontMultiplier.
            PageTitle.FontSize = (double.Parse(font_size, System.Globalization.CultureInfo.InvariantCulture)) * App.fontMultiplier;

            PageTitle.FontFamily = new System.Windows.Media.FontFamily(font_family); 

        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The category shown is the last entry of App.path, which the back handlers pop when
            // the page is left.
            selCategory = App.path.ElementAt(App.path.Count - 1);
            PageTitle.DataContext = selCategory;

            // The banner is set only when the category has a layout option with a banner URL;
            // otherwise the image keeps its markup default.
            if (selCategory.layoutoption != null && selCategory.layoutoption.banner != null && selCategory.layoutoption.banner.url != null)
            {
                BannerImage.Source = Helper.getImage(selCategory.layoutoption.banner.url);

            }
       }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // With more than one recorded page, Back moves one step back inside the browser and
            // cancels the page navigation: with A, B, C recorded (index 3) it drops the index to 2
            // and reopens B, keeping C as forward history. Otherwise it pops the shared path
            // stacks and lets the system go back.
            if (HistoryStack_Index > 1)
            {
                HistoryStack_Index--;
                fromHistory = true;
                webBrowser.Navigate((HistoryStack[HistoryStack_Index - 1]));
                e.Cancel = true;
            }
            else
            {
                App.path.RemoveAt(App.path.Count - 1);
                if (App.tabsPath != null && App.tabsPath.Count > 0)
                    App.tabsPath.RemoveAt(App.tabsPath.Count - 1);

                e.Cancel = false;
            }

        }

        /// <summary>
        /// Follows the same history rule as the hardware Back key, but when leaving it pops the
        /// shared stacks and calls GoBack itself.
        /// </summary>
        private void Back_Click(object sender, EventArgs e)
        {

            if (HistoryStack_Index > 1)
            {
                HistoryStack_Index--;
                fromHistory = true;
                webBrowser.Navigate((HistoryStack[HistoryStack_Index - 1]));
            }
            else
            {
                App.path.RemoveAt(App.path.Count - 1);
                if (App.tabsPath != null && App.tabsPath.Count > 0)
                    App.tabsPath.RemoveAt(App.tabsPath.Count - 1);

                this.NavigationService.GoBack();
            }

        }

        private void webBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            string type = "";

            // Scripts are enabled before the first navigation, so the loaded content runs with
            // JavaScript.
            webBrowser.IsScriptEnabled = true;

            // The initial content is chosen only while nothing is recorded: "text" decodes the
            // category's Base64 text as UTF-8 and renders it as HTML, and "site" opens CompleteUrl
            // when the category's url is non-empty. On a later load the current history entry is
            // reopened with fromHistory set, so it is not recorded twice.
            if (HistoryStack_Index == 0 && this.NavigationContext.QueryString.TryGetValue("type", out type))
            {
                if (type.Equals("text"))
                {
                    byte[] decbuff = Convert.FromBase64String(selCategory.option.txt);
                    string utf8string = System.Text.Encoding.UTF8.GetString(decbuff, 0, decbuff.Length);
                    webBrowser.NavigateToString(utf8string);
                }
                else if (type.Equals("site"))
                {
                    if (selCategory.option.url != null && !selCategory.option.url.Equals(""))
                        webBrowser.Navigate(new Uri(selCategory.option.CompleteUrl));
                }
            }
            else
            {
                fromHistory = true;
                webBrowser.Navigate((HistoryStack[HistoryStack_Index - 1]));
            }




        }

        private void webBrowser_Navigated(object sender, NavigationEventArgs e)
        {

            if (!fromHistory)
            {

                // A fresh navigation after stepping back discards forward history first; with [A,
                // B, C] and index 2, navigating to D leaves [A, B, D] with index 3.
                if (HistoryStack_Index < HistoryStack.Count)
                {
                    HistoryStack.RemoveRange(HistoryStack_Index, HistoryStack.Count - HistoryStack_Index);
                }

                // Navigations without a URI are not recorded and leave the index unchanged.
                if (e.Uri != null && !e.Uri.Equals(""))
                {
                    HistoryStack.Add(e.Uri);
                    HistoryStack_Index++;
                }

            }

            // Reset after every navigation, so only the one navigation started from history skips
            // recording.
            fromHistory = false;
        }


    }

}
