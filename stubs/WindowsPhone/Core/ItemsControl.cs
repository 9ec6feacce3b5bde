// Stand-in for Silverlight's ItemsControl, ItemsPresenter, Selector, ListBox/ListBoxItem and SelectionChangedEventArgs (Windows Phone 8 SDK): items from ItemsSource (or Items) through ItemTemplate into the ItemsPanel, with selection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    public sealed class ItemCollection : IList<object>, IList
    {
        private readonly List<object> _own = new List<object>();
        private readonly ItemsControl _owner;

        internal ItemCollection(ItemsControl owner) { _owner = owner; }

        private IEnumerable Source { get { return _owner.ItemsSource; } }

        internal List<object> Snapshot()
        {
            var s = Source;
            if (s == null) return new List<object>(_own);
            var l = new List<object>();
            foreach (var o in s) l.Add(o);
            return l;
        }

        private void Writable() { if (Source != null) throw new InvalidOperationException("Operation not supported while ItemsSource is in use."); }

        public int Count
        {
            get
            {
                var s = Source;
                if (s == null) return _own.Count;
                if (s is ICollection c) return c.Count;
                int n = 0; foreach (var o in s) n++; return n;
            }
        }

        public object this[int index]
        {
            get
            {
                var s = Source;
                if (s == null) return _own[index];
                if (s is IList l) return l[index];
                return Snapshot()[index];
            }
            set { Writable(); _own[index] = value; _owner.ItemsChangedInternal(); }
        }

        public bool IsReadOnly { get { return Source != null; } }
        public void Add(object item) { Writable(); _own.Add(item); _owner.ItemsChangedInternal(); }
        public void Clear() { Writable(); _own.Clear(); _owner.ItemsChangedInternal(); }
        public bool Contains(object item) { return IndexOf(item) >= 0; }
        public void CopyTo(object[] array, int arrayIndex) { Snapshot().CopyTo(array, arrayIndex); }
        public IEnumerator<object> GetEnumerator() { return Snapshot().GetEnumerator(); }
        public int IndexOf(object item) { return Snapshot().IndexOf(item); }
        public void Insert(int index, object item) { Writable(); _own.Insert(index, item); _owner.ItemsChangedInternal(); }
        public bool Remove(object item) { Writable(); bool r = _own.Remove(item); if (r) _owner.ItemsChangedInternal(); return r; }
        public void RemoveAt(int index) { Writable(); _own.RemoveAt(index); _owner.ItemsChangedInternal(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        int IList.Add(object value) { Add(value); return Count - 1; }
        void IList.Remove(object value) { Remove(value); }
        bool IList.IsFixedSize { get { return false; } }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)Snapshot()).CopyTo(array, index); }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return _own; } }
    }

    /// <summary>Holds the items panel of the ItemsControl it belongs to.</summary>
    public sealed class ItemsPresenter : FrameworkElement
    {
        private Panel _panel;

        internal Panel Panel
        {
            get { return _panel; }
            set { var old = _panel; _panel = null; DetachChild(old); _panel = value; AttachChild(value); }
        }

        internal override int VisualChildrenCount { get { return _panel == null ? 0 : 1; } }
        internal override UIElement GetVisualChild(int index) { if (_panel == null || index != 0) throw new ArgumentOutOfRangeException("index"); return _panel; }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Reg<ItemsControl, IEnumerable>("ItemsSource", null, (d, e) => ((ItemsControl)d).OnItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Reg<ItemsControl, DataTemplate>("ItemTemplate", null, (d, e) => ((ItemsControl)d).Invalidate(false));
        public static readonly DependencyProperty ItemsPanelProperty = DependencyProperty.Reg<ItemsControl, ItemsPanelTemplate>("ItemsPanel", null, (d, e) => ((ItemsControl)d).Invalidate(true));

        private readonly ItemCollection _items;
        private UIElement _root;
        internal ItemsPresenter Presenter;
        private bool _panelDirty = true, _itemsDirty = true;
        private readonly List<UIElement> _containers = new List<UIElement>();

        public ItemsControl() { _items = new ItemCollection(this); }

        public ItemCollection Items { get { return _items; } }
        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public DataTemplate ItemTemplate { get { return (DataTemplate)GetValue(ItemTemplateProperty); } set { SetValue(ItemTemplateProperty, value); } }
        public ItemsPanelTemplate ItemsPanel { get { return (ItemsPanelTemplate)GetValue(ItemsPanelProperty); } set { SetValue(ItemsPanelProperty, value); } }

        /// <summary>
        /// Setting ItemsSource while Items holds entries is accepted here, and those entries are
        /// just hidden until ItemsSource is cleared; Silverlight instead throws
        /// InvalidOperationException, because Items must be empty before ItemsSource is used.
        /// </summary>
        private void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged o) o.CollectionChanged -= OnSourceCollectionChanged;
            if (newValue is INotifyCollectionChanged n) n.CollectionChanged += OnSourceCollectionChanged;
            OnItemsSourceReplaced();
            ItemsChangedInternal();
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A change raised from another thread is queued onto the UI thread in this stub,
            // whereas Silverlight throws UnauthorizedAccessException (invalid cross-thread access)
            // when a bound collection changes off the UI thread.
            if (System.Windows.Threading.Dispatcher.Current.CheckAccess()) ItemsChangedInternal();
            else System.Windows.Threading.Dispatcher.Current.BeginInvoke(ItemsChangedInternal);
        }

        internal virtual void OnItemsSourceReplaced() { }

        internal void ItemsChangedInternal()
        {
            Invalidate(false);
            // Every change is reported here as a Reset, and all containers are rebuilt on the next
            // EnsureItems; Silverlight passes the real Add, Remove or Replace arguments to
            // OnItemsChanged and updates containers item by item.
            OnItemsChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e) { }

        private void Invalidate(bool panel)
        {
            if (panel) _panelDirty = true;
            _itemsDirty = true;
            LayoutManager.Invalidate();
        }

        // ---- containers ----
        protected virtual bool IsItemItsOwnContainerOverride(object item) { return item is UIElement; }
        /// <summary>
        /// The default container here is a ContentControl, whereas Silverlight's ItemsControl
        /// returns a ContentPresenter.
        /// </summary>
        protected virtual DependencyObject GetContainerForItemOverride() { return new ContentControl(); }

        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var cc = element as ContentControl;
            if (cc == null || ReferenceEquals(cc, item)) return;
            cc.DataContext = item;
            cc.ContentTemplate = ItemTemplate;
            cc.Content = item;
        }

        /// <summary>The template's root: ItemsPresenter for a plain ItemsControl.</summary>
        internal virtual UIElement BuildTemplateRoot(ItemsPresenter presenter) { return presenter; }
        internal virtual Panel DefaultPanel() { return new StackPanel(); }
        internal virtual void OnContainersGenerated() { }

        internal IList<UIElement> Containers { get { return _containers; } }

        internal int IndexOfContainer(UIElement c) { return _containers.IndexOf(c); }

        /// <summary>Builds the template (root, presenter, panel) and the item containers if out of date.</summary>
        internal void EnsureItems()
        {
            if (_root == null)
            {
                Presenter = new ItemsPresenter();
                _root = BuildTemplateRoot(Presenter);
                AttachChild(_root);
            }
            if (_panelDirty)
            {
                _panelDirty = false;
                Panel p = null;
                var t = ItemsPanel;
                if (t != null) p = t.LoadContent() as Panel;
                if (p == null) p = DefaultPanel();
                if (Presenter.Panel != null) Presenter.Panel.Children.Clear();
                Presenter.Panel = p;
                _itemsDirty = true;
            }
            if (!_itemsDirty) return;
            _itemsDirty = false;
            var panel = Presenter.Panel;
            panel.Children.Clear();
            _containers.Clear();
            foreach (var item in _items.Snapshot())
            {
                UIElement c;
                if (IsItemItsOwnContainerOverride(item)) c = (UIElement)item;
                else
                {
                    c = (UIElement)GetContainerForItemOverride();
                    PrepareContainerForItemOverride(c, item);
                }
                _containers.Add(c);
                panel.Children.Add(c);
            }
            OnContainersGenerated();
        }

        internal override void EnsureVisualsForQuery() { EnsureItems(); }

        internal override int VisualChildrenCount { get { return _root == null ? 0 : 1; } }
        internal override UIElement GetVisualChild(int index) { if (_root == null || index != 0) throw new ArgumentOutOfRangeException("index"); return _root; }

        protected override Size MeasureOverride(Size availableSize)
        {
            EnsureItems();
            return base.MeasureOverride(availableSize);
        }

        public static ItemsControl GetItemsOwner(DependencyObject element)
        {
            var p = element as Panel;
            var pres = p == null ? null : p._visualParent as ItemsPresenter;
            for (UIElement e = pres; e != null; e = e._visualParent)
                if (e is ItemsControl ic && ic.Presenter == pres) return ic;
            return null;
        }

        public static ItemsControl ItemsControlFromItemContainer(DependencyObject container)
        {
            var c = container as UIElement;
            return c == null ? null : GetItemsOwner(c._visualParent);
        }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// This stub carries no AddedItems or RemovedItems, and has no constructor that takes them;
        /// Silverlight's SelectionChangedEventArgs reports both lists.
        /// </summary>
        public SelectionChangedEventArgs() { }
    }

    public class ListBox : Selector
    {
        protected override bool IsItemItsOwnContainerOverride(object item) { return item is ListBoxItem; }
        protected override DependencyObject GetContainerForItemOverride() { return new ListBoxItem(); }

        /// <summary>
        /// ListBox keeps the StackPanel from DefaultPanel in this stub, whereas Silverlight's
        /// ListBox defaults to a VirtualizingStackPanel.
        /// </summary>
        internal override UIElement BuildTemplateRoot(ItemsPresenter presenter)
        {
            return new ScrollViewer { SettingsOwner = this, Content = presenter };
        }
    }

    public class ListBoxItem : ContentControl
    {
        /// <summary>
        /// IsSelected has no change callback here, so setting it on an item does not change the
        /// ListBox selection; selection only flows from the selector to its items through
        /// MarkContainers. In Silverlight, setting ListBoxItem.IsSelected selects or deselects that
        /// item in its ListBox.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Reg<ListBoxItem, bool>("IsSelected", false, layout: false);
    }
}

