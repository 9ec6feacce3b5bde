/*
 * Holds a Windows Phone app's shared state as static members: service addresses built from one
 * base address and an app id, the device id, the last known location, the config and feed view
 * models, and the navigation paths. Most static helpers build DataTemplate XAML strings whose
 * widths come from getColumnWidthForLayout and isPortrait, so they read the current frame
 * orientation and can only run once the root frame is the RootVisual. Launching creates the config
 * view model, reads the device id and starts a location watcher whose events are passed to the UI
 * thread to update latitude and longitude. Deactivated saves the paths and view models into the
 * phone state dictionary, and Activated reads them back. The constructor creates the root frame,
 * but it is shown only after its first navigation.
 */
using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;
using dornedex.ViewModels;
using System.Device.Location;
using System.Windows.Controls;
using System.Collections.Generic;

namespace dornedex
{
    public partial class App : Application
    {
        /// <summary>
        /// Base address of the site; it holds the same value as baseURL and is not used to build
        /// any of the addresses below.
        /// </summary>
        public static string siteURL = "http://www.mobileplatform.example/";
        /// <summary>
        /// Static field initializers run in textual order, so each composed address below is built
        /// once from the values above it; changing baseURL or appID at run time later does not
        /// update advURL, getFeedURL, getJsonURL, jsonURL or pushURL.
        /// </summary>
        public static string baseURL = "http://www.mobileplatform.example/";
        public static string appID = "YOUR_APP_ID";
        public static string advPath = "ad/getAd/";
        /// <summary>
        /// Composed as base address, then the ad path, then the app id, with no separator added, so
        /// advPath must keep its trailing slash.
        /// </summary>
        public static string advURL = baseURL + advPath + appID;
        public static string getFeedPath = "feedconverter/get";
        /// <summary>
        /// The feed and JSON converter addresses take no app id, unlike the ad, info and push
        /// addresses.
        /// </summary>
        public static string getFeedURL = baseURL + getFeedPath;
        public static string getJsonPath = "feedconverter/getJSON";
        public static string getJsonURL = baseURL + getJsonPath;
        public static string jsonPath = "app/getInfosWindows/";
        public static string jsonURL = baseURL + jsonPath + appID;
        public static string pushPath = "push/registerWindows/";
        public static string pushURL = baseURL + pushPath + appID;
        /// <summary>
        /// Names under which the configuration JSON and its style JSON are stored; nothing in this
        /// file reads them.
        /// </summary>
        public static string jsonFileName = "json";
        public static string jsonStylesFileName = "jsonStyles";
        public static double fontMultiplier = 1.5;
        public static bool alternateRowColor = true;
        /// <summary>
        /// Not read in this file; it keeps its initial value of 0 unless other code changes it.
        /// </summary>
        public static int alternateRowColorGrid = 0;
        /// <summary>
        /// Set in Application_Launching, and again in Application_Activated when the instance is
        /// new; empty until one of them runs.
        /// </summary>
        public static string deviceuid;
        /// <summary>
        /// Both start empty and stay empty until the watcher reports its first position through
        /// MyPositionChanged, so readers must handle the empty string.
        /// </summary>
        public static string latitude = "";
        public static string longitude = "";
        /// <summary>
        /// Null until assigned elsewhere or restored from the phone state in Application_Activated.
        /// </summary>
        public static XMLFeedViewModel xmlFeedViewModel = null;
        public static int feedIndex;
        /// <summary>
        /// Instance field, not static: a new App instance after a tombstone starts with it null,
        /// which is what Application_Activated checks to decide whether to rebuild the device id
        /// and the watcher.
        /// </summary>
        private GeoCoordinateWatcher watcher;

        /// <summary>
        /// Created in Application_Launching, saved in Application_Deactivated and restored in
        /// Application_Activated; setSupportedOrientations dereferences it without a null check.
        /// </summary>
        public static ConfigViewModel configViewModel
        {
            get;
            set;
        }

        /// <summary>
        /// Null until set; saved and restored with the phone state together with path.
        /// </summary>
        public static List<int> tabsPath
        {
            get;
            set;
        }

