// Stand-in for Silverlight's dependency property system (System.Windows.DependencyObject/DependencyProperty/PropertyMetadata, Windows Phone 8 SDK): local values beat style setters beat inherited values beat defaults.
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) { PropertyChangedCallback = propertyChangedCallback; }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }
        public object DefaultValue { get; set; }
        public PropertyChangedCallback PropertyChangedCallback { get; set; }
    }

    public sealed class DependencyPropertyChangedEventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty p, object oldValue, object newValue)
        {
            Property = p; OldValue = oldValue; NewValue = newValue;
        }
        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public class DependencyProperty
    {
        public static readonly object UnsetValue = new object();

        internal string Name;
        internal Type PropertyType;
        internal Type OwnerType;
        internal PropertyMetadata Metadata;
        internal bool Inherits;
        internal bool AffectsLayout = true;

        internal DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            Metadata = metadata ?? new PropertyMetadata(null);
            if (Metadata.DefaultValue == null && propertyType.IsValueType)
                Metadata.DefaultValue = Activator.CreateInstance(propertyType);
        }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty(name, propertyType, ownerType, typeMetadata);
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return new DependencyProperty(name, propertyType, ownerType, defaultMetadata);
        }

        internal static DependencyProperty Reg<TOwner, T>(string name, object defaultValue = null, PropertyChangedCallback cb = null, bool inherits = false, bool layout = true)
        {
            var p = new DependencyProperty(name, typeof(T), typeof(TOwner), new PropertyMetadata(defaultValue, cb));
            if (defaultValue == null && typeof(T).IsValueType) p.Metadata.DefaultValue = default(T);
            p.Inherits = inherits;
            p.AffectsLayout = layout;
            return p;
        }

        public override string ToString() { return OwnerType.Name + "." + Name; }
    }

    public abstract class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _local = new Dictionary<DependencyProperty, object>();
        internal Dictionary<DependencyProperty, System.Windows.Data.BindingExpression> _bindings;

        public Dispatcher Dispatcher { get { return Dispatcher.Current; } }

        public bool CheckAccess() { return Dispatcher.CheckAccess(); }

        /// <summary>Parent used for value inheritance (DataContext, fonts) and binding refresh.</summary>
        internal virtual DependencyObject InheritanceParent { get { return null; } }

        /// <summary>Style setter lookup hook (FrameworkElement).</summary>
        internal virtual bool TryGetStyleValue(DependencyProperty dp, out object value) { value = null; return false; }

        public object GetValue(DependencyProperty dp)
        {
            object v;
            if (_local.TryGetValue(dp, out v)) return v;
            if (TryGetStyleValue(dp, out v)) return v;
            if (dp.Inherits)
            {
                for (var p = InheritanceParent; p != null; p = p.InheritanceParent)
                {
                    if (p._local.TryGetValue(dp, out v)) return v;
                    if (p.TryGetStyleValue(dp, out v)) return v;
                }
            }
            return dp.Metadata.DefaultValue;
        }

        public object ReadLocalValue(DependencyProperty dp)
        {
            object v;
            return _local.TryGetValue(dp, out v) ? v : DependencyProperty.UnsetValue;
        }

        internal bool HasLocalValue(DependencyProperty dp) { return _local.ContainsKey(dp); }

        /// <summary>
        /// Neither GetValue nor SetValue checks the calling thread in this stub, whereas
        /// Silverlight throws UnauthorizedAccessException (invalid cross-thread access) when a
        /// DependencyObject is read or written from a thread other than its UI thread.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            if (value is System.Windows.Data.Binding b && !(typeof(System.Windows.Data.Binding).IsAssignableFrom(dp.PropertyType)))
            {
                System.Windows.Data.BindingOperations.SetBinding(this, dp, b);
                return;
            }
            if (_bindings != null && _bindings.Remove(dp, out var old)) old.Detach();
            SetValueInternal(dp, value);
        }

        /// <summary>
        /// This stub stores any value without checking it against dp.PropertyType, whereas
        /// Silverlight throws ArgumentException when the value is not of the property's type.
        /// </summary>
        internal void SetValueInternal(DependencyProperty dp, object value)
        {
            if (value == DependencyProperty.UnsetValue) { ClearValueInternal(dp); return; }
            object oldValue = GetValue(dp);
            _local[dp] = value;
            Changed(dp, oldValue, value);
        }

        internal void ClearValueInternal(DependencyProperty dp)
        {
            if (!_local.ContainsKey(dp)) return;
            object oldValue = GetValue(dp);
            _local.Remove(dp);
            Changed(dp, oldValue, GetValue(dp));
        }

        internal void Changed(DependencyProperty dp, object oldValue, object newValue)
        {
            if (Equals(oldValue, newValue)) return;
            var args = new DependencyPropertyChangedEventArgs(dp, oldValue, newValue);
            dp.Metadata.PropertyChangedCallback?.Invoke(this, args);
            OnPropertyChangedInternal(args);
            if (dp.Inherits) PropagateInherited(dp);
        }

        /// <summary>Raised for every effective value change (layout invalidation, bindings...).</summary>
        internal virtual void OnPropertyChangedInternal(DependencyPropertyChangedEventArgs e) { }

        /// <summary>Children that take inherited values from this object.</summary>
        internal virtual IEnumerable<DependencyObject> InheritanceChildren { get { yield break; } }

        private void PropagateInherited(DependencyProperty dp)
        {
            foreach (var c in InheritanceChildren)
            {
                if (c == null || c._local.ContainsKey(dp)) continue;
                object ignored;
                if (c.TryGetStyleValue(dp, out ignored)) continue;
                // Old value is not tracked for inherited values; report the change.
                var args = new DependencyPropertyChangedEventArgs(dp, null, c.GetValue(dp));
                dp.Metadata.PropertyChangedCallback?.Invoke(c, args);
                c.OnPropertyChangedInternal(args);
                c.PropagateInherited(dp);
            }
        }

        /// <summary>After re-parenting: refresh bindings (their DataContext may have changed) in this subtree.</summary>
        internal void RefreshBindingsDeep()
        {
            if (_bindings != null)
                foreach (var be in new List<System.Windows.Data.BindingExpression>(_bindings.Values)) be.Refresh(false);
            foreach (var c in InheritanceChildren) c?.RefreshBindingsDeep();
        }
    }
}