namespace System.Windows.Controls.Primitives
{
    public abstract class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Reg<Selector, int>("SelectedIndex", -1, (d, e) => ((Selector)d).Selection.OnIndexChanged((int)e.OldValue, (int)e.NewValue), layout: false);
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Reg<Selector, object>("SelectedItem", null, (d, e) => ((Selector)d).Selection.OnItemChanged(e.NewValue), layout: false);

        internal readonly SelectionLogic Selection;

        protected Selector() { Selection = new SelectionLogic(this, SelectedIndexProperty, SelectedItemProperty, RaiseSelectionChanged); }

        public int SelectedIndex { get { return (int)GetValue(SelectedIndexProperty); } set { SetValue(SelectedIndexProperty, value); } }
        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }

        public event SelectionChangedEventHandler SelectionChanged;

        private void RaiseSelectionChanged(SelectionChangedEventArgs e) { OnSelectionChanged(e); }
        protected virtual void OnSelectionChanged(SelectionChangedEventArgs e) { SelectionChanged?.Invoke(this, e); }

        internal override void OnItemsSourceReplaced() { Selection.OnSourceReplaced(); }
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e) { Selection.OnItemsChanged(); }
        internal override void OnContainersGenerated() { Selection.MarkContainers(); }
    }

    /// <summary>SelectedIndex/SelectedItem bookkeeping shared by Selector and the phone's Pivot.</summary>
    internal sealed class SelectionLogic
    {
        private readonly ItemsControl _owner;
        private readonly DependencyProperty _indexDp, _itemDp;
        private readonly Action<SelectionChangedEventArgs> _raise;
        private bool _syncing;
        private int _pending = -1;

        internal SelectionLogic(ItemsControl owner, DependencyProperty indexDp, DependencyProperty itemDp, Action<SelectionChangedEventArgs> raise)
        {
            _owner = owner; _indexDp = indexDp; _itemDp = itemDp; _raise = raise;
        }

        private int Index { get { return (int)_owner.GetValue(_indexDp); } }

        internal void OnIndexChanged(int oldIndex, int newIndex)
        {
            if (_syncing) return;
            int count = _owner.Items.Count;
            if (newIndex < -1 || newIndex >= count)
            {
                // not (yet) a valid item: keep it for when the items arrive
                _pending = newIndex;
                Set(_indexDp, oldIndex);
                return;
            }
            _pending = -1;
            object oldItem = _owner.GetValue(_itemDp);
            object newItem = newIndex < 0 ? null : _owner.Items[newIndex];
            Set(_itemDp, newItem);
            Changed(oldIndex, oldItem, newIndex, newItem);
        }

        internal void OnItemChanged(object item)
        {
            if (_syncing) return;
            int idx = item == null ? -1 : _owner.Items.IndexOf(item);
            int old = Index;
            object oldItem = old >= 0 && old < _owner.Items.Count ? _owner.Items[old] : null;
            if (item != null && idx < 0) { Set(_itemDp, oldItem); return; }
            Set(_indexDp, idx);
            Changed(old, oldItem, idx, item);
        }

        private void Changed(int oldIndex, object oldItem, int newIndex, object newItem)
        {
            MarkContainers();
            if (oldIndex == newIndex && ReferenceEquals(oldItem, newItem)) return;
            _raise(new SelectionChangedEventArgs());
        }

        private void Set(DependencyProperty dp, object v)
        {
            _syncing = true;
            try { _owner.SetValueInternal(dp, v); }
            finally { _syncing = false; }
        }

        internal void OnSourceReplaced()
        {
            int old = Index;
            if (old < 0) return;
            object oldItem = _owner.GetValue(_itemDp);
            Set(_indexDp, -1);
            Set(_itemDp, null);
            Changed(old, oldItem, -1, null);
        }

        internal void OnItemsChanged()
        {
            int count = _owner.Items.Count;
            if (_pending >= 0 && _pending < count)
            {
                int p = _pending;
                _pending = -1;
                _owner.SetValue(_indexDp, p);
                return;
            }
            int i = Index;
            if (i >= count)
            {
                object oldItem = _owner.GetValue(_itemDp);
                Set(_indexDp, -1); Set(_itemDp, null);
                Changed(i, oldItem, -1, null);
            }
            else if (i >= 0 && !ReferenceEquals(_owner.Items[i], _owner.GetValue(_itemDp)))
                Set(_itemDp, _owner.Items[i]);
        }

        internal void MarkContainers()
        {
            int i = Index;
            var cs = _owner.Containers;
            for (int k = 0; k < cs.Count; k++)
            {
                if (cs[k] is ListBoxItem lbi) lbi.SetValueInternal(ListBoxItem.IsSelectedProperty, k == i);
                if (cs[k] is Microsoft.Phone.Controls.PivotItem pi) pi.SetValueInternal(UIElement.VisibilityProperty, k == i || (i < 0 && k == 0) ? Visibility.Visible : Visibility.Collapsed);
            }
        }
    }
}
