/*
 * Takes the ID typed into textBox1 and stores it in App.appID. It builds App.advURL, App.jsonURL
 * and App.pushURL from App.baseURL, the matching path and that ID. It then creates a new
 * ConfigViewModel and navigates to MainPage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace dornedex
{
    public partial class SetID : PhoneApplicationPage
    {
        public SetID()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // When the box is empty, nothing changes: no URL or view model is replaced and no
            // navigation happens.
            if (!textBox1.Text.Equals(""))
            {
                progressBar1.IsIndeterminate = true;
                App.appID = textBox1.Text;
                App.advURL = App.baseURL + App.advPath + App.appID;
                App.jsonURL = App.baseURL + App.jsonPath + App.appID;
                App.pushURL = App.baseURL + App.pushPath + App.appID;
                App.configViewModel = new ViewModels.ConfigViewModel(null);
                (Application.Current.RootVisual as PhoneApplicationFrame).Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                progressBar1.IsIndeterminate = false;
            }
        }
    }
}
