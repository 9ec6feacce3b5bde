/*
 * Holds the type, url, width and height of a banner as plain data marked with DataMember
 * attributes. The four-argument constructor fills every property at once, and the empty one leaves
 * the defaults.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using Microsoft.Phone.Controls;

namespace dornedex
{
    public class Banner
    {
        [DataMember]
        public string type { get; set; }
        [DataMember]
        public string url { get; set; }
        [DataMember]
        public int width { get; set; }
        [DataMember]
        public int height { get; set; }

        public Banner()
        {
        }
        public Banner(string type, string url, int width, int height)
        {
            this.type = type;
            this.url = url;
            this.width = width;
            this.height = height;
        }
    }
}
