// Stand-in for the Windows Phone device (the host's part): starts dornedex.App as the phone does, prints the screen as text and carries out a person's commands.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.Phone;
using Microsoft.Phone.Controls;

namespace Phone
{
    public class Device
    {
        readonly List<string> asked = new List<string>();

        // The device the phone's lines go to (the last one started).
        static Device current;

        static Device()
        {
            PhoneHost.Asked += line =>
            {
                Device d = current;
                if (d != null)
                    lock (d.asked) d.asked.Add(line);
            };
        }

        /// <summary>True once the back key has left the app or quit was given.</summary>
        public bool Closed { get; private set; }

        /// <summary>What the app asked of the phone since the last command.</summary>
        IReadOnlyList<string> Asked { get { lock (asked) return asked.ToList(); } }

        /// <summary>
        /// The phone's start: creates App (its ctor loads App.xaml and wires the lifetime events),
        /// raises Launching, navigates the root frame to the manifest's DefaultTask page and runs
        /// until idle.
        /// </summary>
        public static Device Start()
        {
            if (Application.Current != null)
                PhoneHost.Reset();
            // A new process: the app's statics start at their initial values.
            PhoneHost.RestartStatics(typeof(dornedex.App).Assembly);
            var device = new Device();
            current = device;
            var app = new dornedex.App();
            PhoneHost.Launch();
            app.RootFrame.Navigate(new Uri("/" + DefaultTaskPage(), UriKind.Relative));
            PhoneHost.RunUntilIdle();
            return device;
        }

        /// <summary>DefaultTask NavigationPage of WMAppManifest.xml next to dornedex.dll.</summary>
        static string DefaultTaskPage()
        {
            string dir = Path.GetDirectoryName(typeof(dornedex.App).Assembly.Location);
            XDocument manifest = XDocument.Load(Path.Combine(dir, "WMAppManifest.xml"));
            XElement task = manifest.Descendants().First(e => e.Name.LocalName == "DefaultTask");
            return ((string)task.Attribute("NavigationPage")).TrimStart('/');
        }

        /// <summary>
        /// Runs one command line and returns what the phone prints after it: an error or notice
        /// line if any, then the screen (with what the app asked of the phone).
        /// </summary>
        public string Do(string line)
        {
            lock (asked) asked.Clear();
            int crashes = PhoneHost.UnhandledExceptions.Count;
            string note = null;
            try
            {
                note = Command(line);
            }
            catch (Exception ex)
            {
                note = "error: " + OneLine(ex);
            }
            var text = new StringBuilder();
            if (note != null)
                text.AppendLine(note);
            foreach (Exception ex in PhoneHost.UnhandledExceptions.Skip(crashes))
                text.AppendLine("app exception: " + OneLine(ex));
            if (!Closed || Asked.Count > 0)
                text.Append(Screen());
            return text.ToString();
        }

