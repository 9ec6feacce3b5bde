/*
 * Shows the top-level menu once the downloaded configuration is available, styles the header,
 * background and list from it, and sends each tapped category to a page chosen by its option type.
 * The constructor clears App.path and App.tabsPath and opens the push channel or attaches to an
 * existing one. A one-shot LayoutUpdated handler then builds the item template through
 * CreateFontStyle and CreateDataTemplate. Selecting a category appends it to App.path before
 * navigating, and each new channel URI is posted to App.pushURL by pushRegister.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Notification;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System.Diagnostics;
using System.Text;
using System.Reflection;
using System.Json;
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;
using System.Windows.Resources;
using System.IO;
using System.Xml;
using System.Windows.Threading;
using System.ComponentModel;
using System.Globalization;
using dornedex.Common;
using System.Windows.Markup;
using System.IO.IsolatedStorage;

namespace dornedex
{
	public partial class MainPage : PhoneApplicationPage
	{
		/// <summary>
		/// Defaults for the look of category titles and descriptions, overwritten by
		/// CreateFontStyle with whatever the configuration supplies.
		/// </summary>
		String cat_title_color = "#FF000000";
		String cat_desc_color = "#FF000000";		
		
		String cat_title_alpha = "1.0";
		String cat_desc_alpha = "1.0";
		
		String cat_title_font_weight = "normal";
		String cat_title_font_style = "normal";
		String cat_title_font_size = "21";
		String cat_title_font_family = "Segoe WP";
		
		String cat_desc_font_weight = "normal";
		String cat_desc_font_style = "normal";
		String cat_desc_font_size = "15";
		String cat_desc_font_family = "Segoe WP";
		
		/// <summary>
		/// Integer point sizes that are handed to the template builders, derived from the size
		/// strings above.
		/// </summary>
		int cat_title_font_size2 = 21;
		int cat_desc_font_size2 = 15;
		
		/// <summary>
		/// Posts this device's push channel URI to App.pushURL together with App.deviceuid, the
		/// manifest Title and the assembly version. The response body is read but never used, and a
		/// WebException, on opening the request or on the response, is only written to the debug
		/// output.
		/// </summary>
		void pushRegister(String url)
		{
			HttpWebRequest webRequest = WebRequest.Create(App.pushURL) as HttpWebRequest;
			webRequest.Method = "POST";
			webRequest.ContentType = "application/x-www-form-urlencoded";
		
			webRequest.BeginGetRequestStream(ar =>
			 {
				 Stream requestStream;
				 try
				 {
					 requestStream = webRequest.EndGetRequestStream(ar);
				 }
				 catch (WebException e)
				 {
					 Debug.WriteLine(e.Message);
					 return;
				 }
			
				 AssemblyName assemblyName = new AssemblyName(Assembly.GetExecutingAssembly().FullName);
				 
				 // The app name is the Title attribute of the App element in the package manifest,
				 // read through XmlXapResolver so the relative path resolves inside the installed
				 // package.
				 string filePath = "WMAppManifest.xml";
				 string rootElement = "App";
				 XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
				 xmlReaderSettings.XmlResolver = new XmlXapResolver();
				 using (XmlReader xmlReader = XmlReader.Create(filePath, xmlReaderSettings))
				{
					 xmlReader.ReadToDescendant(rootElement);
				
				    // Each value is URL-encoded, giving a form body such as
				    // deviceuid=...&appname=My+App&url=...&version=1.0.0.0.
				    String dataString = "deviceuid=" + HttpUtility.UrlEncode(App.deviceuid) +
				   					    "&appname=" +  HttpUtility.UrlEncode(xmlReader.GetAttribute("Title")) +
				   					    "&url=" +  HttpUtility.UrlEncode(url) +
				   					    "&version=" +  HttpUtility.UrlEncode(assemblyName.Version.ToString());
				   					    				
					byte[] dataBytes = Encoding.UTF8.GetBytes(dataString);
					 
					// Write the data to the Request Stream
					 requestStream.Write(dataBytes, 0, dataBytes.Length);
					 // The request stream is closed before BeginGetResponse, so the body is
					 // complete when the response is requested.
					 requestStream.Close();
				     webRequest.BeginGetResponse(new AsyncCallback((ar2) =>
					{
						try
						{
						HttpWebResponse response = (HttpWebResponse)webRequest.EndGetResponse(ar2);
						Stream dataStream = response.GetResponseStream();
						
						StreamReader reader = new StreamReader(dataStream);
						reader.ReadToEnd();
						reader.Close();
						response.Close();
					
						}
						catch(WebException e)
						{
							Debug.WriteLine(e.Message);
						}
					}), webRequest);
				}
			 }, webRequest
			);
		}
		
		
		/// <summary>
		/// Merges the downloaded style over the defaults declared above. The *_font_windows strings
		/// are split on single spaces into four fields: style, weight, size and family. For
		/// example, "italic bold 18px Arial" gives style italic, weight bold, size 18 and family
		/// Arial. A string of fewer than four fields is ignored. A size with no "px", such as medium,
		/// keeps the default, and the family is the rest of the string, spaces included.
		/// </summary>
		void CreateFontStyle()
		{
			if (App.configViewModel.Styles.style.cat_title_color != null) cat_title_color = App.configViewModel.Styles.style.cat_title_color;

			if (App.configViewModel.Styles.style.cat_title_alpha != null) cat_title_alpha = App.configViewModel.Styles.style.cat_title_alpha;

			if (App.configViewModel.Styles.style.cat_desc_color != null) cat_desc_color = App.configViewModel.Styles.style.cat_desc_color;

			if (App.configViewModel.Styles.style.cat_desc_alpha != null) cat_desc_alpha = App.configViewModel.Styles.style.cat_desc_alpha;

			
			if (App.configViewModel.Styles.style.cat_title_font_windows != null && App.configViewModel.Styles.style.cat_title_font_windows.Split(' ').Length >= 4) {
				String[] arr = App.configViewModel.Styles.style.cat_title_font_windows.Split(new char[] { ' ' }, 4);
				cat_title_font_style = arr[0];
				cat_title_font_weight = arr[1];
				cat_title_font_family = arr[3];
				int index = arr[2].IndexOf("px");
				if (index >= 0) cat_title_font_size = arr[2].Remove(index, 2);
			}
			// Any style other than "normal" becomes "italic" and any weight other than "normal"
			// becomes "bold", so values such as "oblique" or "600" collapse to those two.
			if (!cat_title_font_style.Equals("normal")) cat_title_font_style = "italic";
			if (!cat_title_font_weight.Equals("normal")) cat_title_font_weight = "bold";
			
			// The size is parsed with the invariant culture, so "18.5" reads the same under every
			// device locale, then scaled by App.fontMultiplier and truncated. With a multiplier of
			// 1.2, 21 gives 25.2 and then 25.
			cat_title_font_size2 = (int)(Double.Parse(cat_title_font_size, CultureInfo.InvariantCulture) * App.fontMultiplier);
			
			if (App.configViewModel.Styles.style.cat_desc_font_windows != null && App.configViewModel.Styles.style.cat_desc_font_windows.Split(' ').Length >= 4) {
				String[] arr = App.configViewModel.Styles.style.cat_desc_font_windows.Split(new char[] { ' ' }, 4);
				cat_desc_font_style = arr[0];
				cat_desc_font_weight = arr[1];
				cat_desc_font_family = arr[3];
				int index = arr[2].IndexOf("px");
				if (index >= 0) cat_desc_font_size = arr[2].Remove(index, 2);
			}
			if (!cat_desc_font_style.Equals("normal")) cat_desc_font_style = "italic";
			if (!cat_desc_font_weight.Equals("normal")) cat_desc_font_weight = "bold";
			
			cat_desc_font_size2 = (int)(Double.Parse(cat_desc_font_size, CultureInfo.InvariantCulture) * App.fontMultiplier);
		}
		
		DataTemplate CreateDataTemplate()
		{
			// Style values are refreshed first because every template builder below receives them
			// as arguments.
			CreateFontStyle();
			
			String data;
			
			// Layout must be non-null here, since Equals is called on it. Names other than the
			// five checked, such as "list" or "lowpanel", fall through to the list template.
			if (App.configViewModel.Layout.Equals("grid")) 
				data = App.CreateGridDataTemplate(MainListBox, cat_title_alpha, cat_title_color, cat_title_font_weight, cat_title_font_style, cat_title_font_size2, cat_title_font_family, 
				                                  cat_desc_alpha, cat_desc_color, cat_desc_font_weight, cat_desc_font_style, cat_desc_font_size2, cat_desc_font_family);
			else if (App.configViewModel.Layout.Equals("grid3")) 
				data = App.CreateGrid3DataTemplate(MainListBox, cat_title_alpha, cat_title_color, cat_title_font_weight, cat_title_font_style, cat_title_font_size2, cat_title_font_family, 
				                                   cat_desc_alpha, cat_desc_color, cat_desc_font_weight, cat_desc_font_style, cat_desc_font_size2, cat_desc_font_family);
			else if (App.configViewModel.Layout.Equals("grid4")) 
				data = App.CreateGrid4DataTemplate(MainListBox, cat_title_alpha, cat_title_color, cat_title_font_weight, cat_title_font_style, cat_title_font_size2, cat_title_font_family, 
				                                   cat_desc_alpha, cat_desc_color, cat_desc_font_weight, cat_desc_font_style, cat_desc_font_size2, cat_desc_font_family);			
			else if (App.configViewModel.Layout.Equals("lowpanel4")) 
				data = App.CreateLowpanel4DataTemplate(MainListBox, cat_title_alpha, cat_title_color, cat_title_font_weight, cat_title_font_style, cat_title_font_size2, cat_title_font_family, 
				                                   cat_desc_alpha, cat_desc_color, cat_desc_font_weight, cat_desc_font_style, cat_desc_font_size2, cat_desc_font_family);
			else if (App.configViewModel.Layout.Equals("lowpanel5")) 
				data = App.CreateLowpanel5DataTemplate(MainListBox, cat_title_alpha, cat_title_color, cat_title_font_weight, cat_title_font_style, cat_title_font_size2, cat_title_font_family, 
				                                   cat_desc_alpha, cat_desc_color, cat_desc_font_weight, cat_desc_font_style, cat_desc_font_size2, cat_desc_font_family);
			else 
				data = App.CreateListDataTemplate(MainListBox, cat_title_alpha, cat_title_color, cat_title_font_weight, cat_title_font_style, cat_title_font_size2, cat_title_font_family, 
				                                  cat_desc_alpha, cat_desc_color, cat_desc_font_weight, cat_desc_font_style, cat_desc_font_size2, cat_desc_font_family, true);
			
			// Each builder returns XAML text, which XamlReader turns into a live DataTemplate.
			return (DataTemplate) System.Windows.Markup.XamlReader.Load(data);
		}
				

		public MainPage()
		{
			InitializeComponent();
			
			MainListBox.ItemsPanel = (ItemsPanelTemplate)Resources["List"];
			MainListBox.DataContext = App.configViewModel;
			// New lists here mean the category path and the tab path start empty each time this
			// page is constructed.
			App.path = new List<Categoria>();
			App.tabsPath = new List<int>();
			// LayoutUpdated is used to wait for the configuration, which the handler checks for
			// null before doing any setup.
			this.LayoutUpdated += new EventHandler(MainPage_LayoutUpdated);

			// Check to see if the network is available
			if (NetworkInterface.GetIsNetworkAvailable()) {
				// Without a network none of this runs, so no push handlers are attached for this
				// page.
				HttpNotificationChannel pushChannel;
                string channelName = "DorneDexChannel";
				// An existing channel with this name only needs its handlers attached again. A
				// missing one is created and opened, and only then do its URI events arrive.
				pushChannel = HttpNotificationChannel.Find(channelName);
				if (pushChannel == null) {
					pushChannel = new HttpNotificationChannel(channelName);
					pushChannel.ChannelUriUpdated += new EventHandler<NotificationChannelUriEventArgs>(PushChannel_ChannelUriUpdated);
					pushChannel.ErrorOccurred += new EventHandler<NotificationChannelErrorEventArgs>(PushChannel_ErrorOccurred);
					// Register for this notification only if you need to receive the notifications while your application is running.
					pushChannel.ShellToastNotificationReceived += new EventHandler<NotificationEventArgs>(PushChannel_ShellToastNotificationReceived);
					pushChannel.Open();
					// Bind this new channel to Toast events.
					pushChannel.BindToShellToast();
				}
				else
				{
					pushChannel.ChannelUriUpdated += new EventHandler<NotificationChannelUriEventArgs>(PushChannel_ChannelUriUpdated);
					pushChannel.ErrorOccurred += new EventHandler<NotificationChannelErrorEventArgs>(PushChannel_ErrorOccurred);
					// Register for this notification only if you need to receive the notifications while your application is running.
					pushChannel.ShellToastNotificationReceived += new EventHandler<NotificationEventArgs>(PushChannel_ShellToastNotificationReceived);
				}
				
			}						
		}
	
		void MainPage_LayoutUpdated(object sender, EventArgs e)
		{
			// LayoutUpdated fires after every layout pass. The handler removes itself as soon as
			// Config is present, so the setup below runs once. Removing it with a new delegate
			// works because delegates over the same method and target compare equal.
			if ((App.configViewModel != null) && (App.configViewModel.Config != null))
			{
				this.LayoutUpdated -= new EventHandler(MainPage_LayoutUpdated);
				
				progressBar1.IsIndeterminate = false;
				progressBar1.Visibility = Visibility.Collapsed;
				
				App.setSupportedOrientations(this);

				// The "lowpanel" layout hides the list, clears the page style and selects the
				// first tab if the tab bar has any items.
				if (App.configViewModel.Layout.Equals("lowpanel")) {
					MainListBox.Visibility = Visibility.Collapsed;
					this.Style = null;
					if (TabBarControl.TabBarListBox.Items.Count > 0) TabBarControl.TabBarListBox.SelectedIndex = 0;
				}
				
				// The first item template is built here. Later rebuilds happen in
				// PhoneApplicationPage_OrientationChanged.
				MainListBox.ItemTemplate = CreateDataTemplate();
				
				if ((App.configViewModel.LayoutOption != null) && (App.configViewModel.LayoutOption.banner != null) && (App.configViewModel.LayoutOption.banner.url != null))	
					BannerImage.Source = Helper.getImage(App.configViewModel.LayoutOption.banner.url);
				
				InfoButton.Source = Helper.getImage(App.configViewModel.Styles.style.header_credits_img);
				InfoText.Text = App.configViewModel.Config.info;
				
				Brush brush;
				if (App.configViewModel.Styles.style.header_bgcolor != null) 
				{
					brush = App.GetBrushFromHexString(App.configViewModel.Styles.style.header_bgcolor);
					// The alpha string is parsed with the invariant culture into the brush's
					// Opacity, so "0.5" gives half opacity.
					if (App.configViewModel.Styles.style.header_alpha != null) brush.Opacity = double.Parse(App.configViewModel.Styles.style.header_alpha, CultureInfo.InvariantCulture);
					TitlePanel.Background = brush;
				}
				
				if (App.configViewModel.Styles.style.header_320_bgimg != null)
				{
					TitlePanelBorder.Background = new ImageBrush() 
					{
						ImageSource = Helper.getImage( App.configViewModel.Styles.style.header_320_bgimg)
					};
				}
				
				if (App.configViewModel.Styles.style.bg_bgcolor != null) {
					brush = App.GetBrushFromHexString(App.configViewModel.Styles.style.bg_bgcolor);
					if (App.configViewModel.Styles.style.bg_alpha != null) brush.Opacity = double.Parse(App.configViewModel.Styles.style.bg_alpha, CultureInfo.InvariantCulture);
					ContentPanel.Background = brush;
				}
				
				if (App.configViewModel.Styles.style.bg_menu_portrait_bgimg != null)
				{
					BackgroundPanel.Background = new ImageBrush() 
					{
						ImageSource = Helper.getImage(App.configViewModel.Styles.style.bg_menu_portrait_bgimg)
					};
				}
			}
		}
		
		private void MainListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			
			// Setting SelectedIndex back to -1 at the end raises this event again, and this return
			// ignores that second call.
			if (MainListBox.SelectedIndex == -1)
				return;

			// The selected index is used directly as an index into Categories, so the list items
			// must stay in the same order as that collection.
			Categoria selected = App.configViewModel.Categories[MainListBox.SelectedIndex];
			
			// Entries with neither an option nor children (none or an empty array) are inert, and
			// disabled entries are ignored too.
			if ((selected.option == null) && ((selected.child == null) || (selected.child.Length == 0))) return;
		
			if ((selected.pageoption != null) && (selected.pageoption.disabled == 1)) 
				return;
			// The entry is added before navigating, so code that reads the last entry of App.path
			// sees this category, as MenuMultiColumnPanel does off the main page.
			App.path.Add(selected);
			
			// A category with children always opens the subcategory page. Otherwise the earlier
			// return means option is non-null, so option.type can be read without a null
			// reference, and a null type also opens the subcategory page.
			if (((selected.child != null) && (selected.child.Length>0)) || (selected.option.type == null))
			{
				this.NavigationService.Navigate(new Uri("/SubCategoriesPage.xaml",
					UriKind.Relative));
			} else 		
			if (selected.option.type.Equals("xml")) {
				if (selected.option.urltype != null) {
					if (selected.option.urltype.Equals("image")) {
						// An image option opens the details page when the layout is "slider" and
						// the gallery otherwise. The same rule picks between the two XML feed
						// pages below.
						if ((selected.layout != null) && (selected.layout.Equals("slider")))
							this.NavigationService.Navigate(new Uri("/GalleryDetailsPage.xaml",
							                                        UriKind.Relative));
						else
							this.NavigationService.Navigate(new Uri("/GalleryPage.xaml",
						                                        UriKind.Relative));
					} else
					if (selected.option.urltype.Equals("audio")) {
						this.NavigationService.Navigate(new Uri("/StreamingPage.xaml",
						                                        UriKind.Relative));
					} else
					if (selected.option.urltype.Equals("feeds")) {
						progressBar1.IsIndeterminate = true;
						progressBar1.Visibility = Visibility.Visible;
						
						// The callback posts its work to the Dispatcher, so hiding the progress
						// bar and navigating happen on the UI thread whatever thread invokes it.
						Action completed = () => {
							Dispatcher.BeginInvoke(() => {
								progressBar1.IsIndeterminate = false;
								progressBar1.Visibility = Visibility.Collapsed;
								this.NavigationService.Navigate(new Uri("/SubCategoriesPage.xaml",UriKind.Relative));
							});
						};
						
						// The selection is cleared at the end of this method straight away, while
						// the download is still running. Navigation waits for the callback.
						XMLFeed.DownloadFeed(null,completed,selected.option.url, selected.option.pid, selected);
						
					} else {
							if ((selected.layout != null) && (selected.layout.Equals("slider")))
								this.NavigationService.Navigate(new Uri("/XMLFeedsDetailsPage.xaml",
							                                         UriKind.Relative));
							else
								this.NavigationService.Navigate(new Uri("/XMLFeedsPage.xaml",
						                                         UriKind.Relative));
					}
				} else App.path.RemoveAt(App.path.Count - 1);
			} else if (selected.option.type.Equals("text")) {
				// The query string tells WebPage.xaml which kind of content to show: "text" here
				// and "site" below.
				this.NavigationService.Navigate(new Uri("/WebPage.xaml?type=text",
						                                         UriKind.Relative));
			} else if (selected.option.type.Equals("site")) {
				// Sites marked "outside" open in the system browser. Everything else loads inside
				// WebPage.xaml. A tap that opens no page takes its App.path entry back.
				if (selected.option.open != null) {
					if (selected.option.open.Equals("outside")) {
						WebBrowserTask webBrowserTask = new WebBrowserTask();
						
						// CompleteUrl, not url, is what the system browser receives.
						webBrowserTask.URL = selected.option.CompleteUrl;
						webBrowserTask.Show();	
						App.path.RemoveAt(App.path.Count - 1);
					} else {
						this.NavigationService.Navigate(new Uri("/WebPage.xaml?type=site",
						                                         UriKind.Relative));
					}
				} else App.path.RemoveAt(App.path.Count - 1);
			} else if (selected.option.type.Equals("special")) {
				if (selected.option.subtype != null) {
					// Only the "contact" subtype is handled. Any other subtype, a null subtype or
					// an unknown option type opens nothing and drops the path entry.
					if (selected.option.subtype.Equals("contact")) {
						this.NavigationService.Navigate(new Uri("/ContactsPage.xaml",
						                                         UriKind.Relative));
					} else App.path.RemoveAt(App.path.Count - 1);
				} else App.path.RemoveAt(App.path.Count - 1);
			} else App.path.RemoveAt(App.path.Count - 1);
			// Clearing the selection lets the same category be tapped again later.
			MainListBox.SelectedIndex = -1;
		}
		
		void PushChannel_ChannelUriUpdated(object sender, NotificationChannelUriEventArgs e)
		{
			// The new URI from the event args is passed to pushRegister through the page's
			// Dispatcher, and every later URI update is posted again the same way.
			Dispatcher.BeginInvoke(() =>
			 {
					pushRegister(e.ChannelUri.ToString());
			});
		}
		void PushChannel_ErrorOccurred(object sender, NotificationChannelErrorEventArgs e)
		{
			Dispatcher.BeginInvoke(() => 
			{
				// MessageBox has to be shown on the UI thread, which is why this handler and the
				// toast handler both go through the Dispatcher.
				MessageBox.Show(String.Format("A push notification {0} error occurred.  {1} ({2}) {3}",
					e.ErrorType, e.Message, e.ErrorCode, e.ErrorAdditionalData));
			});
		}
		
		void PushChannel_ShellToastNotificationReceived(object sender, NotificationEventArgs e)
		{
			StringBuilder message = new StringBuilder();

			// Every value in the toast payload goes on its own line, in the order the keys are
			// enumerated. The keys themselves are not shown.
			foreach (string key in e.Collection.Keys)
			{
				message.AppendFormat("{0}\n", e.Collection[key]);
			}
			
			Dispatcher.BeginInvoke(() => 
			{
				MessageBox.Show(message.ToString());
			});
		}

		protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
		{
			// While the info panel is open, the back key only closes it and cancels leaving the
			// page. Otherwise back behaves normally.
			if (InfoPanel.Visibility == Visibility.Visible) {
				InfoPanel.Visibility = Visibility.Collapsed;
				e.Cancel = true;
			}
		}
		
		private void Info_Click(object sender, EventArgs e)
		{
			if (InfoPanel.Visibility == Visibility.Visible) InfoPanel.Visibility = Visibility.Collapsed;
			else InfoPanel.Visibility = Visibility.Visible;
		}
		
		private void PhoneApplicationPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
		{
			// The guard matches the one in MainPage_LayoutUpdated, so no template is built before
			// the configuration has loaded. After that, each orientation change rebuilds the
			// template and reloads the style values.
			if ((App.configViewModel != null) && (App.configViewModel.Config != null))
					MainListBox.ItemTemplate = CreateDataTemplate();
		}
	}
}
