/*
 * Turns a JSON string into a T by encoding it as UTF-16 bytes in a memory stream and reading it
 * with DataContractJsonSerializer; a result that can't be cast to T yields default(T).
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Runtime.Serialization.Json;

namespace dornedex
{
    public class JSONHelper
    {
        public static T Deserialize<T>(string json)
        {
            try
            {
                 // T needs a public parameterless constructor, and this instance only supplies the
                 // runtime type; exceptions other than an invalid cast propagate.
                 T obj = Activator.CreateInstance<T>();
                 MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(json));
                 DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
                 obj = (T)serializer.ReadObject(ms);
                 ms.Close();
                 ms.Dispose();
                 return obj;   
            }catch(InvalidCastException ex)
            {
                return default(T);
            }
        }
    }
}