        string Command(string line)
        {
            List<string> words = Split(line);
            if (words.Count == 0)
                return null;
            string cmd = words[0].ToLowerInvariant();
            if (Closed && cmd != "quit")
                return "error: the app is closed";
            switch (cmd)
            {
                case "tap":
                    Need(words, 2, "tap NAME [INDEX]");
                    if (!PhoneHost.Tap(words.Count > 2 ? Item(words[1], Int(words[2])) : Find(words[1])))
                        throw new ArgumentException(words[1] + " cannot be tapped (hidden or not hit-test visible)");
                    return null;
                case "click":
                    Need(words, 2, "click NAME");
                    if (!PhoneHost.Click(Find<ButtonBase>(words[1])))
                        throw new ArgumentException(words[1] + " cannot be clicked (disabled or hidden)");
                    return null;
                case "select":
                    Need(words, 3, "select NAME INDEX");
                    {
                        int index = Int(words[2]);
                        UIElement e = Find(words[1]);
                        bool done;
                        if (e is Selector s)
                            done = PhoneHost.Select(s, index);
                        else if (e is Pivot p)
                            done = PhoneHost.Select(p, index);
                        else
                            throw new ArgumentException(words[1] + " is not a list");
                        if (!done)
                            throw new ArgumentException("no item " + index + " in " + words[1]);
                    }
                    return null;
                case "type":
                    Need(words, 2, "type NAME TEXT");
                    PhoneHost.Type(Find<TextBox>(words[1]), Rest(line, 2));
                    return null;
                case "appbar":
                    Need(words, 2, "appbar INDEX");
                    if (!PhoneHost.AppBarClick(Int(words[1])))
                        throw new ArgumentException("no application bar button " + words[1] + " on this page");
                    return null;
                case "back":
                    if (!PhoneHost.Back())
                    {
                        PhoneHost.Close();
                        Closed = true;
                        return "the app was closed (back from its first page)";
                    }
                    return null;
                case "rotate":
                    if (!PhoneHost.Rotate() && Page != null)
                        return "the page did not turn (it supports " + Page.SupportedOrientations + ")";
                    return null;
                case "gesture":
                    return Gesture(words);
                case "link":
                    Need(words, 3, "link NAME URL");
                    PhoneHost.FollowLink(Find<WebBrowser>(words[1]), new Uri(words[2], UriKind.RelativeOrAbsolute));
                    return null;
                case "toast":
                    Need(words, 3, "toast TEXT1 TEXT2");
                    return PhoneHost.Toast(words[1], words[2]) == 0 ? "no open notification channel got the toast" : null;
                case "gps":
                    Need(words, 3, "gps LAT LON");
                    return PhoneHost.Gps(Double(words[1]), Double(words[2])) == 0 ? "no started GeoCoordinateWatcher got the fix" : null;
                case "deactivate":
                    PhoneHost.Deactivate();
                    return null;
                case "activate":
                    // "activate tombstoned": the process was not kept; the app starts over and State comes back serialized.
                    PhoneHost.Activate(!(words.Count > 1 && words[1].ToLowerInvariant() == "tombstoned"));
                    return null;
                case "wait":
                    PhoneHost.Pump((int)((words.Count > 1 ? Double(words[1]) : 1) * 1000));
                    PhoneHost.RunUntilIdle();
                    return null;
                case "screen":
                    return null;
                case "quit":
                    Closed = true;
                    return null;
                default:
                    throw new ArgumentException("unknown command " + words[0] + " (tap, click, select, type, appbar, back, rotate, gesture, link, toast, gps, deactivate, activate, wait, screen, quit)");
            }
        }

        string Gesture(List<string> words)
        {
            Need(words, 3, "gesture NAME doubletap X Y | pinch RATIO | drag DX DY");
            UIElement e = Find(words[1]);
            bool done;
            switch (words[2].ToLowerInvariant())
            {
                case "doubletap":
                    Need(words, 5, "gesture NAME doubletap X Y");
                    done = PhoneHost.DoubleTap(e, Double(words[3]), Double(words[4]));
                    break;
                case "pinch":
                    Need(words, 4, "gesture NAME pinch RATIO");
                    done = PhoneHost.Pinch(e, Double(words[3]));
                    break;
                case "drag":
                    Need(words, 5, "gesture NAME drag DX DY");
                    done = PhoneHost.Drag(e, Double(words[3]), Double(words[4]));
                    break;
                default:
                    throw new ArgumentException("unknown gesture " + words[2] + " (doubletap X Y, pinch RATIO, drag DX DY)");
            }
            if (!done)
                throw new ArgumentException(words[1] + " has no gesture listener");
            return null;
        }

        // ---- names ----

        /// <summary>
        /// An x:Name on the current page or inside a control on it (UserControls, item templates);
        /// "Outer.Inner" looks for Inner inside the element named Outer. Must be on screen.
        /// </summary>
        public FrameworkElement Find(string name)
        {
            FrameworkElement scope = Page;
            if (scope == null)
                throw new ArgumentException("no page is shown");
            FrameworkElement found = null;
            foreach (string part in name.Split('.'))
            {
                found = (scope == Page ? scope.FindName(part) as FrameworkElement : null) ?? Search(scope, part);
                if (found == null)
                    throw new ArgumentException("no element named " + name + " on " + scope.GetType().Name);
                scope = found;
            }
            for (DependencyObject d = found; d != null; d = Parent(d))
                if (d is UIElement u && u.Visibility == Visibility.Collapsed)
                    throw new ArgumentException(name + " is not on the screen (collapsed)");
            return found;
        }

        public T Find<T>(string name) where T : class
        {
            FrameworkElement e = Find(name);
            return e as T ?? throw new ArgumentException(name + " is a " + e.GetType().Name + ", not a " + typeof(T).Name);
        }

        /// <summary>The container of item index of the list named name (what a finger on that item hits).</summary>
        public UIElement Item(string name, int index)
        {
            ItemsControl list = Find<ItemsControl>(name);
            Panel host = ItemsHost(list);
            if (host == null || index < 0 || index >= host.Children.Count)
                throw new ArgumentException("no item " + index + " in " + name);
            return host.Children[index];
        }

