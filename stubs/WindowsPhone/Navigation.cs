// Stand-in for the phone's page navigation: the frame with its back stack, the pages' navigation
// hooks and the Back key.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;

namespace System.Windows.Navigation
{
    public enum NavigationMode
    {
        New,
        Back,
        Forward,
        Refresh,
        Reset
    }

    /// <summary>
    /// Holds only the URI, content and mode; the phone's class also has IsNavigationInitiator,
    /// which is missing here.
    /// </summary>
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri, object content, NavigationMode mode)
        {
            Uri = uri;
            Content = content;
            NavigationMode = mode;
        }

        public Uri Uri { get; private set; }
        public object Content { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    /// <summary>
    /// This lacks the phone's IsCancelable and IsNavigationInitiator. The frame here honours Cancel
    /// on every navigation, Back included, whereas on the phone some navigations cannot be
    /// cancelled.
    /// </summary>
    public class NavigatingCancelEventArgs : CancelEventArgs
    {
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode)
        {
            Uri = uri;
            NavigationMode = mode;
        }

        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    /// <summary>
    /// A page left by a forward navigation, kept to come back to.
    /// </summary>
    public class JournalEntry
    {
        internal JournalEntry(Uri source, Page page)
        {
            Source = source;
            Page = page;
        }

        public Uri Source { get; private set; }
        internal Page Page { get; private set; }
    }

    /// <summary>
    /// The query string of the URI a page was reached by.
    /// </summary>
    public class NavigationContext
    {
        internal NavigationContext(Uri uri)
        {
            QueryString = new Dictionary<string, string>();
            string text = uri.OriginalString;
            int query = text.IndexOf('?');
            if (query < 0)
            {
                return;
            }
            foreach (string pair in text.Substring(query + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string key = Uri.UnescapeDataString(equals < 0 ? pair : pair.Substring(0, equals));
                QueryString[key] = equals < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(equals + 1));
            }
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }

    /// <summary>
    /// A page's way to its frame.
    /// </summary>
    public class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool CanGoBack
        {
            get { return frame.CanGoBack; }
        }

        public IEnumerable<JournalEntry> BackStack
        {
            get { return frame.BackStack; }
        }

        public Uri Source
        {
            get { return frame.Source; }
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }

        public void GoBack()
        {
            frame.GoBack();
        }

        public JournalEntry RemoveBackEntry()
        {
            return frame.RemoveBackEntry();
        }

        public event NavigatedEventHandler Navigated
        {
            add { frame.Navigated += value; }
            remove { frame.Navigated -= value; }
        }
    }
}

