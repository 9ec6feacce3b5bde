using System;
using System.Windows.Controls;

namespace dornedex.Common
{
    public partial class VideoPlayerControl : UserControl
    {
        public VideoPlayerControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Plays the item's content address; a relative address is taken from App.baseURL, as
        /// XMLItem.ContentImage does.
        /// </summary>
        public void PlayVideo(XMLItem item)
        {
            mediaElement.Source = new Uri(item.content.StartsWith("http") ? item.content : App.baseURL + item.content, UriKind.Absolute);
            mediaElement.Play();
        }
    }
}
