/*
 * Holds a name, value and type, all strings, used as the entries of an Opzione's values array; the
 * three-argument constructor copies its arguments, nulls included.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Runtime.Serialization;

namespace dornedex
{
    public class Valore
    {
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string value { get; set; }
        [DataMember]
        public string type { get; set; }

        public Valore() { }

        public Valore(string name, string value, string type)
        {
            this.name = name;
            this.value = value;
            this.type = type;
        }
    }
}
