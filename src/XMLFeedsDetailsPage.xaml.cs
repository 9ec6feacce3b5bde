/*
 * Shows one item of an XML feed in an embedded web browser, with footer buttons to step to the
 * previous or next item and a panel for sharing its link. In the slider layout the page creates
 * App.xmlFeedViewModel itself when it is missing and shows the first item once the feed's callback
 * runs; otherwise it opens the item whose index arrives in the selectedItem query string of a feed
 * already held in App.xmlFeedViewModel. Rendering needs both a chosen item and a loaded browser,
 * so the callback and webBrowser_Loaded each render only when the other has already happened.
 * Leaving a slider page clears the feed model and pops App.path and App.tabsPath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using dornedex.ViewModels;
using Microsoft.Phone.Tasks;
using System.Device.Location;
using dornedex.Common;
using System.Windows.Media;
using System.Globalization;


namespace dornedex
{
    public partial class XMLFeedsDetailsPage : PhoneApplicationPage
    {

        /// <summary>
        /// The item on screen, its position in App.xmlFeedViewModel.Items and its show mode are set
        /// together whenever the item changes.
        /// </summary>
        private XMLItem selFeed;
        private int selIndex;
        private string showType;
        private Categoria selCategory;
        /// <summary>
        /// Set once the browser control has loaded, so the feed callback knows it may render
        /// straight away.
        /// </summary>
        private bool webBrowserLoaded = false;

        public XMLFeedsDetailsPage()
        {
            InitializeComponent();
            App.setSupportedOrientations(this);

            System.Windows.Media.Brush brush;
            // Uses the same header choice as the web page: a lowpanel layout whose last
            // App.tabsPath entry is below 5 and is the only entry or differs from the previous one
            // takes the header_* styling, hides the back button and shows the tab bar; anything
            // else takes the header2_* styling.
            if (App.configViewModel.Layout.Equals("lowpanel") && ((App.tabsPath.Count == 1 && App.tabsPath.ElementAt(0) < 5)
                || (App.tabsPath.Count > 1 && App.tabsPath.ElementAt(App.tabsPath.Count - 1) < 5 && App.tabsPath.ElementAt(App.tabsPath.Count - 1) != App.tabsPath.ElementAt(App.tabsPath.Count - 2))))
            {
                BackButton.Visibility = Visibility.Collapsed;
                this.Style = null;

                TabBarControl.Visibility = Visibility.Visible;

                if (App.configViewModel.Styles.style.header_bgcolor != null)
                {
                    brush = App.GetBrushFromHexString(App.configViewModel.Styles.style.header_bgcolor);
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
                // The title font string is "style weight sizepx family", split into at most four
                // parts so a family name with spaces stays whole; a size token without "px" keeps
                // the default of 21.
                string[] font_params = App.configViewModel.Styles.style.header2_title_font_windows.Split(new char[] { ' ' }, 4);
                font_style = font_params[0];
                font_weight = font_params[1];
                font_family = font_params[3]; 

                int index = font_params[2].IndexOf("px");
                if (index >= 0) font_size = font_params[2].Remove(index, 2);
            }

            // Anything other than "normal" yields italic here and bold for the weight below.
            if (font_style.Equals("normal"))
                PageTitle.FontStyle = FontStyles.Normal;
            else
                PageTitle.FontStyle = System.Windows.FontStyles.Italic; 

            if (font_weight.Equals("normal"))
                PageTitle.FontWeight = System.Windows.FontWeights.Normal;
            else
                PageTitle.FontWeight = System.Windows.FontWeights.Bold; 

            PageTitle.FontSize = (double.Parse(font_size, System.Globalization.CultureInfo.InvariantCulture)) * App.fontMultiplier;

            PageTitle.FontFamily = new System.Windows.Media.FontFamily(font_family);
            
            // Each footer button keeps its markup look unless the configuration supplies an image
            // for it.
            if (App.configViewModel.Styles.style.footer_prev_img != null)
            {
                PrevButton.Background = new ImageBrush()
                {
                    ImageSource = Helper.getImage(App.configViewModel.Styles.style.footer_prev_img)
                };
            }
            if (App.configViewModel.Styles.style.footer_next_img != null)
            {
                NextButton.Background = new ImageBrush()
                {
                    ImageSource = Helper.getImage(App.configViewModel.Styles.style.footer_next_img)
                };
            }
            if (App.configViewModel.Styles.style.footer_share_img != null)
            {
                ShareButton.Background = new ImageBrush()
                {
                    ImageSource = Helper.getImage(App.configViewModel.Styles.style.footer_share_img)
                };
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {

            selCategory = App.path.ElementAt(App.path.Count - 1);

            // In the slider layout a null App.xmlFeedViewModel is replaced by a new model built
            // from the category's url and pid, and the callback below fills the page when that
            // model reports back.
            if (selCategory.layout != null && selCategory.layout.Equals("slider"))
            {
                if (App.xmlFeedViewModel == null)
                {
                    string url = selCategory.option.url;
                    int pid = selCategory.option.pid;
                    Action callback = () =>
                    {
                        // BeginInvoke runs the updates on the page's dispatcher thread, where the
                        // controls may be touched.
                        Dispatcher.BeginInvoke(() =>
                        {
                            // An empty feed leaves selFeed and showType null. The progress bar
                            // still goes away; the footer, whose buttons act on an item, stays
                            // hidden.
                            if (App.xmlFeedViewModel != null && App.xmlFeedViewModel.Items.Count > 0)
                            {
                                selIndex = 0;
                                selFeed = App.xmlFeedViewModel.Items[selIndex];
                                showType = selFeed.show;
                                PageTitle.DataContext = selFeed;
                                Footer.Visibility = Visibility.Visible;
                            }

                            // Renders now only if the browser has already loaded; otherwise
                            // webBrowser_Loaded renders once it loads.
                            if (webBrowserLoaded && showType != null)
                            {
                                if (showType.Equals("content"))
                                    webBrowser.NavigateToString(prepareFeedContent(selFeed));
                                else if (showType.Equals("insidelink"))
                                    webBrowser.Navigate(new Uri(selFeed.link));
                            }

                            progressBar1.IsIndeterminate = false;
                            progressBar1.Visibility = Visibility.Collapsed;
                        });
                    };
                    // The model is kept in App.xmlFeedViewModel, which prepareFeedContent and the
                    // Prev and Next buttons read.
                    App.xmlFeedViewModel = new XMLFeedViewModel(url, pid, callback);
                }
            }
            else
            {
                // Outside the slider layout, selectedItem is the item's index in the loaded feed;
                // without that key no item is selected.
                string selItem = "";
                if (this.NavigationContext.QueryString.TryGetValue("selectedItem", out selItem))
                {
                    selIndex = int.Parse(selItem);
                    selFeed = App.xmlFeedViewModel.Items[selIndex];
                    showType = selFeed.show;
                    PageTitle.DataContext = selFeed;

                    progressBar1.IsIndeterminate = false;
                    progressBar1.Visibility = Visibility.Collapsed;
                    Footer.Visibility = Visibility.Visible;
                }
            }
            
            
        }

        /// <summary>
        /// Builds the HTML for a content item. When the content starts with exactly this style tag,
        /// the feed's shared CSS is inserted inside it; otherwise a new style tag holding the CSS
        /// goes in front. The feed header is then prepended. For content "&lt;p&gt;Hi&lt;/p&gt;"
        /// and css "p{color:red}" the result is header + "&lt;style
        /// type=\"text/css\"&gt;p{color:red}&lt;/style&gt;&lt;p&gt;Hi&lt;/p&gt;".
        /// </summary>
        private string prepareFeedContent(XMLItem feed)
        {
            string content = feed.content;
            string styleTag = "<style type=\"text/css\">";
            if (content.StartsWith(styleTag))
                content = content.Substring(0, styleTag.Length) + App.xmlFeedViewModel.Infos.css + content.Substring(styleTag.Length);
            else
                content = styleTag + App.xmlFeedViewModel.Infos.css + "</style>" + content;
            content = App.xmlFeedViewModel.Infos.header + content;
            return content;
        }

        private void webBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            webBrowserLoaded = true;
            // Only "content" and "insidelink" render in the page here; while showType is still
            // null no item has been chosen, and the feed callback renders later.
            if (showType != null) {
                if (showType.Equals("content"))
                    webBrowser.NavigateToString(prepareFeedContent(selFeed));
                else if (showType.Equals("insidelink"))
                    webBrowser.Navigate(new Uri(selFeed.link));
            }
        }

        private void ApplicationBarIconButton_Click_Prev(object sender, EventArgs e)
        {
            // Does nothing at the first item.
            if (selIndex - 1 < 0)
                return;

            selIndex--;
            selFeed = App.xmlFeedViewModel.Items[selIndex];
            PageTitle.DataContext = selFeed;
            showType = selFeed.show;

            // "content" renders the item's HTML, "insidelink" opens its link in the embedded
            // browser, and "link" opens it in the phone's browser, leaving the embedded browser on
            // the previous page while the title already names the new item.
            if (showType.Equals("content"))
                webBrowser.NavigateToString(prepareFeedContent(selFeed));
            else if (showType.Equals("insidelink"))
                webBrowser.Navigate(new Uri(selFeed.link));
            else if (showType.Equals("link"))
            {
                WebBrowserTask webBrowserTask = new WebBrowserTask(); 
                webBrowserTask.URL = selFeed.link;
                webBrowserTask.Show();
            }
        }

        private void ApplicationBarIconButton_Click_Next(object sender, EventArgs e)
        {
            // Does nothing at the last item; with 5 items, selIndex stops at 4.
            if (selIndex + 1 > App.xmlFeedViewModel.Items.Count - 1)
                return;
            selIndex++;
            selFeed = App.xmlFeedViewModel.Items[selIndex];
            PageTitle.DataContext = selFeed;
            showType = selFeed.show;
            if (showType.Equals("content"))
                webBrowser.NavigateToString(prepareFeedContent(selFeed));
            else if (showType.Equals("insidelink"))
                webBrowser.Navigate(new Uri(selFeed.link));
            else if (showType.Equals("link"))
            {
                WebBrowserTask webBrowserTask = new WebBrowserTask(); 
                webBrowserTask.URL = selFeed.link;
                webBrowserTask.Show();
            }
        }

        private void ApplicationBarIconButton_Click_Share_Open(object sender, EventArgs e)
        {
            SharePanel.Visibility = Visibility.Visible;
        }

        private void ApplicationBarIconButton_Click_Share(object sender, EventArgs e)
        {
            SharePanel.Visibility = Visibility.Collapsed;
			
			WebBrowserTask webBrowserTask = new WebBrowserTask(); 
            // Hands the link and title, URL-escaped and with null read as empty, to the AddThis
            // share endpoint in the phone's browser.
            webBrowserTask.URL = "http://api.addthis.com/oexchange/0.8/offer?url=" + Uri.EscapeDataString(selFeed.link ?? "") + "&title=" + Uri.EscapeDataString(selFeed.title ?? "");
            webBrowserTask.Show();
        }
        

        private void ApplicationBarIconButton_Click_Share_Sms(object sender, EventArgs e)
        {
            SmsComposeTask smsComposeTask = new SmsComposeTask();
            // SMS and email share only the item's link as the message body.
            smsComposeTask.Body = selFeed.link;
            SharePanel.Visibility = Visibility.Collapsed;
            smsComposeTask.Show();
        }

        private void ApplicationBarIconButton_Click_Share_Email(object sender, EventArgs e)
        {
            EmailComposeTask emailComposeTask = new EmailComposeTask();
            emailComposeTask.Subject = "Share this";
            emailComposeTask.Body = selFeed.link;
            SharePanel.Visibility = Visibility.Collapsed;
            emailComposeTask.Show();
        }

        private void ApplicationBarIconButton_Click_Share_Cancel(object sender, EventArgs e)
        {
            SharePanel.Visibility = Visibility.Collapsed;
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // An open share panel takes the first Back press: the panel closes and the page stays.
            if (SharePanel.Visibility == Visibility.Visible)
            {
                SharePanel.Visibility = Visibility.Collapsed;
                e.Cancel = true;
            }
            else
            {
                // Only in the slider layout, where the feed model is built here when missing, does
                // leaving drop App.xmlFeedViewModel so the next visit loads it afresh, and pop
                // App.path and App.tabsPath; in other layouts these are left untouched. The back
                // navigation then goes ahead.
                if (selCategory.layout != null && selCategory.layout.Equals("slider"))
                {
                    App.path.RemoveAt(App.path.Count - 1);
                    App.xmlFeedViewModel = null;
                    if (App.tabsPath != null && App.tabsPath.Count > 0)
                        App.tabsPath.RemoveAt(App.tabsPath.Count - 1);
                }
            }
        }

        private void Back_Click(object sender, EventArgs e)
        {
            if (SharePanel.Visibility == Visibility.Visible)
            {
                SharePanel.Visibility = Visibility.Collapsed;
                return;
            }

            // Works like the hardware Back key, except that it navigates back itself with GoBack.
            if (selCategory.layout != null && selCategory.layout.Equals("slider"))
            {
                App.path.RemoveAt(App.path.Count - 1);
                App.xmlFeedViewModel = null;
                if (App.tabsPath != null && App.tabsPath.Count > 0)
                    App.tabsPath.RemoveAt(App.tabsPath.Count - 1);
            }
            this.NavigationService.GoBack();
        }
    }

}
