/*
 * Serializable container that pairs a Stile with an array of image paths; the parameterless
 * constructor lets the data contract serializer create it, and the second constructor fills both
 * members.
 */
using System.Runtime.Serialization;

namespace dornedex
{
    [DataContract]
    public class ConfigurazioneStyles
    {
        private Stile _style;
        [DataMember]
        public Stile style
        {
            get { return _style; }
            set { _style = value; }
        }

        private string[] _images;
        [DataMember]
        public string[] images
        {
            get { return _images; }
            set { _images = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigurazioneStyles() { }

        public ConfigurazioneStyles(Stile style, string[] images)
        {
            this.style = style;
            this.images = images;
        }
    }
}
