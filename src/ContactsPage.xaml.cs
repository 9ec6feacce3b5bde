/*
 * Shows a category's contact entries as a list and hands a tapped entry to the matching phone
 * task: call, SMS, e-mail, browser or a map search. The constructor styles the header and
 * backgrounds from App.configViewModel.Styles, choosing one of two style sets from the lowpanel
 * layout and App.tabsPath. OnNavigatedTo reads the current category from the end of App.path,
 * builds the row template from XAML text and fills the list. Both back paths pop App.path and
 * App.tabsPath so the shared stacks keep pace with page navigation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Serialization;
using dornedex.ViewModels;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Tasks;
using System.Windows.Markup;
using System.IO.IsolatedStorage;
using System.Windows.Resources;
using Microsoft.Phone.Shell;

namespace dornedex
{
    public partial class ContactsPage : PhoneApplicationPage
    {
        /// <summary>
        /// Set in OnNavigatedTo and read by the selection handler, which indexes its option.values
        /// by list row.
        /// </summary>
        private Categoria selCategory = null;

        public ContactsPage()
        {
            InitializeComponent();
            App.setSupportedOrientations(this);
            // The lowpanel layout gives the page the SlidePage style; the top-level branch below
            // clears it again.
            if (App.configViewModel.Layout.Equals("lowpanel")) this.Style = Application.Current.Resources["SlidePage"] as Style;
            Brush col;
            // Top-level case: lowpanel, and the last tabsPath entry is below 5 and either stands
            // alone or differs from the one before it. For example [2] or [1,3] match, while [3,3]
            // or [2,7] fall to the else branch and keep the back button.
            if (App.configViewModel.Layout.Equals("lowpanel") && ((App.tabsPath.Count == 1 && App.tabsPath.ElementAt(0) < 5) ||
                (App.tabsPath.Count > 1 && App.tabsPath.ElementAt(App.tabsPath.Count - 1) < 5 && App.tabsPath.ElementAt(App.tabsPath.Count - 1) != App.tabsPath.ElementAt(App.tabsPath.Count - 2))))
            {
                // With the back button hidden and no slide style, this branch uses the header and
                // bg style settings rather than the header2 and bg2 ones.
                this.BackButton.Visibility = Visibility.Collapsed;
                this.Style = null;
                #region "Background PageTitlePanel"
                if (App.configViewModel.Styles.style.header_bgcolor != null)
                {
                    col = App.GetBrushFromHexString(App.configViewModel.Styles.style.header_bgcolor);
                    // Alphas are parsed with the invariant culture, so "0.5" means half opacity
                    // whatever the phone's locale.
                    if (App.configViewModel.Styles.style.header_alpha != null)
                        col.Opacity = double.Parse(App.configViewModel.Styles.style.header_alpha, System.Globalization.CultureInfo.InvariantCulture);
                    TitlePanel.Background = col;
                }
                if (App.configViewModel.Styles.style.header_320_bgimg != null)
                {
                    TitlePanelBorder.Background = new ImageBrush { ImageSource = Helper.getImage(App.configViewModel.Styles.style.header_320_bgimg) };
                }
                #endregion
                #region "Background ContentPanel"
                if (App.configViewModel.Styles.style.bg_bgcolor != null)
                {
                    col = App.GetBrushFromHexString(App.configViewModel.Styles.style.bg_bgcolor);
                    if (App.configViewModel.Styles.style.bg_alpha != null)
                        col.Opacity = double.Parse(App.configViewModel.Styles.style.bg_alpha, System.Globalization.CultureInfo.InvariantCulture);
                    ContentPanel.Background = col;
                }
                #endregion
                #region "Background Panel"
                if (App.configViewModel.Styles.style.bg_menu_portrait_bgimg != null)
                {
                    BackgroundPanel.Background = new ImageBrush { ImageSource = Helper.getImage(App.configViewModel.Styles.style.bg_menu_portrait_bgimg) };
                }
                #endregion 
            }
            else
            {
                #region "Background PageTitlePanel"
                if (App.configViewModel.Styles.style.header2_bgcolor != null)
                {
                    col = App.GetBrushFromHexString(App.configViewModel.Styles.style.header2_bgcolor);
                    if (App.configViewModel.Styles.style.header2_alpha != null)
                        col.Opacity = double.Parse(App.configViewModel.Styles.style.header2_alpha, System.Globalization.CultureInfo.InvariantCulture);
                    TitlePanel.Background = col;
                }
                if (App.configViewModel.Styles.style.header2_320_bgimg != null)
                {
                    TitlePanelBorder.Background = new ImageBrush { ImageSource = Helper.getImage(App.configViewModel.Styles.style.header2_320_bgimg) };
                }
                #endregion
                #region "Background ContentPanel"
                if (App.configViewModel.Styles.style.bg2_bgcolor != null)
                {
                    col = App.GetBrushFromHexString(App.configViewModel.Styles.style.bg2_bgcolor);
                    if (App.configViewModel.Styles.style.bg2_alpha != null)
                        col.Opacity = double.Parse(App.configViewModel.Styles.style.bg2_alpha, System.Globalization.CultureInfo.InvariantCulture);
                    ContentPanel.Background = col;
                }
                #endregion
                #region "Background Panel"
                if (App.configViewModel.Styles.style.bg2_menu_portrait_bgimg != null)
                {
                    BackgroundPanel.Background = new ImageBrush { ImageSource = Helper.getImage(App.configViewModel.Styles.style.bg2_menu_portrait_bgimg) };
                }
                #endregion 
            }
            // The back image always comes from header2, in both branches; a null path leaves
            // Source null.
            this.BackButton.Source = Helper.getImage(App.configViewModel.Styles.style.header2_back_img);
            #region "Font and Color PageTitle"
            // Title color, alpha and font come from the header2 settings in both branches.
            if (App.configViewModel.Styles.style.header2_title_color != null)
                this.PageTitle.Foreground = App.GetBrushFromHexString(App.configViewModel.Styles.style.header2_title_color);
            // The alpha is applied to whatever brush Foreground holds: the configured one, or the
            // default when no color is set.
            if (App.configViewModel.Styles.style.header2_title_alpha != null)
                this.PageTitle.Foreground.Opacity = double.Parse(App.configViewModel.Styles.style.header2_title_alpha, System.Globalization.CultureInfo.InvariantCulture);

            //{italic|normal} {bold|normal} {[fontsize]px|medium|large} {familyname}
            string styl = "normal";
            string bold = "normal";
            string fsize = "21";
            string fam = "Segoe WP";
            // The font setting is four words separated by single spaces, with the size ending in
            // "px". For example, "normal bold 24px Segoe" gives size 24. A setting of fewer than
            // four words is ignored; a size without "px" keeps the default, and the family is the
            // rest.
            if (App.configViewModel.Styles.style.header2_title_font_windows != null && App.configViewModel.Styles.style.header2_title_font_windows.Split(' ').Length >= 4)
            {
                string[] sp = App.configViewModel.Styles.style.header2_title_font_windows.Split(new char[] { ' ' }, 4);
                styl = sp[0]; bold = sp[1]; fam = sp[3];
                int ind = sp[2].IndexOf("px");
                // Remove(ind, 2) drops the two letters, so "24px" becomes "24".
                if (ind >= 0) fsize = sp[2].Remove(ind, 2);
            }
            // Any word other than "normal" gives italic, and in the next test any weight other
            // than "normal" gives bold.
            if (styl.Equals("normal")) PageTitle.FontStyle = FontStyles.Normal;
            else PageTitle.FontStyle = FontStyles.Italic;
            if (bold.Equals("normal")) PageTitle.FontWeight = FontWeights.Normal;
            else PageTitle.FontWeight = FontWeights.Bold;
            // The parsed size is scaled by App.fontMultiplier; 24 with a multiplier of 1.5 gives
            // 36.
            PageTitle.FontSize = Double.Parse(fsize, System.Globalization.CultureInfo.InvariantCulture) * App.fontMultiplier;
            PageTitle.FontFamily = new System.Windows.Media.FontFamily(fam);
            #endregion
        }

        // When page is navigated to set data context to selected item in page
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The current category is the last entry of App.path, which both back handlers pop on
            // leaving.
            selCategory = App.path.ElementAt(App.path.Count - 1);
            // The template is rebuilt on every arrival, so it reflects the current style settings
            // and App.fontMultiplier.
            MainListBox.ItemTemplate = CreateDataTemplate();
            ContactViewModel vm = new ContactViewModel();
            vm.LoadValues(selCategory.option.values);
            // Rows come from the same values list that the selection handler indexes, which relies
            // on row N matching values[N].
            MainListBox.ItemsSource = vm.Contacts;
            this.PageTitle.DataContext = selCategory;
            // The banner is set only when layoutoption, banner and url are all present.
            if (selCategory.layoutoption != null && selCategory.layoutoption.banner != null && selCategory.layoutoption.banner.url != null) this.BannerImage.Source = Helper.getImage(selCategory.layoutoption.banner.url);
        }

        /// <summary>
        /// Builds the list row template as XAML text. Title and description each get a color,
        /// alpha, style, weight, size and family, starting from opaque black, normal, 21 or 15, and
        /// Segoe WP, then overridden by the cat_title and cat_desc settings.
        /// </summary>
        private DataTemplate CreateDataTemplate()
        {
            #region "Values setting"
            //{italic|normal} {bold|normal} {[fontsize]px|medium|large} {familyname}
            string c1 = "#FF000000";
            string c2 = "#FF000000";
            string a1 = "1.0";
            string a2 = "1.0";
            string bold1 = "normal";
            string styl1 = "normal";
            string fsize1 = "21";
            string fam1 = "Segoe WP";
            string bold2 = "normal";
            string styl2 = "normal";
            string fsize2 = "15";
            string fam2 = "Segoe WP";
            int size1 = 21;
            int size2 = 15;
            if (App.configViewModel.Styles.style.cat_title_color != null) c1 = App.configViewModel.Styles.style.cat_title_color;
            if (App.configViewModel.Styles.style.cat_title_alpha != null) a1 = App.configViewModel.Styles.style.cat_title_alpha;
            if (App.configViewModel.Styles.style.cat_desc_color != null) c2 = App.configViewModel.Styles.style.cat_desc_color;
            if (App.configViewModel.Styles.style.cat_desc_alpha != null) a2 = App.configViewModel.Styles.style.cat_desc_alpha;

            if (App.configViewModel.Styles.style.cat_title_font_windows != null && App.configViewModel.Styles.style.cat_title_font_windows.Split(' ').Length >= 4)
            {
                string[] sp = App.configViewModel.Styles.style.cat_title_font_windows.Split(new char[] { ' ' }, 4);
                styl1 = sp[0]; bold1 = sp[1]; fam1 = sp[3];
                int ind = sp[2].IndexOf("px");
                if (ind >= 0) fsize1 = sp[2].Remove(ind, 2);
            }
            // Non-normal words are forced to the XAML keywords italic and bold because these
            // strings are written into the template text.
            if (!styl1.Equals("normal")) styl1 = "italic";
            if (!bold1.Equals("normal")) bold1 = "bold";
            // The cast truncates: 21 scaled by 1.3 is 27.3 and becomes 27.
            size1 = (int)(Double.Parse(fsize1, System.Globalization.CultureInfo.InvariantCulture) * App.fontMultiplier);


            if (App.configViewModel.Styles.style.cat_desc_font_windows != null && App.configViewModel.Styles.style.cat_desc_font_windows.Split(' ').Length >= 4)
            {
                string[] sp = App.configViewModel.Styles.style.cat_desc_font_windows.Split(new char[] { ' ' }, 4);
                styl2 = sp[0]; bold2 = sp[1]; fam2 = sp[3];
                int ind = sp[2].IndexOf("px");
                if (ind >= 0) fsize2 = sp[2].Remove(ind, 2);
            }
            if (!styl2.Equals("normal")) styl2 = "italic";
            if (!bold2.Equals("normal")) bold2 = "bold";
            size2 = (int)(Double.Parse(fsize2, System.Globalization.CultureInfo.InvariantCulture) * App.fontMultiplier);
            #endregion
            // The returned string must parse as a DataTemplate; XamlReader.Load throws if it is
            // not valid XAML.
            string xaml = App.CreateContactsDataTemplate(a1, c1, bold1, styl1, size1, fam1, a2, c2, bold2, styl2, size2, fam2);
            return (DataTemplate)XamlReader.Load(xaml);
        }

        /// <summary>
        /// Popping both stacks before the system back navigation keeps App.path and App.tabsPath in
        /// step with the page stack; leaving Cancel false lets the navigation go ahead.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            App.path.RemoveAt(App.path.Count - 1);
            if (App.tabsPath != null && App.tabsPath.Count > 0) App.tabsPath.RemoveAt(App.tabsPath.Count - 1);
            e.Cancel = false;
        }

        /// <summary>
        /// Does the same pops as the hardware back key, followed by an explicit GoBack, since a
        /// click does not navigate by itself.
        /// </summary>
        private void Back_Click(object sender, EventArgs e)
        {
            App.path.RemoveAt(App.path.Count - 1);
            if (App.tabsPath != null && App.tabsPath.Count > 0) App.tabsPath.RemoveAt(App.tabsPath.Count - 1);
            NavigationService.GoBack();
        }

        private void MainListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex to -1 at the end raises this handler again; this check makes
            // that second call do nothing.
            if (MainListBox.SelectedIndex == -1) return;
            // The row index doubles as the index into option.values.
            Valore val = selCategory.option.values[MainListBox.SelectedIndex];
            // Types other than the five handled below do nothing but clear the selection.
            if (val.type.Equals("phone"))
            {
                PhoneCallTask task = new PhoneCallTask();
                task.PhoneNumber = val.value;
                task.Show();
            }
            else if (val.type.Equals("sms"))
            {
                SmsComposeTask task = new SmsComposeTask();
                task.To = val.value;
                task.Show();
            }
            else if (val.type.Equals("mail"))
            {
                EmailComposeTask task = new EmailComposeTask();
                task.To = val.value;
                task.Show();
            }
            else if (val.type.Equals("www"))
            {
                WebBrowserTask task = new WebBrowserTask();
                task.URL = val.value;
                task.Show();
            }
            else if (val.type.Equals("map"))
            {
                WebBrowserTask task = new WebBrowserTask();
                // The value is escaped as one map search query value.
                task.URL = "http://maps.google.com/?q=" + Uri.EscapeDataString(val.value);
                task.Show();
            }
            // Clearing the selection lets the same row be tapped again.
            MainListBox.SelectedIndex = -1;
        }

        private void PhoneApplicationPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            // The template is rebuilt on rotation, but only once the config has loaded.
            if (App.configViewModel != null && App.configViewModel.Config != null)
            {
                MainListBox.ItemTemplate = CreateDataTemplate();
            }
        }
    }
}
