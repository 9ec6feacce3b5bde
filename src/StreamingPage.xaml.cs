/*
 * Lists the items of the category at the top of App.path and streams a tapped item's content URL
 * through mediaElement1, with application-bar buttons for play/pause and stop. The constructor
 * styles the header as the gallery page does, and also sets the content and background panels from
 * bg_* or bg2_* keys. The item template is built in code from the feed title and description
 * colour, alpha and font settings, then parsed from XAML. Play, pause and stop keep the icon of
 * application-bar button 0 in step with the player state. The back paths undo App.path and
 * App.tabsPath and drop the shared feed model.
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
using System.Windows.Media;

using System.ComponentModel;
using Microsoft.Phone.Shell;
using System.Globalization;

namespace dornedex
{
    public partial class StreamingPage : PhoneApplicationPage
    {
        /// <summary>
        /// Set in OnNavigatedTo from the last App.path entry. CreateDataTemplate reads its
        /// option.img, so the template cannot be built before then.
        /// </summary>
        Categoria selCategory;
        /// <summary>
        /// The feed item last tapped; its content is the stream URI handed to the media element.
        /// </summary>
        XMLItem selFeed;
        
        public StreamingPage()
        {
            InitializeComponent();
            App.setSupportedOrientations(this);            

            if (App.configViewModel.Layout.Equals("lowpanel"))
                this.Style = Application.Current.Resources["SlidePage"] as Style;
                        
            // Same top-level tab test as the gallery page: tabsPath [2] or [1,3] passes, while
            // [3,3] and [4,6] do not. Passing pages hide the back button, drop the slide style and
            // use the header_* and bg_* keys.
            if (App.configViewModel.Layout.Equals("lowpanel") && ((App.tabsPath.Count == 1 && App.tabsPath.ElementAt(0) < 5) 
                || (App.tabsPath.Count > 1 && App.tabsPath.ElementAt(App.tabsPath.Count - 1) < 5 && App.tabsPath.ElementAt(App.tabsPath.Count - 1) != App.tabsPath.ElementAt(App.tabsPath.Count - 2))))
            {
                BackButton.Visibility = System.Windows.Visibility.Collapsed;
                this.Style = null;
                if (App.configViewModel.Styles.style.header_bgcolor != null)
                {
                    Brush b = dornedex.App.GetBrushFromHexString(App.configViewModel.Styles.style.header_bgcolor);
                    // Alpha strings are parsed with the invariant culture, so a decimal point is
                    // expected regardless of locale.
                    if (App.configViewModel.Styles.style.header_alpha != null)
                        b.Opacity = Double.Parse(App.configViewModel.Styles.style.header_alpha, CultureInfo.InvariantCulture);
                    TitlePanel.Background = b;
                }
                if (App.configViewModel.Styles.style.header_320_bgimg != null)
                {
                    TitlePanelBorder.Background = new ImageBrush { ImageSource = Helper.getImage(App.configViewModel.Styles.style.header_320_bgimg) };
                }
                // The content panel and the background panel are styled independently; a missing
                // key leaves the XAML default for that panel.
                if (App.configViewModel.Styles.style.bg_bgcolor != null)
                {
                    Brush b = dornedex.App.GetBrushFromHexString(App.configViewModel.Styles.style.bg_bgcolor);
                    if (App.configViewModel.Styles.style.bg_alpha != null)
                        b.Opacity = Double.Parse(App.configViewModel.Styles.style.bg_alpha, CultureInfo.InvariantCulture);
                    ContentPanel.Background = b;
                }

                // The portrait background image key is used whatever the current orientation.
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

                // Nested pages take the same two panel settings from the bg2_* keys.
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

            // The header title styling below is shared by both branches and always uses header2_*
            // keys.
            BackButton.Source = Helper.getImage(App.configViewModel.Styles.style.header2_back_img);

            if (App.configViewModel.Styles.style.header2_title_color != null)
                PageTitle.Foreground = dornedex.App.GetBrushFromHexString(App.configViewModel.Styles.style.header2_title_color);
            if (App.configViewModel.Styles.style.header2_title_alpha != null)
                PageTitle.Foreground.Opacity = Double.Parse(App.configViewModel.Styles.style.header2_title_alpha, CultureInfo.InvariantCulture);
            // These defaults apply when header2_title_font_windows is missing or has fewer than
            // four space-separated parts.
            string header2_title_weight = "normal", header2_title_style = "normal", header2_title_size = "21", header2_title_fontfamily = "Segoe WP";
            if (App.configViewModel.Styles.style.header2_title_font_windows != null && App.configViewModel.Styles.style.header2_title_font_windows.Split(' ').Length >= 4)
            {
                // Split into at most four parts so a family with spaces survives: "italic bold
                // 24px Segoe WP" gives style "italic", weight "bold", size "24" and family "Segoe
                // WP".
                String[] headerfont = App.configViewModel.Styles.style.header2_title_font_windows.Split(new Char[] { ' ' }, 4);
                header2_title_style = headerfont[0]; header2_title_weight = headerfont[1]; header2_title_fontfamily = headerfont[3];
                int index = headerfont[2].IndexOf("px");
                if (index >= 0) header2_title_size = headerfont[2].Remove(index, 2);
            }
            // Any style other than "normal" becomes italic, and any weight other than "normal"
            // becomes bold.
            if (header2_title_style.Equals("normal"))
                PageTitle.FontStyle = FontStyles.Normal;
            else
                PageTitle.FontStyle = FontStyles.Italic;
            if (header2_title_weight.Equals("normal"))
                PageTitle.FontWeight = FontWeights.Normal;
            else
                PageTitle.FontWeight = FontWeights.Bold;
            // The size is multiplied by App.fontMultiplier; "21" with a multiplier of 1.0 stays
            // 21.
            PageTitle.FontSize = Double.Parse(header2_title_size, CultureInfo.InvariantCulture) * App.fontMultiplier;
            PageTitle.FontFamily = new System.Windows.Media.FontFamily(header2_title_fontfamily);
        }

        // When page is navigated to set data context
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            selCategory = App.path[App.path.Count - 1];
            
            if (App.xmlFeedViewModel == null)
                App.xmlFeedViewModel = new XMLFeedViewModel(selCategory.option.url, selCategory.option.pid,
                     new Action(() => { Dispatcher.BeginInvoke(new Action(() => { progressBar1.IsIndeterminate = false; progressBar1.Visibility = System.Windows.Visibility.Collapsed;})); })); 
            
            MainListBox.ItemTemplate = CreateDataTemplate();

            //set data source
            PageTitle.DataContext = selCategory;
            MainListBox.DataContext = App.xmlFeedViewModel;

            if (selCategory.layoutoption != null && selCategory.layoutoption.banner != null && selCategory.layoutoption.banner.url != null)
                BannerImage.Source = Helper.getImage(selCategory.layoutoption.banner.url); 


        }

        /// <summary>
        /// Builds the feed item template from the style settings. Black, fully opaque text and
        /// sizes 21 and 15 are the defaults, each overridden only when its key is set. All values
        /// go to App.CreateListDataTemplateFeeds as strings or ints, and the returned XAML is
        /// parsed by XamlReader.Load.
        /// </summary>
        private DataTemplate CreateDataTemplate()
        {
            string title_color = "#FF000000", description_color = "#FF000000", title_alpha = "1.0", description_alpha = "1.0";
            string title_weight = "normal", title_style = "normal", title_size = "21", title_fontfamily = "Segoe WP";
            string description_weight = "normal", description_style = "normal", description_size = "15", description_fontfamily = "Segoe WP";
            
            // These starting values are always overwritten by the sizes computed below.
            int title_fontsize = 21, description_fontsize = 15;
            if (App.configViewModel.Styles.style.feed_title_color != null)
                title_color = App.configViewModel.Styles.style.feed_title_color;
            if (App.configViewModel.Styles.style.feed_title_alpha != null)
                title_alpha = App.configViewModel.Styles.style.feed_title_alpha;
            if (App.configViewModel.Styles.style.feed_desc_color != null)
                description_color = App.configViewModel.Styles.style.feed_desc_color;
            if (App.configViewModel.Styles.style.feed_desc_alpha != null)
                description_alpha = App.configViewModel.Styles.style.feed_desc_alpha;
            if (App.configViewModel.Styles.style.feed_title_font_windows != null && App.configViewModel.Styles.style.feed_title_font_windows.Split(' ').Length >= 4)
            {
                // Same four-part "style weight sizepx family" format as the header font; a shorter
                // value is ignored, and a size without "px" keeps the default.
                String[] titlefont = App.configViewModel.Styles.style.feed_title_font_windows.Split(new Char[] { ' ' }, 4);
                title_style = titlefont[0]; title_weight = titlefont[1]; title_fontfamily = titlefont[3];
                int index = titlefont[2].IndexOf("px");
                if (index >= 0) title_size = titlefont[2].Remove(index, 2);                
            }

            // The template builder only ever gets "normal" or "italic" for style and "normal" or
            // "bold" for weight; for example, "oblique" becomes "italic".
            if (!title_style.Equals("normal"))
                title_style = "italic";
            if (!title_weight.Equals("normal"))
                title_weight = "bold";
            // The cast truncates: "21px" with a multiplier of 1.25 gives 26.25, so the size is 26.
            title_fontsize = (int)(Double.Parse(title_size, CultureInfo.InvariantCulture) * App.fontMultiplier);

            // The description font is parsed the same way, with its size defaulting to 15.
            if (App.configViewModel.Styles.style.feed_desc_font_windows != null && App.configViewModel.Styles.style.feed_desc_font_windows.Split(' ').Length >= 4)
            {
                String[] descfont = App.configViewModel.Styles.style.feed_desc_font_windows.Split(new Char[] { ' ' }, 4);
                description_style = descfont[0]; description_weight = descfont[1]; description_fontfamily = descfont[3];
                int index = descfont[2].IndexOf("px");
                if (index >= 0) description_size = descfont[2].Remove(index, 2);
            }

            if (!description_style.Equals("normal"))
                description_style = "italic";
            if (!description_weight.Equals("normal"))
                description_weight = "bold";

            // Truncated like the title: 15 × 1.25 = 18.75 gives 18.
            description_fontsize = (int)(Double.Parse(description_size, CultureInfo.InvariantCulture) * App.fontMultiplier);
            // The current category's option.img is passed through, so selCategory must be set
            // before this runs.
            string str = dornedex.App.CreateListDataTemplateFeeds(selCategory.option.img, title_alpha, title_color,
                    title_weight, title_style, title_fontsize, title_fontfamily, description_alpha, description_color, description_weight,
                    description_style, description_fontsize, description_fontfamily); 

          return (DataTemplate)System.Windows.Markup.XamlReader.Load(str);
        }

        private void MainListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex to -1 at the end raises this handler again, and this return
            // stops that call from restarting playback. Otherwise SelectedIndex is used directly
            // as an index into App.xmlFeedViewModel.Items, which the list is bound to.
            if (MainListBox.SelectedIndex == -1)
                return;

            //get the selected item and start streaming it
            selFeed = App.xmlFeedViewModel.Items[MainListBox.SelectedIndex];
            
            // Set the sound volume. The minimum value for sound volume is 0.0. The maximum value is 1.0.
            mediaElement1.Volume = 1.0;

            // Use the Uri property to specify the location of the media file to play.
            Uri mediaUri = new Uri(selFeed.content);            
            // The one-argument Uri constructor needs an absolute address, so a relative content
            // string throws UriFormatException.
            mediaElement1.Source = mediaUri;
            // Begin playing the media.
            mediaElement1.Play();
            
            // Show the pause icon on the play button
            ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IconUri = 
                new Uri("/Images/pause.png", UriKind.Relative);
            
            // Reset selected index to -1 (no selection)
            MainListBox.SelectedIndex = -1;
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // As on the gallery page, the category and tab entries and the shared feed are dropped.
            App.path.RemoveAt(App.path.Count - 1);
            App.xmlFeedViewModel = null;
            if (App.tabsPath != null && App.tabsPath.Count > 0) App.tabsPath.RemoveAt(App.tabsPath.Count - 1);
            // Leaving Cancel false lets the normal back navigation run after the cleanup.
            e.Cancel = false;

        }

        /// <summary>
        /// Handles the header's back button: same cleanup as the back key, then an explicit GoBack.
        /// </summary>
        private void Back_Click(object sender, EventArgs e)
        {
            App.path.RemoveAt(App.path.Count - 1);
            App.xmlFeedViewModel = null;
            if (App.tabsPath != null && App.tabsPath.Count > 0) App.tabsPath.RemoveAt(App.tabsPath.Count - 1);
            NavigationService.GoBack();
        }

        /// <summary>
        /// Toggles playback: Playing pauses, and Paused or Stopped plays. Any other state, such as
        /// Opening or Buffering, leaves the click without effect. Button 0 is taken to be the play
        /// button, since its icon is swapped here.
        /// </summary>
        private void ApplicationBarIconButton_Click_Play(object sender, EventArgs e)
        {
            // If playback is currently active, pause the media
            if (mediaElement1.CurrentState == System.Windows.Media.MediaElementState.Playing)
            {
                mediaElement1.Pause();

                // Show the play icon on the play button
                ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IconUri =
                    new Uri("/Images/play.png", UriKind.Relative);
            }
            // If the media is stopped or paused, begin playback
            else if (mediaElement1.CurrentState == System.Windows.Media.MediaElementState.Paused ||
                            mediaElement1.CurrentState == System.Windows.Media.MediaElementState.Stopped)
            {
                // Begin playback and show the pause icon on the play button
                mediaElement1.Play();
                ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IconUri = 
                    new Uri("/Images/pause.png", UriKind.Relative);
            }
        }

        /// <summary>
        /// Acts only while Playing; a click while Paused or in any other state does nothing, so a
        /// paused stream stays paused.
        /// </summary>
        private void ApplicationBarIconButton_Click_Stop(object sender, EventArgs e)
        {
            // If playback is currently active, stop the media
            if (mediaElement1.CurrentState == System.Windows.Media.MediaElementState.Playing )
            {
                // Stop playback, and the play button starts it again
                mediaElement1.Stop();
                ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IconUri =
                    new Uri("/Images/play.png", UriKind.Relative);

            }
        }

        /// <summary>
        /// Rebuilds the item template on each orientation change once the configuration and its
        /// Config are loaded. The template reads selCategory, so this relies on OnNavigatedTo
        /// having run.
        /// </summary>
        private void PhoneApplicationPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            if (App.configViewModel != null && App.configViewModel.Config != null)
                MainListBox.ItemTemplate = CreateDataTemplate();
        }
    }
}
