/*
 * Holds name, value and type entries as ValueViewModel objects in an observable collection, filled
 * from an array of Valore.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;

namespace dornedex.ViewModels
{
    public class ContactViewModel
    {

        public ObservableCollection<ValueViewModel> Contacts { get; private set; }

        public ContactViewModel()
        {            
            Contacts = new ObservableCollection<ValueViewModel> ();
        }

        /// <summary>
        /// Appends one entry per element without clearing, so calling it twice lists each value
        /// twice; a null array throws in the foreach.
        /// </summary>
        public void LoadValues(Valore[] val)
        {
            foreach (Valore v in val)
            {
                Contacts.Add(
                   new ValueViewModel 
                   {
                       Name = v.name,
                       Value = v.value,
                       Type = v.type
                   });
            }
        }
    }


    public class ValueViewModel
    {
        private string _value;

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private string _type;

        public string Type
        {
            // Returns an image path, not the stored type: type "phone" gives App.baseURL +
            // "images/default/category/phone.png".
            get { return dornedex.App.baseURL+"images/default/category/"+_type+".png"; }
            set { _type = value;  }
        }

    }
}
