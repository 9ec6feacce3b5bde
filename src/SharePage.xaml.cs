/*
 * Shows a browser page for sharing a link, styled from the header2 settings in
 * App.configViewModel, which must already exist when the page is built. The constructor applies
 * colours, opacity, a background image, the back image and the title font, each only when its
 * setting is not null except the back image. OnNavigatedTo titles the page from the "social" query
 * value. When the browser loads, it picks a share address from "social" and "url", or otherwise
 * appends "addurl" to App.baseURL.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace dornedex
{
    public partial class SharePage : PhoneApplicationPage
    {
        public SharePage()
        {
            InitializeComponent();
            App.setSupportedOrientations(this);

            Brush brush;
            if (App.configViewModel.Styles.style.header2_bgcolor != null)
            {
                brush = App.GetBrushFromHexString(App.configViewModel.Styles.style.header2_bgcolor);
                if (App.configViewModel.Styles.style.header2_alpha != null)
                    brush.Opacity = double.Parse(App.configViewModel.Styles.style.header2_alpha, System.Globalization.CultureInfo.InvariantCulture);
                TitlePanel.Background = brush;
            }

            if (App.configViewModel.Styles.style.header2_320_bgimg != null)
            {
                TitlePanelBorder.Background = new ImageBrush() { ImageSource = Helper.getImage(App.configViewModel.Styles.style.header2_320_bgimg) };
            }

            BackButton.Source = Helper.getImage(App.configViewModel.Styles.style.header2_back_img);

            if (App.configViewModel.Styles.style.header2_title_color != null)
                PageTitle.Foreground = App.GetBrushFromHexString(App.configViewModel.Styles.style.header2_title_color);

            if (App.configViewModel.Styles.style.header2_title_alpha != null)
                PageTitle.Foreground.Opacity = double.Parse(App.configViewModel.Styles.style.header2_title_alpha, System.Globalization.CultureInfo.InvariantCulture);

            // Defaults: upright, normal weight, size 21, Segoe WP.
            string weight = "normal", style = "normal", font_size = "21", font_family = "Segoe WP";

            if (App.configViewModel.Styles.style.header2_title_font_windows != null && App.configViewModel.Styles.style.header2_title_font_windows.Split(' ').Length >= 4)
            {
                // Needs four space-separated parts in the order style, weight, size, family, e.g.
                // "italic bold 18px Arial". Fewer parts are ignored; the family is the rest of the
                // string, spaces included.
                String[] fonts = App.configViewModel.Styles.style.header2_title_font_windows.Split(new char[] { ' ' }, 4);
                style = fonts[0];
                weight = fonts[1];
                font_family = fonts[3];
                
                // "18px" becomes "18"; a size without "px" keeps the default.
                int index = fonts[2].IndexOf("px");
                if (index >= 0) font_size = fonts[2].Remove(index, 2);
            }

            // Only the exact text "normal" keeps the title upright, so "Normal" or "oblique" turn
            // it italic; the weight check below likewise makes any other weight bold.
            if (style.Equals("normal"))
                PageTitle.FontStyle = FontStyles.Normal;
            else
                PageTitle.FontStyle = FontStyles.Italic;

            if (weight.Equals("normal"))
                PageTitle.FontWeight = FontWeights.Normal;
            else
                PageTitle.FontWeight = FontWeights.Bold;

            // For example, "18px" with fontMultiplier 1.5 gives 27. A size that is still not a
            // number once "px" is removed, such as "bigpx", makes double.Parse throw.
            PageTitle.FontSize = double.Parse(font_size, System.Globalization.CultureInfo.InvariantCulture) * App.fontMultiplier;
            PageTitle.FontFamily = new FontFamily(font_family);

            if (App.configViewModel.Config.adv)
                webBrowser.Height -= 69;             
           
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            string social;
            // Without a social value the title stays as laid out.
            if (NavigationContext.QueryString.TryGetValue("social", out social))
            {
                if (social != null)
                    PageTitle.Text = "Share this on " + social;
            }
        }
        private void webBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            string navigateFormat = "", navigateTo = "";
            if (NavigationContext.QueryString.TryGetValue("social", out navigateFormat))
            {
                // A social value other than facebook, twitter or buzz, or a missing url, leaves
                // the browser unnavigated.
                if (navigateFormat.Equals("facebook"))
                {
                    // EscapeDataString keeps any ? or & inside the shared link from being read as
                    // parameters of the outer address.
                    if (NavigationContext.QueryString.TryGetValue("url", out navigateTo))
                        webBrowser.Navigate(new Uri("http://www.facebook.com/sharer.php?u=" + Uri.EscapeDataString(navigateTo)));
                }
                else if (navigateFormat.Equals("twitter"))
                {
                    if (NavigationContext.QueryString.TryGetValue("url", out navigateTo))
                        webBrowser.Navigate(new Uri("http://twitter.com/share?via=SampleStudio&related=SampleStudioNews&url=" + Uri.EscapeDataString(navigateTo) + "&text=I+like+app"));
                }
                else if (navigateFormat.Equals("buzz"))
                {
                    if (NavigationContext.QueryString.TryGetValue("url", out navigateTo))
                        webBrowser.Navigate(new Uri("http://www.google.com/buzz/post?url=" + Uri.EscapeDataString(navigateTo)));
                }
            }
            else if (NavigationContext.QueryString.TryGetValue("addurl", out navigateTo))
                webBrowser.Navigate(new Uri(App.baseURL + navigateTo));
        }
        private void Back_Click(object sender, EventArgs e)
        {
            NavigationService.GoBack();
        }

    }
}
