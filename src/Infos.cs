/*
 * Plain data holder with three string members, type, css and header, each marked as a data member.
 * It has a parameterless constructor and one that sets all three members.
 */
using System.Runtime.Serialization;

namespace dornedex
{
    public class Infos
    {
        private string _type;
        [DataMember]
        public string type
        {
            get { return _type; }
            set { _type = value; }
        }

        private string _css;
        [DataMember]
        public string css
        {
            get { return _css; }
            set { _css = value; }
        }

        private string _header;
        [DataMember]
        public string header
        {
            get { return _header; }
            set { _header = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Infos() { }

        public Infos(string type, string css, string header)
        {
            this.type = type;
            this.css = css;
            this.header = header;
        }
    }
}
