// Stand-in for Silverlight's page navigation (System.Windows.Navigation.NavigationService/NavigationContext/event args, System.Windows.Controls.Page and Frame; Windows Phone 8 SDK): queued navigation, page from the XAML's x:Class, query strings, back stack of page instances.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Threading;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New = 0, Back = 1, Forward = 2, Refresh = 3, Reset = 4 }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri) { Content = content; Uri = uri; }
        internal NavigationEventArgs(object content, Uri uri, NavigationMode mode) : this(content, uri) { NavigationMode = mode; }
        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public sealed class NavigatingCancelEventArgs : System.ComponentModel.CancelEventArgs
    {
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode) { Uri = uri; NavigationMode = mode; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public sealed class NavigationFailedEventArgs : EventArgs
    {
        internal NavigationFailedEventArgs(Uri uri, Exception error) { Uri = uri; Exception = error; }
        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> query) { QueryString = query; }
        public IDictionary<string, string> QueryString { get; private set; }

        internal static IDictionary<string, string> Parse(Uri uri)
        {
            var d = new Dictionary<string, string>();
            string s = uri == null ? "" : uri.OriginalString;
            int q = s.IndexOf('?');
            if (q < 0) return d;
            string query = s.Substring(q + 1);
            int hash = query.IndexOf('#');
            if (hash >= 0) query = query.Substring(0, hash);
            foreach (var part in query.Split('&'))
            {
                if (part.Length == 0) continue;
                int eq = part.IndexOf('=');
                string k = Uri.UnescapeDataString(eq < 0 ? part : part.Substring(0, eq));
                string v = eq < 0 ? "" : Uri.UnescapeDataString(part.Substring(eq + 1));
                d[k] = v;
            }
            return d;
        }
    }

    public sealed class JournalEntry : DependencyObject
    {
        internal JournalEntry(Uri source, Page page) { Source = source; Page = page; }
        public Uri Source { get; private set; }
        internal readonly Page Page;
    }

    public sealed class NavigationService
    {
        private readonly Frame _frame;
        internal NavigationService(Frame frame) { _frame = frame; }

        public bool Navigate(Uri source) { return _frame.Navigate(source); }
        public void GoBack() { _frame.GoBack(); }
        public bool CanGoBack { get { return _frame.CanGoBack; } }
        public Uri Source { get { return _frame.Source; } set { _frame.Navigate(value); } }
        public IEnumerable<JournalEntry> BackStack { get { return _frame.BackStack; } }

        public event NavigatedEventHandler Navigated { add { _frame.Navigated += value; } remove { _frame.Navigated -= value; } }
        public event NavigatingCancelEventHandler Navigating { add { _frame.Navigating += value; } remove { _frame.Navigating -= value; } }
        public event NavigationFailedEventHandler NavigationFailed { add { _frame.NavigationFailed += value; } remove { _frame.NavigationFailed -= value; } }
    }
}

