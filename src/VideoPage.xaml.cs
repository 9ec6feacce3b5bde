/*
 * Plays one feed item in videoPlayerControl. The category is the last App.path entry, and the item
 * is App.feedIndex within the items of the entry before it. The constructor applies the same
 * header and panel styling as the streaming page: header_* and bg_* keys for a top-level tab in
 * the "lowpanel" layout, and header2_* and bg2_* keys otherwise. Navigating here needs App.path to
 * hold at least two entries and App.feedIndex to be set first. Leaving pops App.path and
 * App.tabsPath but keeps App.xmlFeedViewModel.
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

namespace dornedex
{
    public partial class VideoPage : PhoneApplicationPage
    {
        /// <summary>
        /// Taken from the last App.path entry and used only as the title's data context.
        /// </summary>
        Categoria selCategory;
        /// <summary>
        /// The item handed to the player, read from the previous App.path entry rather than from
        /// the shared feed model.
        /// </summary>
        XMLItem selFeed;

        public VideoPage()
        {
            InitializeComponent();
            App.setSupportedOrientations(this);
            
            if (App.configViewModel.Layout.Equals("lowpanel"))
                this.Style = Application.Current.Resources["SlidePage"] as Style;

            // Top-level tab test: tabsPath [2] passes; [3,3] fails because the last entry repeats,
            // and [1,6] fails because 6 is not below 5.
            if (App.configViewModel.Layout.Equals("lowpanel") && ((App.tabsPath.Count == 1 && App.tabsPath.ElementAt(0) < 5)
                || (App.tabsPath.Count > 1 && App.tabsPath.ElementAt(App.tabsPath.Count - 1) < 5 && App.tabsPath.ElementAt(App.tabsPath.Count - 1) != App.tabsPath.ElementAt(App.tabsPath.Count - 2))))
            {
                BackButton.Visibility = System.Windows.Visibility.Collapsed;
                this.Style = null;
                if (App.configViewModel.Styles.style.header_bgcolor != null)
                {
                    Brush b = dornedex.App.GetBrushFromHexString(App.configViewModel.Styles.style.header_bgcolor);
                    // Opacity values are parsed with the invariant culture, so "0.5" means one
                    // half on any locale.
                    if (App.configViewModel.Styles.style.header_alpha != null)
                        b.Opacity = Double.Parse(App.configViewModel.Styles.style.header_alpha, CultureInfo.InvariantCulture);
                    TitlePanel.Background = b;
                }
                if (App.configViewModel.Styles.style.header_320_bgimg != null)
                {
                    TitlePanelBorder.Background = new ImageBrush { ImageSource = Helper.getImage(App.configViewModel.Styles.style.header_320_bgimg) };
                }
                if (App.configViewModel.Styles.style.bg_bgcolor != null)
                {
                    Brush b = dornedex.App.GetBrushFromHexString(App.configViewModel.Styles.style.bg_bgcolor);
                    if (App.configViewModel.Styles.style.bg_alpha != null)
                        b.Opacity = Double.Parse(App.configViewModel.Styles.style.bg_alpha, CultureInfo.InvariantCulture);
                    ContentPanel.Background = b;
                }
                // The portrait image key is used regardless of orientation.
                if (App.configViewModel.Styles.style.bg_menu_portrait_bgimg != null)
                {
                    BackgroundPanel.Background = new ImageBrush { ImageSource = Helper.getImage(App.configViewModel.Styles.style.bg_menu_portrait_bgimg) };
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
                                 
                if (App.configViewModel.Styles.style.bg2_bgcolor != null)
                {
                    Brush b = dornedex.App.GetBrushFromHexString(App.configViewModel.Styles.style.bg2_bgcolor);
                    if (App.configViewModel.Styles.style.bg2_alpha != null)
                        b.Opacity = Double.Parse(App.configViewModel.Styles.style.bg2_alpha, CultureInfo.InvariantCulture);
                    ContentPanel.Background = b;
                }
                if (App.configViewModel.Styles.style.bg2_menu_portrait_bgimg != null)
                {
                    BackgroundPanel.Background = new ImageBrush { ImageSource = Helper.getImage(App.configViewModel.Styles.style.bg2_menu_portrait_bgimg) };
                }
            }

            // The back image source is set in both branches, even when the button is collapsed.
            BackButton.Source = Helper.getImage(App.configViewModel.Styles.style.header2_back_img);

            if (App.configViewModel.Styles.style.header2_title_color != null)
                PageTitle.Foreground = dornedex.App.GetBrushFromHexString(App.configViewModel.Styles.style.header2_title_color);
            if (App.configViewModel.Styles.style.header2_title_alpha != null)
                PageTitle.Foreground.Opacity = Double.Parse(App.configViewModel.Styles.style.header2_title_alpha, CultureInfo.InvariantCulture);
            string header2_title_weight = "normal", header2_title_style = "normal", header2_title_size = "21", header2_title_fontfamily = "Segoe WP";
            // A four-part font such as "italic bold 26px Segoe WP" gives italic, bold, 26 and
            // "Segoe WP"; fewer parts keep the defaults above.
            if (App.configViewModel.Styles.style.header2_title_font_windows != null && App.configViewModel.Styles.style.header2_title_font_windows.Split(' ').Length >= 4)
            {
                String[] headerfont = App.configViewModel.Styles.style.header2_title_font_windows.Split(new Char[] { ' ' }, 4);
                header2_title_style = headerfont[0]; header2_title_weight = headerfont[1]; header2_title_fontfamily = headerfont[3];
                int index = headerfont[2].IndexOf("px");
                if (index >= 0) header2_title_size = headerfont[2].Remove(index, 2);
            }
            // Only an exact "normal" keeps normal style or weight; anything else maps to italic or
            // bold.
            if (header2_title_style.Equals("normal"))
                PageTitle.FontStyle = FontStyles.Normal;
            else
                PageTitle.FontStyle = FontStyles.Italic;
            if (header2_title_weight.Equals("normal"))
                PageTitle.FontWeight = FontWeights.Normal;
            else
                PageTitle.FontWeight = FontWeights.Bold;
            // The size is scaled by App.fontMultiplier; for example, 26 × 1.5 = 39.
            PageTitle.FontSize = Double.Parse(header2_title_size, CultureInfo.InvariantCulture) * App.fontMultiplier;
            PageTitle.FontFamily = new System.Windows.Media.FontFamily(header2_title_fontfamily);
        }

        // When page is navigated to set data context and play the selected video
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            selCategory = App.path[App.path.Count - 1];
            // With App.path [A, B, C], the category is C and the item is B.items[App.feedIndex],
            // so App.path needs at least two entries.
            selFeed = App.path[App.path.Count - 2].items[App.feedIndex];

            // Call the PlayVideo method when a new video is selected.

            PageTitle.DataContext = selCategory;
            // Playback starts on every navigation to this page, including a return from another
            // page.
            videoPlayerControl.PlayVideo(selFeed);
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // The category and tab entries are popped; the shared feed model is kept for the
            // parent list page.
            App.path.RemoveAt(App.path.Count - 1);
            if (App.tabsPath != null && App.tabsPath.Count > 0) App.tabsPath.RemoveAt(App.tabsPath.Count - 1);
            // Cancel stays false so the default back navigation runs.
            e.Cancel = false;

        }

        /// <summary>
        /// Performs the same cleanup as the back key for the header's button, then calls GoBack
        /// explicitly; App.xmlFeedViewModel is left in place here too.
        /// </summary>
        private void Back_Click(object sender, EventArgs e)
        {
            App.path.RemoveAt(App.path.Count - 1);
            if (App.tabsPath != null && App.tabsPath.Count > 0) App.tabsPath.RemoveAt(App.tabsPath.Count - 1);
            NavigationService.GoBack();

        }

    }
}
