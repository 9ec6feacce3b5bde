// Stand-in for Silverlight's data binding (System.Windows.Data.Binding, BindingExpression; Windows Phone 8 SDK): path on the inherited DataContext (or Source), refreshed on DataContext change and INotifyPropertyChanged.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace System.Windows
{
    public sealed class PropertyPath
    {
        public PropertyPath(string path, params object[] pathParameters) { Path = path; }
        public string Path { get; private set; }
    }
}

namespace System.Windows.Data
{
    /// <summary>
    /// TwoWay is accepted, but nothing writes the target value back to the source, so it acts like
    /// OneWay. Silverlight pushes target changes back to the source property.
    /// </summary>
    public enum BindingMode { OneWay = 1, OneTime = 2, TwoWay = 3 }

    public class Binding
    {
        public Binding() { Mode = BindingMode.OneWay; }
        public Binding(string path) : this() { Path = new PropertyPath(path ?? ""); }
        public PropertyPath Path { get; set; }
        public BindingMode Mode { get; set; }
        public object Source { get; set; }
    }

    /// <summary>Hook the XAML side may set to convert binding strings to other property types (e.g. Brush).</summary>
    internal static class BindingConversion
    {
        internal static Func<string, Type, object> FromString;
    }

    public static class BindingOperations
    {
        public static BindingExpression SetBinding(DependencyObject target, DependencyProperty dp, Binding binding)
        {
            if (target._bindings == null) target._bindings = new Dictionary<DependencyProperty, BindingExpression>();
            if (target._bindings.Remove(dp, out var old)) old.Detach();
            var be = new BindingExpression(target, dp, binding);
            target._bindings[dp] = be;
            be.Refresh(true);
            return be;
        }
    }

    public class BindingExpression
    {
        private readonly DependencyObject _target;
        private readonly DependencyProperty _dp;
        private object _source;
        private bool _evaluated;
        private readonly List<INotifyPropertyChanged> _listening = new List<INotifyPropertyChanged>();
        private readonly HashSet<string> _names = new HashSet<string>();

        internal BindingExpression(DependencyObject target, DependencyProperty dp, Binding binding)
        {
            _target = target; _dp = dp; ParentBinding = binding;
        }

        public Binding ParentBinding { get; private set; }

        internal void Detach() { Unlisten(); }

        private void Unlisten()
        {
            foreach (var n in _listening) n.PropertyChanged -= OnSourceChanged;
            _listening.Clear();
            _names.Clear();
        }

        private object ResolveSource()
        {
            var b = ParentBinding;
            if (b.Source != null) return b.Source;
            if (_dp == FrameworkElement.DataContextProperty)
                return _target.InheritanceParent?.GetValue(FrameworkElement.DataContextProperty);
            return _target.GetValue(FrameworkElement.DataContextProperty);
        }

        /// <summary>Re-evaluate; unless forced, only when the source object changed.</summary>
        internal void Refresh(bool force)
        {
            var src = ResolveSource();
            if (!force && _evaluated && ReferenceEquals(src, _source)) return;
            if (ParentBinding.Mode == BindingMode.OneTime && _evaluated && src != null && ReferenceEquals(src, _source)) return;
            _source = src;
            Evaluate();
        }

        private void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.PropertyName) && !_names.Contains(e.PropertyName)) return;
            if (Dispatcher_CheckAccess()) Evaluate();
            else System.Windows.Threading.Dispatcher.Current.BeginInvoke(new Action(Evaluate));
        }

        private static bool Dispatcher_CheckAccess() { return System.Windows.Threading.Dispatcher.Current.CheckAccess(); }

        private void Evaluate()
        {
            Unlisten();
            var b = ParentBinding;
            if (_source == null && b.Source == null)
            {
                // No data context: the target keeps its other value sources (Silverlight shows nothing).
                _evaluated = true;
                _target.ClearValueInternal(_dp);
                return;
            }
            _evaluated = true;
            object value = _source;
            bool ok = true;
            string path = b.Path?.Path ?? "";
            if (path.Length > 0 && path != ".")
            {
                foreach (var part in path.Split('.'))
                {
                    if (value == null) { ok = false; break; }
                    if (value is INotifyPropertyChanged npc && b.Mode != BindingMode.OneTime)
                    {
                        npc.PropertyChanged += OnSourceChanged;
                        _listening.Add(npc);
                        _names.Add(part.Trim());
                    }
                    var pi = value.GetType().GetProperty(part.Trim(), BindingFlags.Public | BindingFlags.Instance);
                    // Only plain public instance properties resolve here. A bracketed step such as
                    // Items[0] finds no property named that way and fails the binding, while
                    // Silverlight paths accept indexers.
                    if (pi == null || pi.GetIndexParameters().Length > 0) { ok = false; break; }
                    try { value = pi.GetValue(value, null); }
                    catch (Exception) { ok = false; break; }  // Silverlight swallows getter exceptions: the binding just fails
                }
            }
            if (!ok) { SetTarget(DependencyProperty.UnsetValue); return; }
            SetTarget(ConvertTo(value, _dp.PropertyType));
        }

        private void SetTarget(object v)
        {
            if (v == DependencyProperty.UnsetValue) _target.ClearValueInternal(_dp);
            else _target.SetValueInternal(_dp, v);
        }

        internal static object ConvertTo(object value, Type t)
        {
            if (value == DependencyProperty.UnsetValue) return value;
            if (value == null) return t.IsValueType ? DependencyProperty.UnsetValue : null;
            if (t.IsInstanceOfType(value)) return value;
            try
            {
                if (t == typeof(string)) return System.Convert.ToString(value, CultureInfo.CurrentCulture);
                if (t == typeof(System.Windows.Media.ImageSource) || t == typeof(System.Windows.Media.Imaging.BitmapImage) || t == typeof(System.Windows.Media.Imaging.BitmapSource))
                {
                    if (value is Uri u) return new System.Windows.Media.Imaging.BitmapImage(u);
                    if (value is string s) return s.Length == 0 ? null : new System.Windows.Media.Imaging.BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
                }
                if (t == typeof(System.Windows.Media.Brush) && value is System.Windows.Media.Color c) return new System.Windows.Media.SolidColorBrush(c);
                if (t == typeof(Uri) && value is string us) return new Uri(us, UriKind.RelativeOrAbsolute);
                var nt = Nullable.GetUnderlyingType(t) ?? t;
                if (nt.IsEnum && value is string es) return Enum.Parse(nt, es, true);
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(nt) && !nt.IsEnum)
                    return System.Convert.ChangeType(value, nt, CultureInfo.InvariantCulture);
                if (value is string && BindingConversion.FromString != null)
                    return BindingConversion.FromString((string)value, t);
            }
            catch (Exception) { }
            return DependencyProperty.UnsetValue;
        }
    }
}