namespace System.Windows.Controls
{
    /// <summary>
    /// A page: its navigation hooks are called by the frame.
    /// </summary>
    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        internal void NavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void NavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }

        internal void NavigatingFrom(NavigatingCancelEventArgs e)
        {
            OnNavigatingFrom(e);
        }
    }
}

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// The members run 0 to 6 here. The phone's values are bit flags: PortraitUp and PortraitDown
    /// carry the Portrait bit, and LandscapeLeft and LandscapeRight the Landscape bit. So a test
    /// such as (o &amp; PageOrientation.Landscape) != 0 holds for LandscapeLeft on the phone, but
    /// here 4 &amp; 2 gives 0.
    /// </summary>
    public enum PageOrientation
    {
        None, Portrait, Landscape, PortraitUp, PortraitDown, LandscapeLeft, LandscapeRight
    }

    public enum SupportedPageOrientation
    {
        Portrait = 1, Landscape = 2, PortraitOrLandscape = 3
    }

    /// <summary>
    /// A phone page: adds the Back key.
    /// </summary>
    public class PhoneApplicationPage : Page
    {
        public PageOrientation Orientation { get; set; }
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public Microsoft.Phone.Shell.IApplicationBar ApplicationBar { get; set; }
        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();

        public event EventHandler<CancelEventArgs> BackKeyPress;

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
            if (BackKeyPress != null)
            {
                BackKeyPress(this, e);
            }
        }

        internal void BackKey(CancelEventArgs e)
        {
            OnBackKeyPress(e);
        }
    }

    /// <summary>
    /// The app's frame: shows one page at a time, keeps the pages left behind on its back stack.
    /// Navigation is asynchronous, as on the phone: it runs on the UI thread after the caller's
    /// code, and a newer request replaces one not yet run.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        static readonly XNamespace XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        readonly List<JournalEntry> backStack = new List<JournalEntry>();
        object pending;

        /// <summary>
        /// The constructor records the first frame made as the static Root, a member the phone's
        /// frame does not have; Phone.Frame reads the app's frame from it.
        /// </summary>
        public PhoneApplicationFrame()
        {
            if (Root == null)
            {
                Root = this;
            }
        }

        /// <summary>
        /// The first frame the app made: the one the phone navigates to the start page.
        /// </summary>
        public static PhoneApplicationFrame Root { get; internal set; }

        public Uri Source { get; private set; }
        public PageOrientation Orientation { get; set; } = PageOrientation.Portrait;

        public bool CanGoBack
        {
            get { return backStack.Count > 0; }
        }

        public IEnumerable<JournalEntry> BackStack
        {
            get { return backStack.AsEnumerable().Reverse().ToList(); }
        }

        public event NavigatedEventHandler Navigated;
        public event NavigatingCancelEventHandler Navigating;
        public event NavigationFailedEventHandler NavigationFailed;

        public bool Navigate(Uri source)
        {
            Request(source, NavigationMode.New);
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack)
            {
                throw new InvalidOperationException("Cannot go back");
            }
            Request(backStack[backStack.Count - 1].Source, NavigationMode.Back);
        }

        public JournalEntry RemoveBackEntry()
        {
            if (!CanGoBack)
            {
                return null;
            }
            JournalEntry entry = backStack[backStack.Count - 1];
            backStack.RemoveAt(backStack.Count - 1);
            return entry;
        }

        void Request(Uri source, NavigationMode mode)
        {
            object request = new object();
            pending = request;
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (pending == request)
                {
                    pending = null;
                    Run(source, mode);
                }
            });
        }

        void Run(Uri source, NavigationMode mode)
        {
            Page current = Content as Page;
            NavigatingCancelEventArgs navigating = new NavigatingCancelEventArgs(source, mode);
            if (Navigating != null)
            {
                Navigating(this, navigating);
            }
            if (!navigating.Cancel && current != null)
            {
                current.NavigatingFrom(navigating);
            }
            if (navigating.Cancel)
            {
                return;
            }
            Page page;
            if (mode == NavigationMode.Back)
            {
                page = backStack[backStack.Count - 1].Page;
                backStack.RemoveAt(backStack.Count - 1);
            }
            else
            {
                try
                {
                    page = CreatePage(source);
                }
                catch (Exception e)
                {
                    Exception error = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    NavigationFailedEventArgs failed = new NavigationFailedEventArgs(source, error);
                    if (NavigationFailed != null)
                    {
                        NavigationFailed(this, failed);
                    }
                    if (!failed.Handled)
                    {
                        throw;
                    }
                    return;
                }
                if (current != null)
                {
                    backStack.Add(new JournalEntry(Source, current));
                }
            }
            NavigationEventArgs args = new NavigationEventArgs(source, page, mode);
            if (current != null)
            {
                current.NavigatedFrom(args);
            }
            Source = source;
            Content = page;
            page.NavigationService = new NavigationService(this);
            page.NavigationContext = new NavigationContext(source);
            if (Navigated != null)
            {
                Navigated(this, args);
            }
            page.NavigatedTo(args);
            page.RaiseLoaded();
        }

        /// <summary>
        /// Creates the x:Class of the page XAML a URI names.
        /// </summary>
        static Page CreatePage(Uri source)
        {
            string path;
            Assembly assembly = System.Windows.Markup.XamlLoader.SplitUri(source.OriginalString, out path);
            using (Stream stream = System.Windows.Markup.XamlLoader.OpenComponent(source.OriginalString))
            {
                if (stream == null)
                {
                    throw new InvalidOperationException("No XAML at " + source.OriginalString);
                }
                string className = (string)XDocument.Load(stream).Root.Attribute(XamlNs + "Class");
                return (Page)Activator.CreateInstance(assembly.GetType(className, true));
            }
        }

        /// <summary>
        /// The Back key: the page may cancel it; otherwise the frame goes back, and with nothing
        /// to go back to the app closes (false).
        /// </summary>
        internal bool PressBack()
        {
            CancelEventArgs args = new CancelEventArgs();
            PhoneApplicationPage page = Content as PhoneApplicationPage;
            if (page != null)
            {
                page.BackKey(args);
            }
            if (args.Cancel)
            {
                return true;
            }
            if (!CanGoBack)
            {
                return false;
            }
            GoBack();
            return true;
        }
    }
}