        /// <summary>
        /// Null until set; saved under the key "path" and restored only if the stored value is a
        /// List&lt;Categoria&gt;.
        /// </summary>
        public static List<Categoria> path
        {
            get;
            set;
        }

        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public TransitionFrame RootFrame { get; private set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions.
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // Prevent the screen from turning off while under the debugger by disabling
                // the application's idle detection.
                // Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
                // and consume battery power when the user is not using the phone.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }


        /// <summary>
        /// Lets the XAML parser turn a colour string into a brush: the string is placed in a Canvas
        /// Background attribute, the markup is loaded, and the parsed brush is read back. Any value
        /// the parser accepts as a brush, such as "#FF336699" or a named colour, works; a string it
        /// cannot parse makes XamlReader.Load throw.
        /// </summary>
        public static System.Windows.Media.SolidColorBrush GetBrushFromHexString(string aarrggbb)
        {
            string xaml = "<Canvas xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" Background=\"" + aarrggbb + "\"/>";
            // The cast assumes the attribute produced a SolidColorBrush, which holds for colour
            // strings since an attribute value is converted to a solid colour brush.
            Canvas _Canvas = (Canvas)XamlReader.Load(xaml); return (System.Windows.Media.SolidColorBrush)_Canvas.Background;
        }


        /// <summary>
        /// Forces portrait only when layoutoption exists and rotate is set to false; when either is
        /// null, or rotate is true, the page's own SupportedOrientations stays unchanged.
        /// configViewModel and its Config must be set before the call.
        /// </summary>
        public static void setSupportedOrientations(PhoneApplicationPage page)
        {
            // The null checks on rotate come before the cast, so the cast to bool never meets a
            // null value.
            if (configViewModel.Config.layoutoption != null && configViewModel.Config.layoutoption.rotate != null && !(bool)configViewModel.Config.layoutoption.rotate)
                page.SupportedOrientations = SupportedPageOrientation.Portrait;
        }

        /// <summary>
        /// Maps a layout name to the pixel width of one item from the screen width divided by the
        /// number of columns: 480 in portrait and 728 in landscape. For example grid3 gives 480/3 =
        /// 160 in portrait and 728/3 = 242.67, truncated to 242, in landscape.
        /// </summary>
        public static int getColumnWidthForLayout(string layout, bool isPortrait)
        {
            // A switch on a null string falls to the default case, so null and any unknown name
            // get the full list width.
            switch (layout)
            {
                case "list":
                    return isPortrait ? 480 : 728;
                case "grid":
                    return isPortrait ? 240 : 364;
                case "grid3":
                    return isPortrait ? 160 : 242;
                case "grid4":
                    return isPortrait ? 120 : 182;
                // lowpanel4 uses the same four-column width as grid4; lowpanel5 gives 480/5 = 96
                // and 728/5 = 145.6, truncated to 145.
                case "lowpanel4":
                    return isPortrait ? 120 : 182;
                case "lowpanel5":
                    return isPortrait ? 96 : 145;
                default:
                    return isPortrait ? 480 : 728;
            }
        }

        /// <summary>
        /// Reads the orientation of the frame set as RootVisual; before
        /// CompleteInitializePhoneApplication assigns it, RootVisual is null, the "as" cast gives
        /// null and the property read throws.
        /// </summary>
        public static bool isPortrait()
        {
            PageOrientation orientation = (Application.Current.RootVisual as PhoneApplicationFrame).Orientation;
            // Only the three landscape values return false, so every other value, including the
            // portrait variants and None, counts as portrait.
            if (orientation == PageOrientation.Landscape || orientation == PageOrientation.LandscapeLeft || orientation == PageOrientation.LandscapeRight)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Returns DataTemplate XAML for a contact row that the caller must parse: an icon column
        /// bound to Type beside a title bound to Name and a text bound to Value. The style
        /// arguments are placed into the attributes unescaped, so each must already be a valid XAML
        /// value for its attribute, or parsing fails later.
        /// </summary>
        public static string CreateContactsDataTemplate(string cat_title_alpha, string cat_title_color, string cat_title_font_weight, string cat_title_font_style, int cat_title_font_size2, string cat_title_font_family, string cat_desc_alpha, string cat_desc_color, string cat_desc_font_weight, string cat_desc_font_style, int cat_desc_font_size2, string cat_desc_font_family)
        {
            // Contacts always use the single-column list width whatever the configured layout.
            int columnWidth = getColumnWidthForLayout("list", isPortrait());

            // The StackPanel width is the row width minus 144: the 132-pixel first column (a
            // 90-pixel image plus 21 on each side) plus its own 6-pixel margins, so 480 gives 336
            // in portrait.
            string dataTemplate = @"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
                    <Grid Height=""Auto"" HorizontalAlignment=""Left"" Name=""ListGrid"" VerticalAlignment=""Top"" Width=""" + columnWidth + @""" Margin=""0,6,0,6"">
                        <Grid.ColumnDefinitions>
                            <ColumnDefinition Width=""132"" />
                            <ColumnDefinition Width=""*"" />
                        </Grid.ColumnDefinitions>
                        <Image Grid.Column=""0"" HorizontalAlignment=""Center"" Margin=""21,0,21,0"" Name=""image1"" Stretch=""Fill"" VerticalAlignment=""Center"" Width=""90"" Source=""{Binding Type}"" />
                        <StackPanel Grid.Column=""1"" Width=""" + (columnWidth-144) + @""" Margin=""6,0,6,0"" VerticalAlignment=""Center"">
                            <TextBlock Margin=""0"" HorizontalAlignment=""Left"" Text=""{Binding Name}"" TextWrapping=""Wrap"" Opacity=""" + cat_title_alpha + @""" Foreground=""" + cat_title_color + @""" Style=""{StaticResource PhoneTextNormalStyle}"" FontWeight=""" + cat_title_font_weight + @""" FontStyle=""" + cat_title_font_style + @""" FontSize=""" + cat_title_font_size2 + @""" FontFamily=""" + cat_title_font_family + @"""/>
                            <TextBlock Margin=""0"" HorizontalAlignment=""Left"" Text=""{Binding Value}"" TextWrapping=""Wrap"" Opacity=""" + cat_desc_alpha + @""" Foreground=""" + cat_desc_color + @""" Style=""{StaticResource PhoneTextNormalStyle}"" FontWeight=""" + cat_desc_font_weight + @""" FontStyle=""" + cat_desc_font_style + @""" FontSize=""" + cat_desc_font_size2 + @""" FontFamily=""" + cat_desc_font_family + @"""/>
                        </StackPanel>
                    </Grid>
                </DataTemplate>";

            return dataTemplate;
        }

        /// <summary>
        /// Builds the category row template from the same column layout as the contacts template,
        /// but binds Img, Imgsize, Nome and Descrizione. With hasLayoutOption false the row Grid
        /// gets no Background binding, so the row colour comes from whatever lies behind it.
        /// </summary>
        public static string CreateListDataTemplate(ListBox list, string cat_title_alpha, string cat_title_color, string cat_title_font_weight, string cat_title_font_style, int cat_title_font_size2, string cat_title_font_family, string cat_desc_alpha, string cat_desc_color, string cat_desc_font_weight, string cat_desc_font_style, int cat_desc_font_size2, string cat_desc_font_family, bool hasLayoutOption=true)
        {
            int columnWidth = getColumnWidthForLayout("list", isPortrait());

            // The image size comes from the bound Imgsize, but the first column stays 132 wide, so
            // an Imgsize above 90 leaves less than 21 pixels of margin on each side.
            string dataTemplate = @"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
                    <Grid " + (hasLayoutOption ? "Background=\"{Binding LayoutOption}\"" : "") + @" Height=""Auto"" HorizontalAlignment=""Left"" Name=""ListGrid"" VerticalAlignment=""Top"" Width=""" + columnWidth + @""" Margin=""0,6,0,6"">
                        <Grid.ColumnDefinitions>
                            <ColumnDefinition Width=""132"" />
                            <ColumnDefinition Width=""*"" />
                        </Grid.ColumnDefinitions>
                        <Image Grid.Column=""0"" HorizontalAlignment=""Center"" Margin=""21,0,21,0"" Name=""image1"" Stretch=""Fill"" VerticalAlignment=""Center"" Width=""{Binding Imgsize}"" Height=""{Binding Imgsize}"" Source=""{Binding Img}"" />
                        <StackPanel Grid.Column=""1"" Width=""" + (columnWidth - 144) + @""" Margin=""6,0,6,0"" VerticalAlignment=""Center"">
                            <TextBlock Margin=""0"" HorizontalAlignment=""Left"" Text=""{Binding Nome}"" TextWrapping=""Wrap"" Opacity=""" + cat_title_alpha + @""" Foreground=""" + cat_title_color + @""" Style=""{StaticResource PhoneTextNormalStyle}"" FontWeight=""" + cat_title_font_weight + @""" FontStyle=""" + cat_title_font_style + @""" FontSize=""" + cat_title_font_size2 + @""" FontFamily=""" + cat_title_font_family + @"""/>
                            <TextBlock Margin=""0"" HorizontalAlignment=""Left"" Text=""{Binding Descrizione}"" TextWrapping=""Wrap"" Opacity=""" + cat_desc_alpha + @""" Foreground=""" + cat_desc_color + @""" Style=""{StaticResource PhoneTextNormalStyle}"" FontWeight=""" + cat_desc_font_weight + @""" FontStyle=""" + cat_desc_font_style + @""" FontSize=""" + cat_desc_font_size2 + @""" FontFamily=""" + cat_desc_font_family + @"""/>
                        </StackPanel>
                    </Grid>
                </DataTemplate>";

            return dataTemplate;
        }

        /// <summary>
        /// Builds a tile for a two-column grid: a fixed 100-pixel row holding the bottom-aligned
        /// image and an auto-height row with the centred, wrapping Nome title. Only the title style
        /// arguments are placed into the markup.
        /// </summary>
        public static string CreateGridDataTemplate(ListBox list, string cat_title_alpha, string cat_title_color, string cat_title_font_weight, string cat_title_font_style, int cat_title_font_size2, string cat_title_font_family, string cat_desc_alpha, string cat_desc_color, string cat_desc_font_weight, string cat_desc_font_style, int cat_desc_font_size2, string cat_desc_font_family)
        {
            int columnWidth = getColumnWidthForLayout("grid", isPortrait());

            // The 100-pixel first row keeps images of different Imgsize aligned to one baseline,
            // because each image sits at the bottom of that row.
            string dataTemplate = @"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
                    <Grid Background=""{Binding LayoutOption}"" Height=""Auto"" HorizontalAlignment=""Center"" Name=""ListGrid"" VerticalAlignment=""Bottom"" Width=""" + columnWidth + @""" Margin=""0,6,0,6"">
                        <Grid.RowDefinitions>
                            <RowDefinition Height=""100"" />
                            <RowDefinition Height=""Auto"" />
                        </Grid.RowDefinitions>
                        <Image Grid.Row=""0"" HorizontalAlignment=""Center"" Margin=""0,0,0,0"" Name=""image1"" Stretch=""Fill"" VerticalAlignment=""Bottom"" Width=""{Binding Imgsize}"" Height=""{Binding Imgsize}"" Source=""{Binding Img}"" />
                        <TextBlock Grid.Row=""1"" TextAlignment=""Center"" Text=""{Binding Nome}"" HorizontalAlignment=""Center"" TextWrapping=""Wrap"" Opacity=""" + cat_title_alpha + @""" Foreground=""" + cat_title_color + @""" FontWeight=""" + cat_title_font_weight + @""" FontStyle=""" + cat_title_font_style + @""" FontSize=""" + cat_title_font_size2 + @""" FontFamily=""" + cat_title_font_family + @"""/>
                    </Grid>
                </DataTemplate>";
            return dataTemplate;

        }

        /// <summary>
        /// Same tile markup as CreateGridDataTemplate; only the width differs, 160 in portrait and
        /// 242 in landscape.
        /// </summary>
        public static string CreateGrid3DataTemplate(ListBox list, string cat_title_alpha, string cat_title_color, string cat_title_font_weight, string cat_title_font_style, int cat_title_font_size2, string cat_title_font_family, string cat_desc_alpha, string cat_desc_color, string cat_desc_font_weight, string cat_desc_font_style, int cat_desc_font_size2, string cat_desc_font_family)
        {
            int columnWidth = getColumnWidthForLayout("grid3", isPortrait());

            string dataTemplate = @"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
                    <Grid Background=""{Binding LayoutOption}"" Height=""Auto"" HorizontalAlignment=""Center"" Name=""ListGrid"" VerticalAlignment=""Bottom"" Width=""" + columnWidth + @""" Margin=""0,6,0,6"">
                        <Grid.RowDefinitions>
                            <RowDefinition Height=""100"" />
                            <RowDefinition Height=""Auto"" />
                        </Grid.RowDefinitions>
                        <Image Grid.Row=""0"" HorizontalAlignment=""Center"" Margin=""0,0,0,0"" Name=""image1"" Stretch=""Fill"" VerticalAlignment=""Bottom"" Width=""{Binding Imgsize}"" Height=""{Binding Imgsize}"" Source=""{Binding Img}"" />
                        <TextBlock Grid.Row=""1"" TextAlignment=""Center"" Text=""{Binding Nome}"" HorizontalAlignment=""Center"" TextWrapping=""Wrap"" Opacity=""" + cat_title_alpha + @""" Foreground=""" + cat_title_color + @""" FontWeight=""" + cat_title_font_weight + @""" FontStyle=""" + cat_title_font_style + @""" FontSize=""" + cat_title_font_size2 + @""" FontFamily=""" + cat_title_font_family + @"""/>
                    </Grid>
                </DataTemplate>";

            return dataTemplate;
        }

        /// <summary>
        /// Same tile markup again, at 120 pixels in portrait and 182 in landscape.
        /// </summary>
        public static string CreateGrid4DataTemplate(ListBox list, string cat_title_alpha, string cat_title_color, string cat_title_font_weight, string cat_title_font_style, int cat_title_font_size2, string cat_title_font_family, string cat_desc_alpha, string cat_desc_color, string cat_desc_font_weight, string cat_desc_font_style, int cat_desc_font_size2, string cat_desc_font_family)
        {
            int columnWidth = getColumnWidthForLayout("grid4", isPortrait());

            string dataTemplate = @"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
                    <Grid Background=""{Binding LayoutOption}"" Height=""Auto"" HorizontalAlignment=""Center"" Name=""ListGrid"" VerticalAlignment=""Bottom"" Width=""" + columnWidth + @""" Margin=""0,6,0,6"">
                        <Grid.RowDefinitions>
                            <RowDefinition Height=""100"" />
                            <RowDefinition Height=""Auto"" />
                        </Grid.RowDefinitions>
                        <Image Grid.Row=""0"" HorizontalAlignment=""Center"" Margin=""0,0,0,0"" Name=""image1"" Stretch=""Fill"" VerticalAlignment=""Bottom"" Width=""{Binding Imgsize}"" Height=""{Binding Imgsize}"" Source=""{Binding Img}"" />
                        <TextBlock Grid.Row=""1"" TextAlignment=""Center"" Text=""{Binding Nome}"" HorizontalAlignment=""Center"" TextWrapping=""Wrap"" Opacity=""" + cat_title_alpha + @""" Foreground=""" + cat_title_color + @""" FontWeight=""" + cat_title_font_weight + @""" FontStyle=""" + cat_title_font_style + @""" FontSize=""" + cat_title_font_size2 + @""" FontFamily=""" + cat_title_font_family + @"""/>
                    </Grid>
                </DataTemplate>";
            return dataTemplate;

        }

        /// <summary>
        /// Builds a four-tile low panel and also changes the passed ListBox, so the list must not
        /// be null and must be the one that will host the template. The title does not wrap and is
        /// held to the tile width, so a long Nome is clipped instead of widening the tile.
        /// </summary>
        public static string CreateLowpanel4DataTemplate(ListBox list, string cat_title_alpha, string cat_title_color, string cat_title_font_weight, string cat_title_font_style, int cat_title_font_size2, string cat_title_font_family, string cat_desc_alpha, string cat_desc_color, string cat_desc_font_weight, string cat_desc_font_style, int cat_desc_font_size2, string cat_desc_font_family)
        {
            int columnWidth = getColumnWidthForLayout("lowpanel4", isPortrait());

            // The bottom margin of 12 replaces the 6,6 vertical margins used by the grid tiles.
            string dataTemplate = @"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
                    <Grid Background=""{Binding LayoutOption}"" Height=""Auto"" HorizontalAlignment=""Center"" Name=""ListGrid"" VerticalAlignment=""Bottom"" Width=""" + (columnWidth) + @""" Margin=""0,0,0,12"">
                        <Grid.RowDefinitions>
                            <RowDefinition Height=""100"" />
                            <RowDefinition Height=""Auto"" />
                        </Grid.RowDefinitions>
                        <Image Grid.Row=""0"" HorizontalAlignment=""Center"" Margin=""0,0,0,0"" Name=""image1"" Stretch=""Fill"" VerticalAlignment=""Bottom"" Width=""{Binding Imgsize}"" Height=""{Binding Imgsize}"" Source=""{Binding Img}"" />
                        <TextBlock Width=""" + columnWidth + @""" MaxWidth=""" + columnWidth + @""" Grid.Row=""1"" TextAlignment=""Center"" Text=""{Binding Nome}"" HorizontalAlignment=""Center"" TextWrapping=""NoWrap"" Opacity=""" + cat_title_alpha + @""" Foreground=""" + cat_title_color + @""" FontWeight=""" + cat_title_font_weight + @""" FontStyle=""" + cat_title_font_style + @""" FontSize=""" + cat_title_font_size2 + @""" FontFamily=""" + cat_title_font_family + @"""/>
                    </Grid>
                </DataTemplate>";

            // Vertical scrolling is turned off and horizontal scrolling set to auto on the list,
            // so items run sideways; the list is then pinned to the bottom of its container.
            list.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
            list.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            list.VerticalAlignment = VerticalAlignment.Bottom;

            return dataTemplate;

        }

        /// <summary>
        /// Same as CreateLowpanel4DataTemplate at the five-tile width of 96 or 145 pixels, with the
        /// same changes to the passed ListBox.
        /// </summary>
        public static string CreateLowpanel5DataTemplate(ListBox list, string cat_title_alpha, string cat_title_color, string cat_title_font_weight, string cat_title_font_style, int cat_title_font_size2, string cat_title_font_family, string cat_desc_alpha, string cat_desc_color, string cat_desc_font_weight, string cat_desc_font_style, int cat_desc_font_size2, string cat_desc_font_family)
        {
            int columnWidth = getColumnWidthForLayout("lowpanel5", isPortrait());

            string dataTemplate = @"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
                    <Grid Background=""{Binding LayoutOption}"" Height=""Auto"" HorizontalAlignment=""Center"" Name=""ListGrid"" VerticalAlignment=""Bottom"" Width=""" + (columnWidth) + @""" Margin=""0,0,0,12"">
                        <Grid.RowDefinitions>
                            <RowDefinition Height=""100"" />
                            <RowDefinition Height=""Auto"" />
                        </Grid.RowDefinitions>
                        <Image Grid.Row=""0"" HorizontalAlignment=""Center"" Margin=""0,0,0,0"" Name=""image1"" Stretch=""Fill"" VerticalAlignment=""Bottom"" Width=""{Binding Imgsize}"" Height=""{Binding Imgsize}"" Source=""{Binding Img}"" />
                        <TextBlock Width=""" + columnWidth + @""" MaxWidth=""" + columnWidth + @""" Grid.Row=""1"" TextAlignment=""Center"" Text=""{Binding Nome}"" HorizontalAlignment=""Center"" TextWrapping=""NoWrap"" Opacity=""" + cat_title_alpha + @""" Foreground=""" + cat_title_color + @""" FontWeight=""" + cat_title_font_weight + @""" FontStyle=""" + cat_title_font_style + @""" FontSize=""" + cat_title_font_size2 + @""" FontFamily=""" + cat_title_font_family + @"""/>
                    </Grid>
                </DataTemplate>";


            list.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
            list.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            list.VerticalAlignment = VerticalAlignment.Bottom;

            return dataTemplate;

        }

        /// <summary>
        /// Builds a fixed-height feed tile for a two-column grid: a 165-pixel thumbnail with a
        /// translucent dark strip at its bottom that holds the title.
        /// </summary>
        public static string CreateGridDataTemplateFeeds()
        {
            int columnWidth = getColumnWidthForLayout("grid", isPortrait());
            // Image and caption are 12 pixels narrower than the tile (228 in portrait); with a
            // 25-pixel line height and a 75-pixel maximum height, the title shows at most three
            // lines.
            string dataTemplate = @"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
                    <Grid Background=""{Binding LayoutOption}"" Height=""170"" HorizontalAlignment=""Center"" Name=""ListGrid"" VerticalAlignment=""Center"" Width=""" + columnWidth + @""" Margin=""0,6,0,6"">
                        <Image HorizontalAlignment=""Center"" Margin=""0,0,0,0"" Name=""image1"" Stretch=""Fill"" Width=""" + (columnWidth-12) + @""" Height=""165"" VerticalAlignment=""Bottom"" Source=""{Binding Thumb}"" />
                        <StackPanel Width=""" + (columnWidth-12) + @""" HorizontalAlignment=""Center"" VerticalAlignment=""Bottom"" Margin=""0,0,0,0"" Background=""#94000000"">
                            <TextBlock LineStackingStrategy=""BlockLineHeight"" LineHeight=""25"" MaxHeight=""75"" Text=""{Binding title}"" TextAlignment=""Center"" TextWrapping=""Wrap"" Style=""{StaticResource PhoneTextNormalStyle}"" FontSize=""25""/>
                        </StackPanel>
                    </Grid>
                </DataTemplate>";

            return dataTemplate;
        }

        /// <summary>
        /// Builds a feed row template; showImg selects between a thumbnail row and a text-only row,
        /// and both bind title and description with the given styles.
        /// </summary>
        public static string CreateListDataTemplateFeeds(bool showImg, string feed_title_alpha, string feed_title_color, string feed_title_font_weight, string feed_title_font_style, int feed_title_font_size2, string feed_title_font_family, string feed_desc_alpha, string feed_desc_color, string feed_desc_font_weight, string feed_desc_font_style, int feed_desc_font_size2, string feed_desc_font_family)
        {
            int columnWidth = getColumnWidthForLayout("list", isPortrait());
            string dataTemplate;
            // With an image, the first column is 116 wide (a 104-pixel thumbnail plus 6 on each
            // side), so the text is columnWidth minus 128, which is 352 in portrait.
            if (showImg)
            {
                dataTemplate = @"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
                        <Grid Background=""{Binding LayoutOption}"" Height=""Auto"" HorizontalAlignment=""Left"" Name=""ListGrid"" VerticalAlignment=""Top"" Width=""" + columnWidth + @""" Margin=""0,6,0,6"">
                            <Grid.ColumnDefinitions>
                                <ColumnDefinition Width=""116"" />
                                <ColumnDefinition Width=""*"" />
                            </Grid.ColumnDefinitions>
                            <Image Grid.Column=""0"" HorizontalAlignment=""Center"" Margin=""6,0,6,0"" Name=""image1"" Stretch=""Fill"" VerticalAlignment=""Center"" Width=""104"" Source=""{Binding Thumb}"" />
                            <StackPanel Grid.Column=""1"" Width=""" + (columnWidth-128) + @""" Margin=""6,0,6,0"" VerticalAlignment=""Center"">
                                <TextBlock Margin=""0"" HorizontalAlignment=""Left"" Text=""{Binding title}"" TextWrapping=""Wrap"" Opacity=""" + feed_title_alpha + @""" Foreground=""" + feed_title_color + @""" Style=""{StaticResource PhoneTextNormalStyle}"" FontWeight=""" + feed_title_font_weight + @""" FontStyle=""" + feed_title_font_style + @""" FontSize=""" + feed_title_font_size2 + @""" FontFamily=""" + feed_title_font_family + @"""/>
                                <TextBlock Margin=""0"" HorizontalAlignment=""Left"" Text=""{Binding description}"" TextWrapping=""Wrap"" Opacity=""" + feed_desc_alpha + @""" Foreground=""" + feed_desc_color + @""" Style=""{StaticResource PhoneTextNormalStyle}"" FontWeight=""" + feed_desc_font_weight + @""" FontStyle=""" + feed_desc_font_style + @""" FontSize=""" + feed_desc_font_size2 + @""" FontFamily=""" + feed_desc_font_family + @"""/>
                            </StackPanel>
                        </Grid>
                    </DataTemplate>";
            }
            else
            {
                // Without an image a single column holds the text at columnWidth minus 12, which
                // is 468 in portrait.
                dataTemplate = @"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
                        <Grid Background=""{Binding LayoutOption}"" Height=""Auto"" HorizontalAlignment=""Left"" Name=""ListGrid"" VerticalAlignment=""Top"" Width=""" + columnWidth + @""" Margin=""0,6,0,6"">
                            <Grid.ColumnDefinitions>
                                <ColumnDefinition Width=""Auto"" />
                            </Grid.ColumnDefinitions>
                            <StackPanel Grid.Column=""0"" Width=""" + (columnWidth - 12) + @""" Margin=""6,0,6,0"" VerticalAlignment=""Center"">
                                <TextBlock Margin=""0"" HorizontalAlignment=""Left"" Text=""{Binding title}"" TextWrapping=""Wrap"" Opacity=""" + feed_title_alpha + @""" Foreground=""" + feed_title_color + @""" Style=""{StaticResource PhoneTextNormalStyle}"" FontWeight=""" + feed_title_font_weight + @""" FontStyle=""" + feed_title_font_style + @""" FontSize=""" + feed_title_font_size2 + @""" FontFamily=""" + feed_title_font_family + @"""/>
                                <TextBlock Margin=""0"" HorizontalAlignment=""Left"" Text=""{Binding description}"" TextWrapping=""Wrap"" Opacity=""" + feed_desc_alpha + @""" Foreground=""" + feed_desc_color + @""" Style=""{StaticResource PhoneTextNormalStyle}"" FontWeight=""" + feed_desc_font_weight + @""" FontStyle=""" + feed_desc_font_style + @""" FontSize=""" + feed_desc_font_size2 + @""" FontFamily=""" + feed_desc_font_family + @"""/>
                            </StackPanel>
                        </Grid>
                    </DataTemplate>";
            }

            return dataTemplate;

        }

        /// <summary>
        /// Same thumbnail row layout as the image variant of CreateListDataTemplateFeeds, but the
        /// text uses only PhoneTextNormalStyle, with no configured opacity, colour or font.
        /// </summary>
        public static string CreateListDataTemplateGallery()
        {
            int columnWidth = getColumnWidthForLayout("list", isPortrait());
            string dataTemplate = @"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
                    <Grid Background=""{Binding LayoutOption}"" Height=""Auto"" HorizontalAlignment=""Left"" Name=""ListGrid"" VerticalAlignment=""Top"" Width=""" + (columnWidth) + @""" Margin=""0,6,0,6"">
                        <Grid.ColumnDefinitions>
                            <ColumnDefinition Width=""116"" />
                            <ColumnDefinition Width=""*"" />
                        </Grid.ColumnDefinitions>
                        <Image Grid.Column=""0"" HorizontalAlignment=""Center"" Margin=""6,0,6,0"" Name=""image1"" Stretch=""Fill"" VerticalAlignment=""Center"" Width=""104"" Source=""{Binding Thumb}"" />
                        <StackPanel Grid.Column=""1"" Width=""" + (columnWidth - 128) + @""" Margin=""6,0,6,0"" VerticalAlignment=""Center"">
                            <TextBlock Margin=""0"" HorizontalAlignment=""Left"" Text=""{Binding title}"" TextWrapping=""Wrap"" Style=""{StaticResource PhoneTextNormalStyle}"" />
                            <TextBlock Margin=""0"" HorizontalAlignment=""Left"" Text=""{Binding description}"" TextWrapping=""Wrap"" Style=""{StaticResource PhoneTextNormalStyle}"" />
                        </StackPanel>
                    </Grid>
                </DataTemplate>";

            return dataTemplate;
        }

        /// <summary>
        /// Builds a three-column gallery cell holding only the thumbnail, inset 6 pixels on each
        /// side, so 160 - 12 = 148 pixels wide in portrait.
        /// </summary>
        public static string CreateGrid3DataTemplateGallery()
        {
            int columnWidth = getColumnWidthForLayout("grid3", isPortrait());
            string dataTemplate = @"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
                    <Grid Background=""{Binding LayoutOption}"" HorizontalAlignment=""Center"" Width=""" + columnWidth + @""" VerticalAlignment=""Center"" Margin=""0,0,0,0"">
                        <Image Margin=""6,6,6,6"" Width=""" + (columnWidth-12) + @""" HorizontalAlignment=""Center"" Stretch=""Fill"" VerticalAlignment=""Center"" Source=""{Binding Thumb}""/>
                    </Grid>
                </DataTemplate>";

            return dataTemplate;
        }

        /// <summary>
        /// This runs only on a fresh start. When the app comes back after being tombstoned,
        /// Activated runs instead, and sets up deviceuid and the location watcher itself.
        /// </summary>
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // The device id comes as a byte array and is stored as Base64 text so it can be placed
            // in strings.
            deviceuid = Convert.ToBase64String((byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId"));
            //initialize configViewModel
            configViewModel = new ConfigViewModel(null);

            watcher = new GeoCoordinateWatcher(GeoPositionAccuracy.Default);
            // MovementThreshold is in metres: the watcher raises PositionChanged only once the
            // position has moved about 20 metres.
            watcher.MovementThreshold = 20; // Use MovementThreshold to ignore noise in the signal.
            // Both handlers are attached before Start so that the first status and position events
            // are not missed.
            watcher.StatusChanged += watcher_StatusChanged;
            watcher.PositionChanged += watcher_PositionChanged;
            watcher.Start();
        }

        void watcher_StatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
        {
            // The watcher can raise events off the UI thread, so the handling is queued on the UI
            // dispatcher; the static fields are then written only on that thread.
            Deployment.Current.Dispatcher.BeginInvoke(() => MyStatusChanged(e));
        }
        void MyStatusChanged(GeoPositionStatusChangedEventArgs e)
        {
            switch (e.Status)
            {
                case GeoPositionStatus.Disabled:
                    break;
                case GeoPositionStatus.Initializing:
                    break;
                case GeoPositionStatus.NoData:
                    break;
                case GeoPositionStatus.Ready:
                    break;
            }
        }

        void watcher_PositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            // Queued to the UI thread for the same reason as the status handler, so latitude and
            // longitude change only on the UI thread.
            Deployment.Current.Dispatcher.BeginInvoke(() => MyPositionChanged(e));
        }
        void MyPositionChanged(GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            // Stored as text with exactly ten decimal places, so 45.5 becomes "45.5000000000".
            latitude = e.Position.Location.Latitude.ToString("0.0000000000");
            longitude = e.Position.Location.Longitude.ToString("0.0000000000");
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // After a tombstone this is a new App that never ran Launching: no watcher yet, and
            // deviceuid is empty again.
            if (watcher == null)
            {
                // Rebuilds the same setup as Application_Launching, apart from the config view
                // model, which is restored from the saved state below instead.
                deviceuid = Convert.ToBase64String((byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId"));
                watcher = new GeoCoordinateWatcher(GeoPositionAccuracy.Default);
                watcher.MovementThreshold = 20;
                watcher.StatusChanged += watcher_StatusChanged;
                watcher.PositionChanged += watcher_PositionChanged;
                watcher.Start();
            }

            // Each key is restored only if it is present and its value has the expected type;
            // otherwise the static keeps its current value, which after a tombstone is its initial
            // null. On a resume without a tombstone the saved objects are the ones still in
            // memory.
            if (PhoneApplicationService.Current.State.ContainsKey("path"))
            {
                // The cast uses "as", so a stored value of another type becomes null and is
                // skipped, not thrown.
                List<Categoria> path = PhoneApplicationService.Current.State["path"] as List<Categoria>;
                if (path != null)
                {
                    App.path = path;
                }
            }

            if (PhoneApplicationService.Current.State.ContainsKey("tabsPath"))
            {
                List<int> tabsPath = PhoneApplicationService.Current.State["tabsPath"] as List<int>;
                if (tabsPath != null)
                {
                    App.tabsPath = tabsPath;
                }
            }

            if (PhoneApplicationService.Current.State.ContainsKey("configViewModel"))
            {
                // This local hides the static property of the same name, so the restoring
                // assignment has to name App explicitly.
                ConfigViewModel configViewModel = PhoneApplicationService.Current.State["configViewModel"] as ConfigViewModel;
                if (configViewModel != null)
                {
                    App.configViewModel = configViewModel;
                }
            }

            if (PhoneApplicationService.Current.State.ContainsKey("xmlFeedViewModel"))
            {
                XMLFeedViewModel xmlFeedViewModel = PhoneApplicationService.Current.State["xmlFeedViewModel"] as XMLFeedViewModel;
                if (xmlFeedViewModel != null)
                {
                    App.xmlFeedViewModel = xmlFeedViewModel;
                }
            }
        }


        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // Any old entry is removed before adding, because Add throws when the key already
            // exists; this pairing has to stay for each of the four keys.
            if (PhoneApplicationService.Current.State.ContainsKey("path"))
            {
                PhoneApplicationService.Current.State.Remove("path");
            }
            // The value is stored even when it is null, and Application_Activated then skips it.
            PhoneApplicationService.Current.State.Add("path", path);

            if (PhoneApplicationService.Current.State.ContainsKey("tabsPath"))
            {
                PhoneApplicationService.Current.State.Remove("tabsPath");
            }
            PhoneApplicationService.Current.State.Add("tabsPath", tabsPath);

            if (PhoneApplicationService.Current.State.ContainsKey("configViewModel"))
            {
                PhoneApplicationService.Current.State.Remove("configViewModel");
            }
            // When the app is tombstoned, the platform serializes the State dictionary, so the
            // types stored here must be serializable by it.
            PhoneApplicationService.Current.State.Add("configViewModel", configViewModel);

            if (PhoneApplicationService.Current.State.ContainsKey("xmlFeedViewModel"))
            {
                PhoneApplicationService.Current.State.Remove("xmlFeedViewModel");
            }
            PhoneApplicationService.Current.State.Add("xmlFeedViewModel", xmlFeedViewModel);
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
            // Without a debugger attached, this handler does nothing.
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Without a debugger attached, this handler does nothing and leaves the exception
            // unhandled.
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // Returns at once on a second call, so the frame and its handlers are set up only
            // once.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new TransitionFrame();
            // The first completed navigation calls CompleteInitializePhoneApplication, which makes
            // the frame the RootVisual; isPortrait and the template builders depend on that having
            // happened.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }
        #endregion
    }
}
