/*
 * Holds the visual style settings for the app, read from JSON: alpha values, colors, fonts and
 * image references for the background, category and feed text, header, secondary header and
 * footer. Every member is a string, so colors and alpha values stay as raw text and this class
 * parses, checks and picks among nothing; it only carries the values. Members are grouped by
 * prefix: bg and bg2, cat_desc, cat_img and cat_title, feed_desc and feed_title, footer, header
 * and header2.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Runtime.Serialization;

namespace dornedex
{
    /// <summary>
    /// With [DataContract], only members marked [DataMember] are read or written, and each JSON key
    /// must match the property name exactly, including case and underscores.
    /// </summary>
    [DataContract]
    public class Stile 
    {
        /// <summary>
        /// A key missing from the JSON leaves its property null, so any member here can be null
        /// after reading.
        /// </summary>
        [DataMember]
        public string bg2_alpha { get; set; }
        [DataMember]
        public string bg2_bgcolor { get; set; }
        /// <summary>
        /// Background images come in portrait, landscape and ipad variants, for both the bg and bg2
        /// groups.
        /// </summary>
        [DataMember]
        public string bg2_menu_portrait_bgimg { get; set; }
        [DataMember]
        public string bg2_menu_landscape_bgimg { get; set; }
        [DataMember]
        public string bg2_menu_ipad_bgimg { get; set; }
        [DataMember]
        public string bg_alpha { get; set; }
        [DataMember]
        public string bg_bgcolor { get; set; }
        [DataMember]
        public string bg_menu_portrait_bgimg { get; set; }
        [DataMember]
        public string bg_menu_landscape_bgimg { get; set; }
        [DataMember]
        public string bg_menu_ipad_bgimg { get; set; }
        [DataMember]
        public string cat_desc_alpha { get; set; }
        [DataMember]
        public string cat_desc_color { get; set; }
        [DataMember]
        public string cat_desc_font { get; set; }
        /// <summary>
        /// Each text group keeps a plain font string and a separate _font_windows string beside it;
        /// both are read as they are.
        /// </summary>
        [DataMember]
        public string cat_desc_font_windows { get; set; }
        [DataMember]
        public string cat_img_alpha { get; set; }
        [DataMember]
        public string cat_img_bgimg { get; set; }
        [DataMember]
        public string cat_title_alpha { get; set; }
        [DataMember]
        public string cat_title_color { get; set; }
        [DataMember]
        public string cat_title_font { get; set; }
        [DataMember]
        public string cat_title_font_windows { get; set; }
        /// <summary>
        /// defaultimg and moreimg carry no group prefix and map to JSON keys with the same bare
        /// names.
        /// </summary>
        [DataMember]
        public string defaultimg { get; set; }
        [DataMember]
        public string feed_desc_alpha { get; set; }
        [DataMember]
        public string feed_desc_font { get; set; }
        [DataMember]
        public string feed_desc_font_windows { get; set; }
        [DataMember]
        public string feed_desc_color { get; set; }
        [DataMember]
        public string feed_title_alpha { get; set; }
        [DataMember]
        public string feed_title_font { get; set; }
        [DataMember]
        public string feed_title_font_windows { get; set; }
        [DataMember]
        public string feed_title_color { get; set; }
        [DataMember]
        public string footer_alpha { get; set; }
        /// <summary>
        /// The footer holds a background image plus separate images for next, previous and share.
        /// </summary>
        [DataMember]
        public string footer_bgimg { get; set; }
        [DataMember]
        public string footer_next_img { get; set; }
        [DataMember]
        public string footer_prev_img { get; set; }
        [DataMember]
        public string footer_share_img { get; set; }
        [DataMember]
        public string header2_alpha { get; set; }
        [DataMember]
        public string header2_back_img { get; set; }
        [DataMember]
        public string header2_option_img { get; set; }
        /// <summary>
        /// header_update_img and header_credits_img keep the header_ prefix although they sit among
        /// the header2 members; their JSON keys use that prefix.
        /// </summary>
        [DataMember]
        public string header_update_img { get; set; }
        [DataMember]
        public string header_credits_img { get; set; }
        [DataMember]
        public string header2_bgcolor { get; set; }
        /// <summary>
        /// Header images come in width variants 320, 480, 704, 768 and 1024, for both header and
        /// header2, beside the portrait and landscape forms.
        /// </summary>
        [DataMember]
        public string header2_320_bgimg { get; set; }
        [DataMember]
        public string header2_480_bgimg { get; set; }
        [DataMember]
        public string header2_704_bgimg { get; set; }
        [DataMember]
        public string header2_768_bgimg { get; set; }
        [DataMember]
        public string header2_1024_bgimg { get; set; }
        [DataMember]
        public string header2_bgimg_portrait_bgimg { get; set; }
        /// <summary>
        /// header2 has separate color and image members for landscape and portrait, besides the
        /// general header2_bgcolor.
        /// </summary>
        [DataMember]
        public string header2_landscape_bgcolor { get; set; }
        [DataMember]
        public string header2_landscape_bgimg { get; set; }
        [DataMember]
        public string header2_portrait_bgcolor { get; set; }
        [DataMember]
        public string header2_portrait_bgimg { get; set; }
        [DataMember]
        public string header2_title_alpha { get; set; }
        [DataMember]
        public string header2_title_color { get; set; }
        [DataMember]
        public string header2_title_font { get; set; }
        [DataMember]
        public string header2_title_font_windows { get; set; }
        [DataMember]
        public string header_alpha { get; set; }
        [DataMember]
        public string header_bgcolor { get; set; }
        [DataMember]
        public string header_320_bgimg { get; set; }
        [DataMember]
        public string header_480_bgimg { get; set; }
        [DataMember]
        public string header_704_bgimg { get; set; }
        [DataMember]
        public string header_768_bgimg { get; set; }
        [DataMember]
        public string header_1024_bgimg { get; set; }
        /// <summary>
        /// header_bgimgbg2_alpha is one key as named, kept apart from bg2_alpha and header_alpha.
        /// </summary>
        [DataMember]
        public string header_bgimgbg2_alpha { get; set; }
        [DataMember]
        public string header_color { get; set; }
        [DataMember]
        public string header_title_alpha { get; set; }
        [DataMember]
        public string moreimg { get; set; }
    }
}
