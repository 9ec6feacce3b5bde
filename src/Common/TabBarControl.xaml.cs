/*
 * Shows a bottom tab bar bound to App.configViewModel's categories and turns each tab tap into
 * navigation. A tap pushes the tab index onto App.tabsPath and the category onto App.path. The
 * page is then chosen from the category's children, option type, url type, open mode or subtype. A
 * tap that opens no page calls removeLastTab, which pops both entries so the two lists stay in
 * step. Tapping the tab already at the end of tabsPath only clears the selection. The bar appears
 * only for the lowpanel layout, and once config has loaded it highlights the last recorded tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace dornedex.Common
{
    public partial class TabBarControl : UserControl
    {
        public TabBarControl()
        {
            InitializeComponent();

            // Binds the list to the global config view model and swaps in the ItemsPanelTemplate
            // stored as the List resource; the cast throws if that resource is of another type.
            TabBarListBox.DataContext = App.configViewModel;
            TabBarListBox.ItemsPanel = (ItemsPanelTemplate)this.Resources["List"];

        }

        /// <summary>
        /// Runs on every layout pass until config has loaded, then unsubscribes itself so the rest
        /// runs once. For the lowpanel layout it shows the bar and highlights the last tab in
        /// tabsPath, or no tab when that list is null or empty.
        /// </summary>
        private void TabBarListBox_LayoutUpdated(object sender, EventArgs e)
        {
            if (App.configViewModel != null && App.configViewModel.Config != null)
            {
                this.TabBarListBox.LayoutUpdated -= new EventHandler(this.TabBarListBox_LayoutUpdated);
                if (App.configViewModel.Layout.Equals("lowpanel"))
                {
                    this.TabBar.Visibility = System.Windows.Visibility.Visible;
                    if (App.tabsPath != null && App.tabsPath.Count > 0)
                        highlightSelectedTab(App.tabsPath.ElementAt(App.tabsPath.Count - 1));
                    else highlightSelectedTab(-1);
                } 
            }
        }

        /// <summary>
        /// Shows exactly one of the five background elements, or none for -1. Values 0 to 3 pick
        /// their own element; any other value, such as 4, 7 or -2, shows item4bg.
        /// </summary>
        private void highlightSelectedTab(int index) 
        {
            switch (index)
            {
                case -1:
                    {
                        item0bg.Visibility = System.Windows.Visibility.Collapsed;
                        item1bg.Visibility = System.Windows.Visibility.Collapsed;
                        item2bg.Visibility = System.Windows.Visibility.Collapsed;
                        item3bg.Visibility = System.Windows.Visibility.Collapsed;
                        item4bg.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    }
                case 0:
                    {
                        item0bg.Visibility = System.Windows.Visibility.Visible;
                        item1bg.Visibility = System.Windows.Visibility.Collapsed;
                        item2bg.Visibility = System.Windows.Visibility.Collapsed;
                        item3bg.Visibility = System.Windows.Visibility.Collapsed;
                        item4bg.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    }
                case 1:
                    {
                        item0bg.Visibility = System.Windows.Visibility.Collapsed;
                        item1bg.Visibility = System.Windows.Visibility.Visible;
                        item2bg.Visibility = System.Windows.Visibility.Collapsed;
                        item3bg.Visibility = System.Windows.Visibility.Collapsed;
                        item4bg.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    }
                case 2:
                    {
                        item0bg.Visibility = System.Windows.Visibility.Collapsed;
                        item1bg.Visibility = System.Windows.Visibility.Collapsed;
                        item2bg.Visibility = System.Windows.Visibility.Visible;
                        item3bg.Visibility = System.Windows.Visibility.Collapsed;
                        item4bg.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    }
                case 3:
                    {
                        item0bg.Visibility = System.Windows.Visibility.Collapsed;
                        item1bg.Visibility = System.Windows.Visibility.Collapsed;
                        item2bg.Visibility = System.Windows.Visibility.Collapsed;
                        item3bg.Visibility = System.Windows.Visibility.Visible;
                        item4bg.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    }
                default:
                    {
                        item0bg.Visibility = System.Windows.Visibility.Collapsed;
                        item1bg.Visibility = System.Windows.Visibility.Collapsed;
                        item2bg.Visibility = System.Windows.Visibility.Collapsed;
                        item3bg.Visibility = System.Windows.Visibility.Collapsed;
                        item4bg.Visibility = System.Windows.Visibility.Visible;
                        break;
                    }
            }
        }

        private void TabBarListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex to -1 further down raises this handler again; returning here
            // keeps that second call from doing anything.
            if ((sender as ListBox).SelectedIndex == -1)
                return;

            // Tapping the tab already at the end of tabsPath only clears the selection, so no
            // duplicate entry is pushed and no page opens again.
            if (App.tabsPath.Count > 0 && App.tabsPath.ElementAt(App.tabsPath.Count - 1) == (sender as ListBox).SelectedIndex)
            {
                (sender as ListBox).SelectedIndex = -1;
            }
            else {
                App.xmlFeedViewModel = null;
                // add
                App.tabsPath.Add((sender as ListBox).SelectedIndex);
                // SelectedIndex indexes Categories directly, so the list's items must follow the
                // order of Categories. Pushing the tab and the category together keeps tabsPath
                // and path the same length, and each branch below that opens nothing pops both.
                Categoria selectedItem = App.configViewModel.Categories[(sender as ListBox).SelectedIndex];
                App.path.Add(selectedItem);
                 
                    // A disabled page opens nothing, so it leaves the paths as they were.
                    if (selectedItem.pageoption != null && selectedItem.pageoption.disabled == 1)
                    {
                        removeLastTab();
                    }
                    else if ((selectedItem.child != null && selectedItem.child.Length > 0) || selectedItem.option.type == null)
                    {
                        // go to the element page
                        (Application.Current.RootVisual as PhoneApplicationFrame).Navigate(new Uri("/SubCategoriesPage.xaml?time=" + DateTime.Now, UriKind.Relative));
                    }
                    else
                    {
                        // Reached only when the category has no children and a non-null option
                        // type. For xml, the image url type opens a gallery page (the details page
                        // for the slider layout), audio opens streaming, feeds are downloaded
                        // first, and other url types open the XML feed pages, with slider again
                        // choosing the details page. A null url type opens nothing.
                        if (selectedItem.option.type.Equals("xml"))
                        {
                            if (selectedItem.option.urltype != null)
                            {
                                if (selectedItem.option.urltype.Equals("image"))
                                {
                                    if (selectedItem.layout != null && selectedItem.layout.Equals("slider"))
                                        (Application.Current.RootVisual as PhoneApplicationFrame).Navigate(new Uri("/GalleryDetailsPage.xaml?time=" + DateTime.Now, UriKind.Relative));
                                    else
                                        (Application.Current.RootVisual as PhoneApplicationFrame).Navigate(new Uri("/GalleryPage.xaml?time=" + DateTime.Now, UriKind.Relative));
                                }
                                else if (selectedItem.option.urltype.Equals("audio"))
                                    (Application.Current.RootVisual as PhoneApplicationFrame).Navigate(new Uri("/StreamingPage.xaml?time=" + DateTime.Now, UriKind.Relative));
                                else if (selectedItem.option.urltype.Equals("feeds"))
                                {
                                    // Shows an indeterminate progress bar while the feed
                                    // downloads; the paths stay pushed during the wait, while the
                                    // selection is cleared at once.
                                    progressBar1.IsIndeterminate = true;
                                    progressBar1.Visibility = Visibility.Visible;

                                    Action act = () =>
                                    {
                                        // Posts the work through the Dispatcher, so the progress
                                        // bar and the navigation are changed on the UI thread
                                        // whichever thread runs the callback.
                                        this.Dispatcher.BeginInvoke(() =>
                                        {
                                            progressBar1.IsIndeterminate = false;
                                            progressBar1.Visibility = Visibility.Collapsed;
                                            (Application.Current.RootVisual as PhoneApplicationFrame).Navigate(new Uri("/SubCategoriesPage.xaml?time=" + DateTime.Now, UriKind.Relative));
                                        });
                                    };

                                    // Navigation to the sub-category page happens only when
                                    // DownloadFeed invokes act.
                                    XMLFeed.DownloadFeed(null, act, selectedItem.option.url, selectedItem.option.pid, selectedItem);
                                } 
                                else
                                {
                                    if (selectedItem.layout != null && selectedItem.layout.Equals("slider"))
                                        (Application.Current.RootVisual as PhoneApplicationFrame).Navigate(new Uri("/XMLFeedsDetailsPage.xaml?time=" + DateTime.Now, UriKind.Relative));
                                    else
                                        (Application.Current.RootVisual as PhoneApplicationFrame).Navigate(new Uri("/XMLFeedsPage.xaml?time=" + DateTime.Now, UriKind.Relative));
                                }
                            }
                            else removeLastTab();
                        }
                        else if (selectedItem.option.type.Equals("text"))
                        {
                            (Application.Current.RootVisual as PhoneApplicationFrame).Navigate(new Uri("/WebPage.xaml?type=text&time=" + DateTime.Now, UriKind.Relative));
                        }
                        else if (selectedItem.option.type.Equals("site"))
                        {
                            if (selectedItem.option.open != null)
                            {
                                // Outside links open in the phone's browser, except on the first
                                // tab, which always opens the in-app web page.
                                if (selectedItem.option.open.Equals("outside") && TabBarListBox.SelectedIndex != 0)
                                {
                                    WebBrowserTask webTask = new WebBrowserTask();
                                    webTask.URL = selectedItem.option.CompleteUrl;
                                    webTask.Show();
                                    // No page opened, so the same tab can be tapped again.
                                    removeLastTab();
                                }
                                else
                                    (Application.Current.RootVisual as PhoneApplicationFrame).Navigate(new Uri("/WebPage.xaml?type=site&time=" + DateTime.Now, UriKind.Relative));
                            }
                            else removeLastTab();
                        }
                        else if (selectedItem.option.type.Equals("special"))
                        {
                            // Only the contact subtype has a page; any other subtype, or none,
                            // pops the pushed entries.
                            if (selectedItem.option.subtype != null)
                            {
                                if (selectedItem.option.subtype.Equals("contact"))
                                    (Application.Current.RootVisual as PhoneApplicationFrame).Navigate(new Uri("/ContactsPage.xaml?time=" + DateTime.Now, UriKind.Relative));
                                else removeLastTab();
                            }
                            else removeLastTab();
                        }
                        else removeLastTab();
                    }
                
                (sender as ListBox).SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Takes back the tab and category recorded for a tap that opened no page.
        /// </summary>
        private void removeLastTab()
        {
            // Each caller runs right after an Add to both lists, so both hold at least one entry
            // here.
            App.tabsPath.RemoveAt(App.tabsPath.Count - 1);
            App.path.RemoveAt(App.path.Count - 1);
        }
    }
}
