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
    public static class Screen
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
        /// Waits until what the UI thread has queued so far has run.
        /// </summary>
        public static void Idle()
        {
            Run(() => { });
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
        /// Taps a button, found by its key or its text.
        /// </summary>
        public static void Tap(string key)
        {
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
        }
    }
}