        // Depth first, visible elements only (so a name repeated in item templates finds a shown one).
        static FrameworkElement Search(DependencyObject root, string name)
        {
            foreach (DependencyObject child in Children(root))
            {
                if (child is UIElement u && u.Visibility == Visibility.Collapsed)
                    continue;
                if (child is FrameworkElement f && f.Name == name)
                    return f;
                FrameworkElement below = Search(child, name);
                if (below != null)
                    return below;
            }
            return null;
        }

        static DependencyObject Parent(DependencyObject d)
        {
            return VisualTreeHelper.GetParent(d) ?? (d as FrameworkElement)?.Parent;
        }

        static IEnumerable<DependencyObject> Children(DependencyObject d)
        {
            int n = VisualTreeHelper.GetChildrenCount(d);
            for (int i = 0; i < n; i++)
                yield return VisualTreeHelper.GetChild(d, i);
        }

        // ---- the screen ----

        PhoneApplicationPage Page { get { return PhoneHost.CurrentPage as PhoneApplicationPage; } }

        /// <summary>
        /// The current page's visible content as text lines in tree order, then its application
        /// bar, then what the app asked of the phone since the last command.
        /// </summary>
        public string Screen()
        {
            var lines = new List<string>();
            PhoneApplicationPage page = Page;
            if (Closed)
                lines.Add("=== (app closed) ===");
            else if (page == null)
                lines.Add("=== (no page) ===");
            else
            {
                lines.Add("=== " + page.GetType().Name + " (" + (PhoneHost.IsLandscape ? "landscape" : "portrait") + ") ===");
                Print(page, 0, lines);
                if (page.ApplicationBar != null && page.ApplicationBar.IsVisible)
                {
                    for (int i = 0; i < page.ApplicationBar.Buttons.Count; i++)
                    {
                        var b = page.ApplicationBar.Buttons[i] as Microsoft.Phone.Shell.ApplicationBarIconButton;
                        if (b != null)
                            lines.Add("appbar " + i + ": " + b.Text + (b.IconUri != null ? " [" + b.IconUri + "]" : "") + (b.IsEnabled ? "" : " (disabled)"));
                    }
                }
            }
            foreach (string a in Asked)
                lines.Add("asked: " + a.TrimEnd().Replace("\r", "").Replace("\n", "\\n"));
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        }

        static void Print(DependencyObject d, int depth, List<string> lines)
        {
            if (d is UIElement u && u.Visibility == Visibility.Collapsed)
                return;
            string pad = new string(' ', depth * 2);
            string name = d is FrameworkElement fe && !string.IsNullOrEmpty(fe.Name) ? " " + fe.Name : "";
            switch (d)
            {
                case TextBlock t:
                    if (!string.IsNullOrEmpty(t.Text))
                        lines.Add(pad + "text" + name + ": " + t.Text);
                    return;
                case Image img:
                    string src = Source(img.Source);
                    if (src != null)
                        lines.Add(pad + "image" + name + ": " + src);
                    return;
                case TextBox box:
                    lines.Add(pad + "textbox" + name + ": \"" + box.Text + "\"");
                    return;
                case ButtonBase button:
                    lines.Add(pad + "button" + name + (button.Content == null || button.Content is UIElement ? "" : ": " + button.Content));
                    if (button.Content is UIElement inner)
                        Print(inner, depth + 1, lines);
                    return;
                case ProgressBar bar:
                    if (bar.IsIndeterminate)
                        lines.Add(pad + "progress" + name + ": working");
                    else if (bar.Value > bar.Minimum)
                        lines.Add(pad + "progress" + name + ": " + bar.Value + "/" + bar.Maximum);
                    return;
                case WebBrowser browser:
                    lines.Add(pad + "browser" + name + ": " + Browser(browser));
                    return;
                case MediaElement media:
                    lines.Add(pad + "media" + name + ": " + (media.CurrentState + " " + media.Source).TrimEnd());
                    return;
                case Pivot pivot:
                    // Only the selected item of a pivot is on the screen.
                    lines.Add(pad + "pivot" + name + ": item " + pivot.SelectedIndex + " of " + pivot.Items.Count);
                    Panel pivotHost = ItemsHost(pivot);
                    if (pivotHost != null && pivot.SelectedIndex >= 0 && pivot.SelectedIndex < pivotHost.Children.Count)
                        Print(pivotHost.Children[pivot.SelectedIndex], depth + 1, lines);
                    return;
                case ItemsControl list:
                    PrintItems(list, name, depth, lines);
                    return;
            }
            foreach (DependencyObject child in Children(d))
                Print(child, depth, lines);
        }

