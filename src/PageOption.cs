/*
 * Carries a category page's disabled flag as serializable data; TabBarControl treats a value of 1
 * as disabled and opens no page for it.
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
    public class PageOption
    {
        [DataMember]
        public int disabled { get; set; }

        public PageOption()
        {
        }
        public PageOption(int disabled)
        {
            this.disabled = disabled;
        }
    }
}
