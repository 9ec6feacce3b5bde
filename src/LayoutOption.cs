/*
 * Carries per-category layout settings read from the config: background color, alpha and scheme,
 * two integer flags for hiding the title and description, an optional banner and an optional
 * rotate setting. ContactsPage uses banner.url from it, checking each level for null.
 */
using System;
using System.Runtime.Serialization;

namespace dornedex
{
    public class LayoutOption
    {
        private string _bgcolor;
        [DataMember]
        public string bgcolor
        {
            get { return _bgcolor; }
            set { _bgcolor = value; }
        }

        /// <summary>
        /// bgalpha is a double, unlike the string alpha values in the style settings that
        /// ContactsPage parses.
        /// </summary>
        private double _bgalpha;
        [DataMember]
        public double bgalpha
        {
            get { return _bgalpha; }
            set { _bgalpha = value; }
        }

        private string _bgscheme;
        [DataMember]
        public string bgscheme
        {
            get { return _bgscheme; }
            set { _bgscheme = value; }
        }

        private int _hideTitle;
        [DataMember]
        public int hideTitle
        {
            get { return _hideTitle; }
            set { _hideTitle = value; }
        }

        private int _hideDescription;
        [DataMember]
        public int hideDescription
        {
            get { return _hideDescription; }
            set { _hideDescription = value; }
        }

        private Banner _banner;
        [DataMember]
        public Banner banner
        {
            get { return _banner; }
            set { _banner = value; }
        }

        /// <summary>
        /// Nullable, so a missing value stays distinct from false; the full constructor takes a
        /// plain Boolean, so objects built through it always have a value.
        /// </summary>
        private Boolean? _rotate;
        [DataMember]
        public Boolean? rotate
        {
            get { return _rotate; }
            set { _rotate = value; }
        }

        public LayoutOption() { }

        public LayoutOption(string bgcolor, double bgalpha, string bgscheme, int hideTitle, int hideDescription, Banner banner, Boolean rotate)
        {
            this.bgcolor = bgcolor;
            this.bgalpha = bgalpha;
            this.bgscheme = bgscheme;
            this.hideTitle = hideTitle;
            this.hideDescription = hideDescription;
            this.banner = banner;
            this.rotate = rotate;
        }
    }
}