namespace System.Windows.Controls
{
    using System.Windows.Navigation;

    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }

        internal void RaiseNavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void RaiseNavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
        internal void RaiseNavigatingFrom(NavigatingCancelEventArgs e) { OnNavigatingFrom(e); }
    }

    /// <summary>Hosts one page at a time; Navigate/GoBack are queued on the UI dispatcher as on the phone.</summary>
    public class Frame : ContentControl
    {
        private readonly List<JournalEntry> _back = new List<JournalEntry>();
        private readonly NavigationService _service;
        private Uri _source;

        public Frame()
        {
            _service = new NavigationService(this);
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            VerticalContentAlignment = VerticalAlignment.Stretch;
        }

        public event NavigatedEventHandler Navigated;
        public event NavigatingCancelEventHandler Navigating;
        public event NavigationFailedEventHandler NavigationFailed;

        public Uri Source { get { return _source; } set { Navigate(value); } }
        public Uri CurrentSource { get; private set; }
        public bool CanGoBack { get { return _back.Count > 0; } }
        public IEnumerable<JournalEntry> BackStack
        {
            get { var l = new List<JournalEntry>(_back); l.Reverse(); return l; }
        }

        public bool Navigate(Uri source)
        {
            if (source == null) throw new ArgumentNullException("source");
            _source = source;
            Dispatcher.Current.BeginInvoke(() => DoNavigate(source, NavigationMode.New, null));
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("Cannot go back: the back stack is empty.");
            Dispatcher.Current.BeginInvoke(() =>
            {
                if (_back.Count == 0) return;
                var entry = _back[_back.Count - 1];
                DoNavigate(entry.Source, NavigationMode.Back, entry);
            });
        }

        /// <summary>The phone's restart after a tombstone: the old frame's back stack comes back as addresses
        /// only, and its current page is made anew from its address.</summary>
        internal void Restore(Frame old)
        {
            foreach (var entry in old._back) _back.Add(new JournalEntry(entry.Source, null));
            Navigate(old.CurrentSource);
        }

        internal virtual void OnPageShown(Page page, bool isNew) { }

        private void DoNavigate(Uri uri, NavigationMode mode, JournalEntry entry)
        {
            var current = Content as Page;
            var navigating = new NavigatingCancelEventArgs(uri, mode);
            Navigating?.Invoke(this, navigating);
            if (navigating.Cancel) return;
            if (current != null)
            {
                current.RaiseNavigatingFrom(navigating);
                if (navigating.Cancel) return;
            }
            Page page = null;
            if (mode == NavigationMode.Back)
            {
                _back.Remove(entry);
                page = entry.Page;
            }
            // a page gone back to after a tombstone has only its address: it is made anew
            bool isNew = page == null;
            if (isNew)
            {
                try
                {
                    var type = ResolvePageType(uri);
                    page = (Page)Activator.CreateInstance(type);
                    page.NavigationContext = new NavigationContext(NavigationContext.Parse(uri));
                }
                catch (Exception ex)
                {
                    if (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                    var failed = new NavigationFailedEventArgs(uri, ex);
                    NavigationFailed?.Invoke(this, failed);
                    if (!failed.Handled) Microsoft.Phone.PhoneHost.ReportUnhandled(ex);
                    return;
                }
            }
            var args = new NavigationEventArgs(page, uri, mode);
            if (current != null)
            {
                current.RaiseNavigatedFrom(args);
                if (mode == NavigationMode.New) _back.Add(new JournalEntry(CurrentSource, current));
            }
            page.NavigationService = _service;
            _source = uri;
            CurrentSource = uri;
            Content = page;
            OnPageShown(page, isNew);
            Navigated?.Invoke(this, args);
            page.RaiseNavigatedTo(args);
        }

        /// <summary>The page class of "/Path.xaml": the x:Class of the XAML embedded under that path in the
        /// application's assembly, else a Page subclass named like the file.</summary>
        internal static Type ResolvePageType(Uri uri)
        {
            string s = uri.OriginalString;
            int q = s.IndexOfAny(new[] { '?', '#' });
            if (q >= 0) s = s.Substring(0, q);
            // The assembly name before ";component/" is dropped, and the rest of the path is
            // looked up in the application's own assembly. So "/Other;component/Page.xaml" finds a
            // page only there, whereas Silverlight resolves it in the named referenced assembly.
            int comp = s.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (comp >= 0) s = s.Substring(comp + ";component/".Length);
            s = s.TrimStart('/');
            var asm = Application.Current != null ? Application.Current.GetType().Assembly : Assembly.GetEntryAssembly();
            foreach (var name in asm.GetManifestResourceNames())
            {
                if (!string.Equals(name.Replace('\\', '/'), s, StringComparison.OrdinalIgnoreCase)) continue;
                using (var r = new StreamReader(asm.GetManifestResourceStream(name)))
                {
                    var m = Regex.Match(r.ReadToEnd(), @"x:Class\s*=\s*""([^""]+)""");
                    if (m.Success)
                    {
                        var t = asm.GetType(m.Groups[1].Value.Trim());
                        if (t != null) return t;
                    }
                }
            }
            // The phone finds a page only through the XAML at its address, but this fallback also
            // accepts any Page subclass whose simple class name equals the file name. For example,
            // "/Views/Main.xaml?id=3" gives a class named Main from any namespace, and the first
            // match in GetTypes order wins.
            string file = Path.GetFileNameWithoutExtension(s);
            foreach (var t in asm.GetTypes())
                if (t.Name == file && typeof(Page).IsAssignableFrom(t)) return t;
            throw new InvalidOperationException("No XAML was found at the location '/" + s + "'.");
        }
    }
}
