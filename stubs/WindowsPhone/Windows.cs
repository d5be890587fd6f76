// Stand-in for the Silverlight core of the phone platform (System.Windows): elements, resources,
// the application object and its single UI thread. Nothing is drawn.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace System.Windows
{
    /// <summary>
    /// Base of every element: knows the UI dispatcher.
    /// </summary>
    public partial class DependencyObject
    {
        public Threading.Dispatcher Dispatcher
        {
            get { return Deployment.Current.Dispatcher; }
        }

        public bool CheckAccess()
        {
            return Dispatcher.CheckAccess();
        }
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum HorizontalAlignment
    {
        Left, Center, Right, Stretch
    }

    public enum VerticalAlignment
    {
        Top, Center, Bottom, Stretch
    }

    public enum TextAlignment
    {
        Center, Left, Right, Justify
    }

    public enum TextWrapping
    {
        NoWrap, Wrap
    }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        /// <summary>
        /// XAML form: "3", "12,0" or "12,0,12,24".
        /// </summary>
        public static Thickness Parse(string text)
        {
            double[] v = Array.ConvertAll(text.Split(',', ' '), s => double.Parse(s, Globalization.CultureInfo.InvariantCulture));
            return v.Length == 1 ? new Thickness(v[0]) : v.Length == 2 ? new Thickness(v[0], v[1], v[0], v[1]) : new Thickness(v[0], v[1], v[2], v[3]);
        }
    }

    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    /// <summary>
    /// Names the property that a XAML element's children fill.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// Keyed resources; a key missing from an element's resources is looked up in its parents'
    /// and the app's, and one missing everywhere reads as null.
    /// </summary>
    public class ResourceDictionary : Dictionary<object, object>
    {
        /// <summary>
        /// Where a key missing here is looked up: an element's parent, then the app.
        /// </summary>
        internal Func<object, object> Fallback;

        public new object this[object key]
        {
            get
            {
                object value;
                return TryGetValue(key, out value) ? value : Fallback != null ? Fallback(key) : null;
            }
            set { base[key] = value; }
        }

        public bool Contains(object key)
        {
            return ContainsKey(key);
        }
    }

    public partial class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
    }

    /// <summary>
    /// An element with a name, resources and a parent; names given in XAML are found again with
    /// FindName.
    /// </summary>
    public partial class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> NameScope;

        public string Name { get; set; }
        public object Tag { get; set; }
        public FrameworkElement Parent { get; internal set; }
        public ResourceDictionary Resources { get; set; }
        public double ActualWidth { get; set; }
        public double ActualHeight { get; set; }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public object Style { get; set; }

        public FrameworkElement()
        {
            Resources = new ResourceDictionary
            {
                Fallback = key => Parent != null ? Parent.Resources[key] : Application.Current != null ? Application.Current.Resources[key] : null
            };
        }

        public event RoutedEventHandler Loaded;

        /// <summary>
        /// Raises Loaded on the element and on everything in it, as it is put on screen.
        /// </summary>
        internal void RaiseLoaded()
        {
            if (Loaded != null)
            {
                Loaded(this, new RoutedEventArgs { OriginalSource = this });
            }
            foreach (FrameworkElement child in LogicalChildren.OfType<FrameworkElement>().ToList())
            {
                child.RaiseLoaded();
            }
        }

        /// <summary>
        /// The elements this one holds, for FindName and the screen listing.
        /// </summary>
        internal virtual IEnumerable<object> LogicalChildren
        {
            get { return new object[0]; }
        }

        /// <summary>
        /// Adopts a child placed in this element.
        /// </summary>
        internal object Adopt(object child)
        {
            FrameworkElement element = child as FrameworkElement;
            if (element != null)
            {
                element.Parent = this;
                element.RefreshBindings();
            }
            return child;
        }

        public object FindName(string name)
        {
            FrameworkElement root = this;
            while (root.NameScope == null && root.Parent != null)
            {
                root = root.Parent;
            }
            object found;
            if (root.NameScope != null && root.NameScope.TryGetValue(name, out found))
            {
                return found;
            }
            return Find(root, name);
        }

        static object Find(FrameworkElement element, string name)
        {
            if (element.Name == name)
            {
                return element;
            }
            foreach (object child in element.LogicalChildren)
            {
                FrameworkElement childElement = child as FrameworkElement;
                object found = childElement != null ? Find(childElement, name) : null;
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The phone's screen size, read by pages that place pop-ups.
    /// </summary>
    public class SilverlightHost
    {
        public SilverlightHost()
        {
            Content = new FrameworkElement { ActualWidth = 480, ActualHeight = 800 };
        }

        public FrameworkElement Content { get; private set; }
        public Interop.Settings Settings { get; } = new Interop.Settings();
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception e)
        {
            ExceptionObject = e;
        }

        public Exception ExceptionObject { get; private set; }
        public bool Handled { get; set; }
    }

    /// <summary>
    /// The running app: its resources, its root visual and the files shipped with it.
    /// </summary>
    public class Application
    {
        static Application current;

        public Application()
        {
            current = this;
            Host = new SilverlightHost();
            // The phone's theme (dark), which it puts in every app's resources.
            Resources["PhoneBackgroundColor"] = Media.Colors.Black;
            Resources["PhoneBackgroundBrush"] = new Media.SolidColorBrush(Media.Colors.Black);
            Resources["PhoneForegroundBrush"] = new Media.SolidColorBrush(Media.Colors.White);
            Resources["PhoneLightThemeVisibility"] = Visibility.Collapsed;
            Resources["PhoneFontSizeNormal"] = 20.0;
            Resources["PhoneFontSizeMediumLarge"] = 25.333;
        }

        public static Application Current
        {
            get { return current; }
        }

        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
        public SilverlightHost Host { get; private set; }
        public UIElement RootVisual { get; set; }
        public System.Collections.IList ApplicationLifetimeObjects { get; } = new List<object>();

        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// Raises UnhandledException; true when a handler marked it handled.
        /// </summary>
        internal bool RaiseUnhandled(Exception e)
        {
            ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(e);
            if (UnhandledException != null)
            {
                UnhandledException(this, args);
            }
            return args.Handled;
        }

        public void Terminate()
        {
            if (Exit != null)
            {
                Exit(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Builds a component from its XAML, embedded in the assembly that the URI names.
        /// </summary>
        public static void LoadComponent(object component, Uri xamlUri)
        {
            Markup.XamlLoader.Load(component, xamlUri);
        }

        /// <summary>
        /// A file shipped with the app: "/Assembly;component/path" is a resource embedded in that
        /// assembly, a plain path a file in the app's folder. Null when there is none.
        /// </summary>
        public static global::System.Windows.Resources.StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string path = uriResource.OriginalString;
            Stream stream = Markup.XamlLoader.OpenComponent(path);
            if (stream == null)
            {
                string file = Path.Combine(AppContext.BaseDirectory, path.TrimStart('/').Split('?')[0]);
                stream = File.Exists(file) ? File.OpenRead(file) : null;
            }
            return stream == null ? null : new global::System.Windows.Resources.StreamResourceInfo(stream, null);
        }
    }

    /// <summary>
    /// The deployed app; holds the UI dispatcher.
    /// </summary>
    public class Deployment
    {
        static readonly Deployment current = new Deployment();

        Deployment()
        {
            Dispatcher = new Threading.Dispatcher();
        }

        public static Deployment Current
        {
            get { return current; }
        }

        public Threading.Dispatcher Dispatcher { get; private set; }
    }

    public enum MessageBoxButton
    {
        OK,
        OKCancel
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    /// <summary>
    /// Prints its text and answers as the phone host says (OK by default).
    /// </summary>
    public static class MessageBox
    {
        /// <summary>
        /// Every text shown, in order.
        /// </summary>
        public static readonly List<string> Shown = new List<string>();

        /// <summary>
        /// The answer the user gives to the next message boxes.
        /// </summary>
        public static MessageBoxResult Answer = MessageBoxResult.OK;

        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, string.Empty, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            lock (Shown)
            {
                Shown.Add(messageBoxText);
            }
            Console.WriteLine("MessageBox: " + (string.IsNullOrEmpty(caption) ? "" : caption + ": ") + messageBoxText);
            return button == MessageBoxButton.OK ? MessageBoxResult.OK : Answer;
        }
    }
}

namespace System.Windows.Interop
{
    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(IO.Stream stream, string contentType)
        {
            Stream = stream;
            ContentType = contentType;
        }

        public IO.Stream Stream { get; private set; }
        public string ContentType { get; private set; }
    }
}

namespace System.Windows.Threading
{
    public class DispatcherOperation
    {
    }

    /// <summary>
    /// The one UI thread: runs queued actions in order; CheckAccess is true only on it.
    /// </summary>
    public class Dispatcher
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        int outstanding;

        internal Dispatcher()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    if (Application.Current == null || !Application.Current.RaiseUnhandled(inner))
                    {
                        Console.Error.WriteLine("Unhandled exception on the UI thread: " + inner);
                    }
                }
                finally
                {
                    Interlocked.Decrement(ref outstanding);
                }
            }
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == thread;
        }

        /// <summary>
        /// True while actions are queued or running.
        /// </summary>
        internal bool Busy
        {
            get { return Volatile.Read(ref outstanding) > 0; }
        }

        public DispatcherOperation BeginInvoke(Action a)
        {
            Interlocked.Increment(ref outstanding);
            queue.Add(a);
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            return BeginInvoke(() => d.DynamicInvoke(args));
        }
    }

    /// <summary>
    /// Posts to the UI thread, so that work begun there (a BackgroundWorker's events, say)
    /// reports back there.
    /// </summary>
    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        readonly Dispatcher dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            dispatcher.BeginInvoke(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }

    /// <summary>
    /// Raises Tick on the UI thread every Interval while enabled.
    /// </summary>
    public class DispatcherTimer
    {
        Timer timer;

        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            IsEnabled = true;
            long ms = Math.Max(1, (long)Interval.TotalMilliseconds);
            Timer own = null;
            own = new Timer(_ => Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (IsEnabled && timer == own && Tick != null)
                {
                    Tick(this, EventArgs.Empty);
                }
            }));
            timer = own;
            own.Change(ms, ms);
        }

        public void Stop()
        {
            IsEnabled = false;
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }
    }
}