        /// <summary>Each item through the app's template, with the column/row its panel arranged it in.</summary>
        static void PrintItems(ItemsControl list, string name, int depth, List<string> lines)
        {
            string pad = new string(' ', depth * 2);
            lines.Add(pad + "list" + name + ": " + list.Items.Count + " items" + (list is Selector s && s.SelectedIndex >= 0 ? ", selected " + s.SelectedIndex : ""));
            Panel host = ItemsHost(list);
            if (host == null)
                return;
            var containers = host.Children.Where(c => c.Visibility != Visibility.Collapsed).ToList();
            List<double> xs = containers.Select(c => Math.Round(PhoneHost.Bounds(c).X)).Distinct().OrderBy(x => x).ToList();
            List<double> ys = containers.Select(c => Math.Round(PhoneHost.Bounds(c).Y)).Distinct().OrderBy(y => y).ToList();
            for (int i = 0; i < host.Children.Count; i++)
            {
                UIElement c = host.Children[i];
                if (c.Visibility == Visibility.Collapsed)
                    continue;
                Rect r = PhoneHost.Bounds(c);
                lines.Add(pad + "  item " + i + " (col " + xs.IndexOf(Math.Round(r.X)) + ", row " + ys.IndexOf(Math.Round(r.Y)) + "):");
                foreach (DependencyObject child in Children(c))
                    Print(child, depth + 2, lines);
            }
        }

        /// <summary>The panel that holds the list's item containers (its ItemsPanel).</summary>
        static Panel ItemsHost(ItemsControl list)
        {
            var todo = new Queue<DependencyObject>(Children(list));
            while (todo.Count > 0)
            {
                DependencyObject d = todo.Dequeue();
                if (d is Panel p && ItemsControl.GetItemsOwner(p) == list)
                    return p;
                foreach (DependencyObject c in Children(d))
                    todo.Enqueue(c);
            }
            return null;
        }

        static string Source(ImageSource source)
        {
            if (source is BitmapImage bitmap)
                return bitmap.UriSource != null ? bitmap.UriSource.ToString() : "(picture from storage, " + bitmap.PixelWidth + "x" + bitmap.PixelHeight + ")";
            return source != null ? "(" + source.GetType().Name + ")" : null;
        }

        static string Browser(WebBrowser browser)
        {
            if (browser.Source != null)
                return browser.Source.ToString();
            string html = browser.SaveToString();
            if (html == null)
                return "(empty)";
            html = html.Replace("\r", " ").Replace("\n", " ").Trim();
            return "html " + (html.Length > 100 ? html.Substring(0, 100) + "..." : html);
        }

        // ---- small helpers ----

        static void Need(List<string> words, int count, string usage)
        {
            if (words.Count < count)
                throw new ArgumentException("usage: " + usage);
        }

        static int Int(string s)
        {
            if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v))
                throw new ArgumentException("not a number: " + s);
            return v;
        }

        static double Double(string s)
        {
            if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double v))
                throw new ArgumentException("not a number: " + s);
            return v;
        }

        /// <summary>Words split on blanks; "double quotes" keep blanks inside one word.</summary>
        static List<string> Split(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line ?? "")
            {
                if (c == '"') { quoted = !quoted; any = true; }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any) words.Add(word.ToString());
                    word.Clear(); any = false;
                }
                else { word.Append(c); any = true; }
            }
            if (any) words.Add(word.ToString());
            return words;
        }

        /// <summary>The line after its first n words, as typed (quotes around the whole removed).</summary>
        static string Rest(string line, int n)
        {
            string rest = line.TrimStart();
            for (int i = 0; i < n; i++)
            {
                int blank = rest.IndexOfAny(new[] { ' ', '\t' });
                rest = blank < 0 ? "" : rest.Substring(blank).TrimStart();
            }
            if (rest.Length >= 2 && rest[0] == '"' && rest[rest.Length - 1] == '"')
                rest = rest.Substring(1, rest.Length - 2);
            return rest;
        }

        static string OneLine(Exception ex)
        {
            if (ex is System.Reflection.TargetInvocationException && ex.InnerException != null)
                ex = ex.InnerException;
            if (ex is ArgumentException && ex.GetType() == typeof(ArgumentException))
                return ex.Message;
            string at = (ex.StackTrace ?? "").Split('\n').Select(s => s.Trim()).FirstOrDefault(s => s.Contains("dornedex")) ?? "";
            return (ex.GetType().Name + ": " + ex.Message + (at != "" ? " (" + at + ")" : "")).Replace("\r", " ").Replace("\n", " ");
        }
    }
}
