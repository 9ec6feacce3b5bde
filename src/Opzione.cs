/*
 * Holds one option described by JSON members: a type and subtype, display text, a link, an int pid
 * and an optional array of Valore entries. CompleteUrl builds the link to use: a url that already
 * starts with http, tel, sms or mailto passes through as it is, and any other url gets App.baseURL
 * in front.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Runtime.Serialization;

namespace dornedex
{
    public class Opzione
    {
        [DataMember]
        public string type { get; set; }
        [DataMember]
        public string urltype { get; set; }
        [DataMember]
        public string url { get; set; }
        public string CompleteUrl { 
            get 
            {
                if(url!=null)
                    return (url.StartsWith("http") || url.StartsWith("tel") || url.StartsWith("sms") || url.StartsWith("mailto"))?url:(App.baseURL+url);
                else
                    return null;
            }
            // Assigned values are discarded, so CompleteUrl always reflects the current url.
            set { }
        }
        [DataMember]
        public string open { get; set; }
        [DataMember]
        public string add { get; set; }
        [DataMember]
        public string txt { get; set; }
        [DataMember]
        public string subtype { get; set; }
        [DataMember]
        public Valore[] values { get; set; }
        [DataMember]
        public int pid { get; set; }
        [DataMember]
        public bool img = true;

        public Opzione() { }

        /// <summary>
        /// A null argument leaves its property at the default instead of overwriting it; open, add
        /// and pid are not set here.
        /// </summary>
        public Opzione(string type, string urltype, string url, string txt, string subtype, Valore[] values) 
        {
            if(type!=null)
                this.type = type;
            
            if(urltype!=null)
                this.urltype = urltype;
            
            if(url!=null)
                this.url = url;

            if(txt!=null)
                this.txt = txt;

            if(subtype!=null)
                this.subtype = subtype;

            if(values!=null)
                this.values = values;
        }
    }
}
