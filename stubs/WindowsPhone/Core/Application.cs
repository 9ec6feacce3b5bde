// Stand-in for Silverlight's Application, Deployment, MessageBox and System.Windows.Resources.StreamResourceInfo (Windows Phone 8 SDK).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType) { Stream = stream; ContentType = contentType; }
        public Stream Stream { get; private set; }
        public string ContentType { get; private set; }
    }
}

namespace System.Windows.Interop
{
    public sealed class Settings
    {
        /// <summary>
        /// The flag is only stored and nothing here reads it, unlike Silverlight, where turning it
        /// on shows the frame-rate counters on screen.
        /// </summary>
        public bool EnableFrameRateCounter { get; set; }
    }

    public sealed class SilverlightHost
    {
        private readonly Settings _settings = new Settings();
        public Settings Settings { get { return _settings; } }
    }
}

namespace System.Windows
{
    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(bool handled) { Handled = handled; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        private static Application _current;
        private UIElement _rootVisual;
        private ResourceDictionary _resources = new ResourceDictionary();
        private readonly SilverlightHost _host = new SilverlightHost();
        private readonly ArrayList _lifetimeObjects = new ArrayList();

        public Application()
        {
            _current = this;
            Dispatcher.Current.TakeThread();
            Microsoft.Phone.PhoneHost.WatchHttp();
        }

        public static Application Current { get { return _current; } internal set { _current = value; } }

        public ResourceDictionary Resources { get { return _resources; } set { _resources = value ?? new ResourceDictionary(); } }
        public SilverlightHost Host { get { return _host; } }
        public IList ApplicationLifetimeObjects { get { return _lifetimeObjects; } }

        public UIElement RootVisual
        {
            get { return _rootVisual; }
            set
            {
                if (_rootVisual == value) return;
                _rootVisual = value;
                LayoutManager.Invalidate();
            }
        }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        internal bool RaiseUnhandledException(Exception ex)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(false);
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.LoadComponent(component, resourceLocator);
        }

        /// <summary>"/Assembly;component/path" = a resource embedded in that assembly (named by its path);
        /// anything else = a file next to the application's assembly (content in the XAP). Null when not found.</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            if (uriResource == null) throw new ArgumentNullException("uriResource");
            string s = uriResource.OriginalString.Replace('\\', '/');
            Assembly asm = _current != null ? _current.GetType().Assembly : Assembly.GetEntryAssembly();
            int comp = s.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (comp >= 0)
            {
                string asmName = s.Substring(0, comp).TrimStart('/');
                s = s.Substring(comp + ";component/".Length);
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                    if (string.Equals(a.GetName().Name, asmName, StringComparison.OrdinalIgnoreCase)) { asm = a; break; }
            }
            s = s.TrimStart('/');
            if (asm != null)
            {
                foreach (var n in asm.GetManifestResourceNames())
                    if (string.Equals(n.Replace('\\', '/'), s, StringComparison.OrdinalIgnoreCase))
                        return new StreamResourceInfo(asm.GetManifestResourceStream(n), ContentTypeOf(s));
                string dir = Path.GetDirectoryName(asm.Location);
                if (!string.IsNullOrEmpty(dir))
                {
                    string f = Path.Combine(dir, s.Replace('/', Path.DirectorySeparatorChar));
                    if (File.Exists(f)) return new StreamResourceInfo(new MemoryStream(File.ReadAllBytes(f)), ContentTypeOf(s));
                }
            }
            string f2 = Path.Combine(AppContext.BaseDirectory, s.Replace('/', Path.DirectorySeparatorChar));
            if (File.Exists(f2)) return new StreamResourceInfo(new MemoryStream(File.ReadAllBytes(f2)), ContentTypeOf(s));
            return null;
        }

        private static string ContentTypeOf(string path)
        {
            string ext = Path.GetExtension(path).ToLowerInvariant();
            switch (ext)
            {
                case ".png": return "image/png";
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".xaml": case ".xml": return "application/xml";
                default: return "application/octet-stream";
            }
        }
    }

    public sealed class Deployment : DependencyObject
    {
        private static readonly Deployment _current = new Deployment();
        public static Deployment Current { get { return _current; } }
    }

    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public sealed class MessageBox
    {
        private MessageBox() { }

        public static MessageBoxResult Show(string messageBoxText)
        {
            // Silverlight shows a modal dialog and waits for the user. This stub instead passes
            // the text to PhoneHost.Tell and returns OK at once, so a caller never sees any other
            // result.
            Microsoft.Phone.PhoneHost.Tell("MessageBox: " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}
