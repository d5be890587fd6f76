// The stand-in phone's own side, which the real platform has no API for: the device's settings,
// and the user at the screen (listing what is shown, tapping and typing). The phone host, the
// examples and the tests act as the user through it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PhoneStandIn
{
    /// <summary>
    /// The stand-in device's settings: a value set here, else the environment variable
    /// PHONE_&lt;key&gt;, else the default.
    /// </summary>
    public static class Device
    {
        static readonly Dictionary<string, string> values = new Dictionary<string, string>
        {
            { "DeviceName", "StandInPhone" },
            { "DeviceManufacturer", "StandIn" },
            { "DeviceUniqueId", "stand-in-device-1" },
            { "IMEI", "356938035643809" },
            { "IMSI", "244051234567890" },
            { "MCC", "244" },
            { "MNC", "5" },
            { "LAC", "4021" },
            { "CellId", "12345" },
            { "ObexPhoneAddress", "00:11:22:AA:BB:CC" },
            { "ObexPhonebook", "phonebook.vcf" },
            { "ObexPasskey", "" }
        };

        public static string Get(string key)
        {
            lock (values)
            {
                string value;
                return Environment.GetEnvironmentVariable("PHONE_" + key) ?? (values.TryGetValue(key, out value) ? value : null);
            }
        }

        public static void Set(string key, string value)
        {
            lock (values)
            {
                values[key] = value;
            }
        }
    }

    /// <summary>
    /// The user at the screen. Every action runs on the UI thread and waits for it.
    /// </summary>
    public static partial class Screen
    {
        /// <summary>
        /// Runs an action on the UI thread and waits; its exception is thrown here.
        /// </summary>
        public static void Run(Action action)
        {
            Run<object>(() =>
            {
                action();
                return null;
            });
        }

        public static T Run<T>(Func<T> func)
        {
            if (Deployment.Current.Dispatcher.CheckAccess())
            {
                return func();
            }
            T result = default(T);
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
            return result;
        }

        /// <summary>
        /// Puts an element on screen as the app's root visual, raising its Loaded events.
        /// </summary>
        public static void Show(FrameworkElement element)
        {
            Run(() =>
            {
                Application.Current.RootVisual = element;
                element.RaiseLoaded();
            });
            Idle();
        }

        /// <summary>
        /// Waits until the UI thread has run all it has queued, and what that queued in turn.
        /// </summary>
        public static void Idle()
        {
            if (Deployment.Current.Dispatcher.CheckAccess())
            {
                return;
            }
            while (Deployment.Current.Dispatcher.Busy)
            {
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// What is on screen: the open pop-ups, newest first, then the app's root visual.
        /// </summary>
        static List<FrameworkElement> Roots()
        {
            List<FrameworkElement> roots;
            lock (Popup.Open)
            {
                roots = Popup.Open.Cast<FrameworkElement>().Reverse().ToList();
            }
            FrameworkElement visual = Application.Current == null ? null : Application.Current.RootVisual as FrameworkElement;
            if (visual != null)
            {
                roots.Add(visual);
            }
            return roots;
        }

        /// <summary>
        /// Every element on screen, in order, with the key it is found by: its name, or its type
        /// and number ("TextBox#1") where it has none.
        /// </summary>
        static List<KeyValuePair<string, FrameworkElement>> Elements()
        {
            List<KeyValuePair<string, FrameworkElement>> all = new List<KeyValuePair<string, FrameworkElement>>();
            Dictionary<string, int> counts = new Dictionary<string, int>();
            foreach (FrameworkElement root in Roots())
            {
                Walk(root, all, counts);
            }
            return all;
        }

        static void Walk(FrameworkElement element, List<KeyValuePair<string, FrameworkElement>> all, Dictionary<string, int> counts)
        {
            string type = element.GetType().Name;
            int count;
            counts[type] = counts.TryGetValue(type, out count) ? count + 1 : 1;
            all.Add(new KeyValuePair<string, FrameworkElement>(string.IsNullOrEmpty(element.Name) ? type + "#" + counts[type] : element.Name, element));
            foreach (FrameworkElement child in element.LogicalChildren.OfType<FrameworkElement>())
            {
                Walk(child, all, counts);
            }
        }

        /// <summary>
        /// The text an element shows, or null where it shows none.
        /// </summary>
        static string TextOf(FrameworkElement element)
        {
            foreach (string property in new[] { "Text", "Password", "Content", "Header", "Source", "SelectedIndex", "Value", "IsChecked" })
            {
                PropertyInfo info = element.GetType().GetProperty(property);
                if (info != null)
                {
                    object value = info.GetValue(element);
                    return value is FrameworkElement ? null : property == "Password" ? new string('*', ((string)value ?? "").Length) : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            return null;
        }

        /// <summary>
        /// One line per named or text-showing element: key, type, text, and whether it is
        /// hidden or disabled.
        /// </summary>
        public static string Describe()
        {
            return Run(() =>
            {
                StringBuilder text = new StringBuilder();
                foreach (KeyValuePair<string, FrameworkElement> pair in Elements())
                {
                    string shown = TextOf(pair.Value);
                    if (shown == null && string.IsNullOrEmpty(pair.Value.Name))
                    {
                        continue;
                    }
                    Control control = pair.Value as Control;
                    text.AppendFormat("  {0} ({1})", pair.Key, pair.Value.GetType().Name);
                    if (shown != null)
                    {
                        text.AppendFormat(": \"{0}\"", shown.Replace("\n", "\\n"));
                    }
                    PropertyInfo foreground = pair.Value.GetType().GetProperty("Foreground");
                    System.Windows.Media.SolidColorBrush brush = foreground == null ? null : foreground.GetValue(pair.Value) as System.Windows.Media.SolidColorBrush;
                    if (brush != null && !brush.Color.Equals(System.Windows.Media.Colors.White))
                    {
                        text.Append(" [colour " + brush.Color + "]");
                    }
                    if (IsHidden(pair.Value))
                    {
                        text.Append(" [hidden]");
                    }
                    if (control != null && !control.IsEnabled)
                    {
                        text.Append(" [disabled]");
                    }
                    text.AppendLine();
                }
                foreach (Microsoft.Phone.Shell.ApplicationBarMenuItem item in AppBarItems())
                {
                    text.AppendFormat("  {0} ({1}){2}", item.Text, item.GetType().Name, item.IsEnabled ? "" : " [disabled]").AppendLine();
                }
                return text.ToString();
            });
        }

        static bool IsHidden(FrameworkElement element)
        {
            for (; element != null; element = element.Parent)
            {
                if (element.Visibility == Visibility.Collapsed)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The element found by its key, or by its text for a button.
        /// </summary>
        public static FrameworkElement Find(string key)
        {
            return Run(() =>
            {
                List<KeyValuePair<string, FrameworkElement>> all = Elements();
                FrameworkElement found = all.Where(p => p.Key == key).Select(p => p.Value).FirstOrDefault()
                    ?? all.Where(p => p.Value is Button && TextOf(p.Value) == key).Select(p => p.Value).FirstOrDefault();
                if (found == null)
                {
                    throw new KeyNotFoundException("Nothing on screen is called " + key);
                }
                return found;
            });
        }

        /// <summary>
        /// The application bar's buttons and, where its menu is enabled, menu items of the page
        /// shown, while the bar is visible.
        /// </summary>
        static List<Microsoft.Phone.Shell.ApplicationBarMenuItem> AppBarItems()
        {
            Microsoft.Phone.Controls.PhoneApplicationFrame frame = Application.Current == null ? null : Application.Current.RootVisual as Microsoft.Phone.Controls.PhoneApplicationFrame;
            Microsoft.Phone.Controls.PhoneApplicationPage page = frame == null ? null : frame.Content as Microsoft.Phone.Controls.PhoneApplicationPage;
            Microsoft.Phone.Shell.IApplicationBar bar = page == null ? null : page.ApplicationBar;
            List<Microsoft.Phone.Shell.ApplicationBarMenuItem> items = new List<Microsoft.Phone.Shell.ApplicationBarMenuItem>();
            if (bar != null && bar.IsVisible)
            {
                items.AddRange(bar.Buttons.OfType<Microsoft.Phone.Shell.ApplicationBarMenuItem>());
                if (bar.IsMenuEnabled)
                {
                    items.AddRange(bar.MenuItems.OfType<Microsoft.Phone.Shell.ApplicationBarMenuItem>());
                }
            }
            return items;
        }

        /// <summary>
        /// Taps a button, found by its key or its text, or an application bar item by its text.
        /// </summary>
        public static void Tap(string key)
        {
            Microsoft.Phone.Shell.ApplicationBarMenuItem barItem = Run(() => AppBarItems().FirstOrDefault(i => i.Text == key));
            if (barItem != null)
            {
                Run(() =>
                {
                    if (barItem.IsEnabled)
                    {
                        barItem.OnClick();
                    }
                });
                Idle();
                return;
            }
            Button button = Find(key) as Button;
            if (button == null)
            {
                throw new InvalidOperationException(key + " is not a button");
            }
            Run(() =>
            {
                if (button.IsEnabled)
                {
                    button.OnClick();
                }
            });
            Idle();
        }

        /// <summary>
        /// Selects the item at an index of a list.
        /// </summary>
        public static void Select(string key, int index)
        {
            FrameworkElement element = Find(key);
            Run(() => element.GetType().GetProperty("SelectedIndex").SetValue(element, index));
            Idle();
        }

        /// <summary>
        /// Types text into a text or password box.
        /// </summary>
        public static void Type(string key, string text)
        {
            FrameworkElement element = Find(key);
            Run(() =>
            {
                TextBox box = element as TextBox;
                if (box != null)
                {
                    box.Type(text);
                }
                else
                {
                    ((PasswordBox)element).Password = text;
                }
            });
            Idle();
        }
    }

    /// <summary>
    /// The phone's hardware, as the phone host works it: the headset socket and the keys.
    /// Native driver stand-ins listen here.
    /// </summary>
    public static partial class Hardware
    {
        public static bool HeadsetPlugged { get; private set; }

        /// <summary>
        /// Where sound goes: "default", "earpiece" or "loudspeaker".
        /// </summary>
        public static string AudioOutput { get; set; } = "default";

        /// <summary>
        /// The system volume, from 0 to 0xFFFFFFFF.
        /// </summary>
        public static uint Volume { get; set; } = 0x80000000;

        /// <summary>
        /// Every sound played, as "file on output", in order.
        /// </summary>
        public static readonly List<string> Played = new List<string>();

        public static void Play(string sound)
        {
            lock (Played)
            {
                Played.Add(sound + " on " + AudioOutput);
            }
        }

        public static event Action<bool> HeadsetChanged;
        public static event Action<string> KeyPressed;

        public static void PlugHeadset(bool plugged)
        {
            HeadsetPlugged = plugged;
            if (HeadsetChanged != null)
            {
                HeadsetChanged(plugged);
            }
        }

        public static void PressKey(string key)
        {
            if (KeyPressed != null)
            {
                KeyPressed(key);
            }
        }
    }

    /// <summary>
    /// Creates the coclass of a native DLL's stand-in by its class id, as COM activation does
    /// for the phone's `new CoClass()`; null where ComBridge.RegisterComDll has not found it.
    /// </summary>
    public static class ComActivator
    {
        public static object CreateInstance(Guid clsid)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.IsDefined(typeof(NativeStandInAttribute), false))
                {
                    continue;
                }
                foreach (Type type in assembly.GetTypes())
                {
                    if (type.IsClass && type.IsDefined(typeof(System.Runtime.InteropServices.GuidAttribute), false) && type.GUID == clsid)
                    {
                        return Activator.CreateInstance(type, true);
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The phone that runs an app: starts it from its assembly, sends it to the background and
    /// back, and presses its Back key.
    /// </summary>
    public static class Phone
    {
        /// <summary>
        /// Creates the app's App, raises Launching, and navigates its frame to the start page
        /// that its WMAppManifest.xml names.
        /// </summary>
        public static Application Start(string appAssembly)
        {
            Assembly assembly = Assembly.Load(appAssembly);
            Type appType = assembly.GetTypes().First(t => typeof(Application).IsAssignableFrom(t));
            string startPage;
            using (System.IO.Stream manifest = assembly.GetManifestResourceStream("WMAppManifest.xml"))
            {
                startPage = (string)System.Xml.Linq.XDocument.Load(manifest).Descendants().First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage");
            }
            Application app = Screen.Run(() =>
            {
                Microsoft.Phone.Controls.PhoneApplicationFrame.Root = null;
                Popup.Open.Clear();
                Microsoft.Phone.Shell.PhoneApplicationService.Current.State.Clear();
                Application created = (Application)Activator.CreateInstance(appType);
                Microsoft.Phone.Controls.PhoneApplicationFrame frame = Frame ?? new Microsoft.Phone.Controls.PhoneApplicationFrame();
                if (created.RootVisual == null)
                {
                    created.RootVisual = frame;
                }
                Microsoft.Phone.Shell.PhoneApplicationService.Current.RaiseLaunching();
                frame.Navigate(new Uri("/" + startPage, UriKind.Relative));
                return created;
            });
            Screen.Idle();
            return app;
        }

        public static Microsoft.Phone.Controls.PhoneApplicationFrame Frame
        {
            get { return Microsoft.Phone.Controls.PhoneApplicationFrame.Root; }
        }

        /// <summary>
        /// The Back key; false when it closed the app.
        /// </summary>
        public static bool Back()
        {
            bool open = Screen.Run(() => Frame.PressBack());
            if (!open)
            {
                Screen.Run(() =>
                {
                    Microsoft.Phone.Shell.PhoneApplicationService.Current.RaiseClosing();
                    Application.Current.Terminate();
                });
            }
            Screen.Idle();
            return open;
        }

        /// <summary>
        /// The user leaves the app (Start key): the page is left, its navigating event first, and
        /// Deactivated raised.
        /// </summary>
        public static void Deactivate()
        {
            Screen.Run(() =>
            {
                Page page = Frame.Content as Page;
                if (page != null)
                {
                    page.NavigatingFrom(new System.Windows.Navigation.NavigatingCancelEventArgs(new Uri("app://external/"), System.Windows.Navigation.NavigationMode.New));
                    page.NavigatedFrom(new System.Windows.Navigation.NavigationEventArgs(new Uri("app://external/"), null, System.Windows.Navigation.NavigationMode.New));
                }
                Microsoft.Phone.Shell.PhoneApplicationService.Current.RaiseDeactivated();
            });
        }

        /// <summary>
        /// The user returns to the app: Activated raised and the page arrived at again.
        /// </summary>
        public static void Activate()
        {
            Screen.Run(() =>
            {
                Microsoft.Phone.Shell.PhoneApplicationService.Current.RaiseActivated();
                Page page = Frame.Content as Page;
                if (page != null)
                {
                    page.NavigatedTo(new System.Windows.Navigation.NavigationEventArgs(Frame.Source, page, System.Windows.Navigation.NavigationMode.Back));
                }
            });
            Screen.Idle();
        }
    }
}
