// Stand-in for Silverlight's Style/Setter, ResourceDictionary, FrameworkTemplate/DataTemplate/ItemsPanelTemplate and Markup.ContentPropertyAttribute (Windows Phone 8 SDK).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Markup;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }
}

namespace System.Windows
{
    public abstract class SetterBase : DependencyObject { }

    public sealed class Setter : SetterBase
    {
        public Setter() { }
        public Setter(DependencyProperty property, object value) { Property = property; Value = value; }
        public DependencyProperty Property { get; set; }
        public object Value { get; set; }
    }

    /// <summary>Plain list usable from XAML (non-generic IList) and from code (IList&lt;T&gt;).</summary>
    public class PresentationFrameworkCollection<T> : IList<T>, IList
    {
        internal readonly List<T> List = new List<T>();

        protected virtual void OnAdded(T item) { }
        protected virtual void OnRemoved(T item) { }

        public T this[int index]
        {
            get { return List[index]; }
            set { var old = List[index]; List[index] = value; OnRemoved(old); OnAdded(value); }
        }
        public int Count { get { return List.Count; } }
        public bool IsReadOnly { get { return false; } }
        public void Add(T item) { List.Add(item); OnAdded(item); }
        public void Clear() { var old = List.ToArray(); List.Clear(); foreach (var o in old) OnRemoved(o); }
        public bool Contains(T item) { return List.Contains(item); }
        public void CopyTo(T[] array, int arrayIndex) { List.CopyTo(array, arrayIndex); }
        public IEnumerator<T> GetEnumerator() { return List.GetEnumerator(); }
        public int IndexOf(T item) { return List.IndexOf(item); }
        public void Insert(int index, T item) { List.Insert(index, item); OnAdded(item); }
        public bool Remove(T item) { if (!List.Remove(item)) return false; OnRemoved(item); return true; }
        public void RemoveAt(int index) { var o = List[index]; List.RemoveAt(index); OnRemoved(o); }
        IEnumerator IEnumerable.GetEnumerator() { return List.GetEnumerator(); }
        int IList.Add(object value) { Add((T)value); return List.Count - 1; }
        bool IList.Contains(object value) { return value is T t && Contains(t); }
        int IList.IndexOf(object value) { return value is T t ? IndexOf(t) : -1; }
        void IList.Insert(int index, object value) { Insert(index, (T)value); }
        void IList.Remove(object value) { if (value is T t) Remove(t); }
        object IList.this[int index] { get { return this[index]; } set { this[index] = (T)value; } }
        bool IList.IsFixedSize { get { return false; } }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)List).CopyTo(array, index); }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return List; } }
    }

    public sealed class SetterBaseCollection : PresentationFrameworkCollection<SetterBase> { }

    /// <summary>
    /// Never seals, so Setters, TargetType and BasedOn can still be changed after the style is in
    /// use, unlike Silverlight, which seals a style once it is applied and then throws on any
    /// change.
    /// </summary>
    [ContentProperty("Setters")]
    public sealed class Style : DependencyObject
    {
        public Style() { Setters = new SetterBaseCollection(); }
        public Style(Type targetType) : this() { TargetType = targetType; }
        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }
        public SetterBaseCollection Setters { get; private set; }

        internal static bool TryGet(Style s, DependencyProperty dp, out object value)
        {
            for (; s != null; s = s.BasedOn)
            {
                for (int i = s.Setters.Count - 1; i >= 0; i--)
                {
                    var st = s.Setters[i] as Setter;
                    if (st != null && st.Property == dp) { value = st.Value; return true; }
                }
            }
            value = null;
            return false;
        }

        internal static void CollectProperties(Style s, HashSet<DependencyProperty> into)
        {
            for (; s != null; s = s.BasedOn)
                foreach (var sb in s.Setters)
                    if (sb is Setter st && st.Property != null) into.Add(st.Property);
        }
    }

    public class ResourceDictionary : DependencyObject, IDictionary<object, object>, IDictionary
    {
        private readonly Dictionary<object, object> _d = new Dictionary<object, object>();
        private List<ResourceDictionary> _merged;

        public Uri Source { get; set; }
        public IList<ResourceDictionary> MergedDictionaries { get { return _merged ?? (_merged = new List<ResourceDictionary>()); } }

        public object this[object key]
        {
            get
            {
                object v;
                return TryGetValue(key, out v) ? v : null;
            }
            set { _d[key] = value; }
        }

        public bool TryGetValue(object key, out object value)
        {
            if (_d.TryGetValue(key, out value)) return true;
            if (_merged != null)
                for (int i = _merged.Count - 1; i >= 0; i--)
                    if (_merged[i].TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }

        public bool Contains(object key) { object v; return TryGetValue(key, out v); }
        public bool ContainsKey(object key) { return Contains(key); }
        public void Add(object key, object value) { _d.Add(key, value); }
        public bool Remove(object key) { return _d.Remove(key); }
        public void Clear() { _d.Clear(); }
        public int Count { get { return _d.Count; } }
        public ICollection<object> Keys { get { return _d.Keys; } }
        public ICollection<object> Values { get { return _d.Values; } }
        public bool IsReadOnly { get { return false; } }
        public void Add(KeyValuePair<object, object> item) { _d.Add(item.Key, item.Value); }
        public bool Contains(KeyValuePair<object, object> item) { return ((ICollection<KeyValuePair<object, object>>)_d).Contains(item); }
        public void CopyTo(KeyValuePair<object, object>[] array, int arrayIndex) { ((ICollection<KeyValuePair<object, object>>)_d).CopyTo(array, arrayIndex); }
        public bool Remove(KeyValuePair<object, object> item) { return _d.Remove(item.Key); }
        public IEnumerator<KeyValuePair<object, object>> GetEnumerator() { return _d.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return _d.GetEnumerator(); }
        IDictionaryEnumerator IDictionary.GetEnumerator() { return _d.GetEnumerator(); }
        void IDictionary.Remove(object key) { _d.Remove(key); }
        ICollection IDictionary.Keys { get { return _d.Keys; } }
        ICollection IDictionary.Values { get { return _d.Values; } }
        bool IDictionary.IsFixedSize { get { return false; } }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)_d).CopyTo(array, index); }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return _d; } }
    }

    public abstract class FrameworkTemplate : DependencyObject
    {
        /// <summary>The template's inner content as a standalone XAML string (set by the XAML loader).</summary>
        internal string XamlText;
        /// <summary>Whatever the XAML loader needs to resolve StaticResource later.</summary>
        internal object ResourceScope;

        /// <summary>Same as LoadContent in Silverlight; content is created by the XAML loader.</summary>
        public DependencyObject LoadContent()
        {
            if (XamlText == null) return null;
            return XamlLoader.LoadTemplateContent(this);
        }
    }

    public class DataTemplate : FrameworkTemplate
    {
        public DataTemplate() { }
    }

}

namespace System.Windows.Controls
{
    public sealed class ItemsPanelTemplate : FrameworkTemplate
    {
        public ItemsPanelTemplate() { }
    }
}
