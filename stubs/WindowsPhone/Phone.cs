// Stand-in for the phone APIs (Microsoft.Phone.*, the phone's isolated-storage settings, the
// package's XML resolver and HttpUtility).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using PhoneStandIn;

namespace Microsoft.Phone.Shell
{
    /// <summary>
    /// The app's lifetime service; State survives deactivation but not termination.
    /// </summary>
    public partial class PhoneApplicationService
    {
        static PhoneApplicationService current = new PhoneApplicationService();

        public PhoneApplicationService()
        {
            current = this;
        }

        public static PhoneApplicationService Current
        {
            get { return current; }
        }

        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching()
        {
            if (Launching != null)
            {
                Launching(this, new LaunchingEventArgs());
            }
        }

        internal void RaiseActivated()
        {
            if (Activated != null)
            {
                // Instance preservation is always reported as true here; on the phone
                // IsApplicationInstancePreserved is false when the app was tombstoned and has to
                // restore its state.
                Activated(this, new ActivatedEventArgs { IsApplicationInstancePreserved = true });
            }
        }

        internal void RaiseDeactivated()
        {
            if (Deactivated != null)
            {
                Deactivated(this, new DeactivatedEventArgs());
            }
        }

        internal void RaiseClosing()
        {
            if (Closing != null)
            {
                Closing(this, new ClosingEventArgs());
            }
        }
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
        public bool IsApplicationInstancePreserved { get; internal set; }
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }
}

namespace Microsoft.Phone.Info
{
    /// <summary>
    /// The device's name, maker and unique id, from the stand-in device's settings.
    /// </summary>
    public static class DeviceExtendedProperties
    {
        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            // Any name found in the Device settings answers here, as a string. On the phone only
            // its documented property names answer, and figures such as DeviceTotalMemory come
            // back as numbers.
            string value = Device.Get(propertyName);
            propertyValue = value;
            if (value != null && propertyName == "DeviceUniqueId")
            {
                using (SHA1 sha = SHA1.Create())
                {
                    propertyValue = sha.ComputeHash(Encoding.UTF8.GetBytes(value));
                }
            }
            return value != null;
        }

        public static object GetValue(string propertyName)
        {
            object value;
            if (!TryGetValue(propertyName, out value))
            {
                throw new ArgumentOutOfRangeException(propertyName);
            }
            return value;
        }
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// The app's settings, kept in its isolated store; written by Save and when the program ends
    /// normally.
    /// </summary>
    public class IsolatedStorageSettings : Dictionary<string, object>
    {
        const string FileName = "__ApplicationSettings";
        static IsolatedStorageSettings applicationSettings;

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null)
                {
                    applicationSettings = Load();
                    // The phone writes the settings when the app closes.
                    AppDomain.CurrentDomain.ProcessExit += (sender, e) => applicationSettings.Save();
                }
                return applicationSettings;
            }
        }

        public bool Contains(string key)
        {
            return ContainsKey(key);
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object stored;
            bool found = base.TryGetValue(key, out stored) && stored is T;
            value = found ? (T)stored : default(T);
            return found;
        }

        /// <summary>
        /// Writes every setting with its type, as the phone's DataContract store does.
        /// </summary>
        public void Save()
        {
            // Other threads may change a setting meanwhile: the settings are copied, again if a
            // change interrupted the copy.
            List<KeyValuePair<string, object>> pairs = null;
            while (pairs == null)
            {
                try
                {
                    pairs = this.Where(pair => pair.Value != null).ToList();
                }
                catch (InvalidOperationException)
                {
                }
            }
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, object> pair in pairs)
            {
                StringBuilder xml = new StringBuilder();
                using (XmlWriter writer = XmlWriter.Create(xml))
                {
                    new DataContractSerializer(pair.Value.GetType()).WriteObject(writer, pair.Value);
                }
                lines.Add(Convert.ToBase64String(Encoding.UTF8.GetBytes(pair.Key)) + " " + pair.Value.GetType().AssemblyQualifiedName + " " + Convert.ToBase64String(Encoding.UTF8.GetBytes(xml.ToString())));
            }
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamWriter writer = new StreamWriter(store.OpenFile(FileName, FileMode.Create)))
            {
                lines.ForEach(writer.WriteLine);
            }
        }

        static IsolatedStorageSettings Load()
        {
            IsolatedStorageSettings settings = new IsolatedStorageSettings();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                {
                    return settings;
                }
                using (StreamReader reader = new StreamReader(store.OpenFile(FileName, FileMode.Open)))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] parts = line.Split(' ');
                        Type type = Type.GetType(string.Join(" ", parts, 1, parts.Length - 2));
                        if (type == null)
                        {
                            continue;
                        }
                        using (XmlReader xml = XmlReader.Create(new StringReader(Encoding.UTF8.GetString(Convert.FromBase64String(parts[parts.Length - 1])))))
                        {
                            settings[Encoding.UTF8.GetString(Convert.FromBase64String(parts[0]))] = new DataContractSerializer(type).ReadObject(xml);
                        }
                    }
                }
            }
            return settings;
        }
    }
}

namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlEncode(string url)
        {
            return WebUtility.UrlEncode(url);
        }

        public static string UrlDecode(string url)
        {
            return WebUtility.UrlDecode(url);
        }
    }
}

namespace System.Xml
{
    /// <summary>
    /// Resolves relative paths to files of the app's package.
    /// </summary>
    public class XmlXapResolver : XmlResolver
    {
        public override Uri ResolveUri(Uri baseUri, string relativeUri)
        {
            return new Uri(relativeUri, UriKind.RelativeOrAbsolute);
        }

        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            System.Windows.Resources.StreamResourceInfo info = System.Windows.Application.GetResourceStream(absoluteUri);
            if (info == null)
            {
                throw new FileNotFoundException("Not in the app package: " + absoluteUri.OriginalString);
            }
            return info.Stream;
        }
    }
}

namespace Microsoft.Devices
{
    public enum DeviceType
    {
        Emulator,
        Device
    }

    /// <summary>
    /// The kind of phone the app runs on: the stand-in is a device, so the native paths run.
    /// </summary>
    public static class Environment
    {
        /// <summary>
        /// This is settable and defaults to Device here; on the phone DeviceType is read-only and
        /// reports Emulator when running in the emulator.
        /// </summary>
        public static DeviceType DeviceType { get; set; } = DeviceType.Device;
    }
}

namespace Microsoft.Phone.InteropServices
{
    /// <summary>
    /// Registers a native COM DLL of the app: 0 where its stand-in is present (an assembly of
    /// the DLL's name, or one already loaded, marked NativeStandIn for it), else the "module not
    /// found" error.
    /// </summary>
    public static class ComBridge
    {
        public const uint ModuleNotFound = 0x8007007E;

        public static uint RegisterComDll(string componentDll, Guid clsid)
        {
            try
            {
                System.Reflection.Assembly.Load(System.IO.Path.GetFileNameWithoutExtension(componentDll));
            }
            catch (System.IO.IOException)
            {
            }
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (PhoneStandIn.NativeStandInAttribute standIn in assembly.GetCustomAttributes(typeof(PhoneStandIn.NativeStandInAttribute), false))
                {
                    if (string.Equals(standIn.Dll, componentDll, StringComparison.OrdinalIgnoreCase))
                    {
                        return 0;
                    }
                }
            }
            return ModuleNotFound;
        }
    }
}

namespace PhoneStandIn
{
    /// <summary>
    /// Marks an assembly that holds the stand-in of a native DLL.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class NativeStandInAttribute : Attribute
    {
        public NativeStandInAttribute(string dll)
        {
            Dll = dll;
        }

        public string Dll { get; private set; }
    }
}

namespace Microsoft.Phone.BackgroundTransfer
{
    public enum TransferStatus
    {
        None,
        Transferring,
        Waiting,
        WaitingForWiFi,
        WaitingForExternalPower,
        WaitingForExternalPowerDueToBatterySaverMode,
        WaitingForNonVoiceBlockingNetwork,
        Paused,
        Completed,
        Unknown
    }
}

namespace Microsoft.Phone.Tasks
{
    /// <summary>
    /// The phone's connection settings; the namespace is imported by the project's files.
    /// </summary>
    public class ConnectionSettingsTask
    {
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public partial class PhoneApplicationService
    {
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
    }

    public interface IApplicationBarMenuItem
    {
        string Text { get; set; }
        bool IsEnabled { get; set; }
        event EventHandler Click;
    }

    /// <summary>
    /// A page's application bar: icon buttons and menu items, tapped by their text.
    /// </summary>
    public interface IApplicationBar
    {
        System.Collections.IList Buttons { get; }
        System.Collections.IList MenuItems { get; }
        bool IsVisible { get; set; }
        bool IsMenuEnabled { get; set; }
    }

    public class ApplicationBar : IApplicationBar
    {
        /// <summary>
        /// Buttons take any number of items here; the phone's application bar allows at most four
        /// buttons and throws on a fifth.
        /// </summary>
        public System.Collections.IList Buttons { get; } = new List<object>();
        public System.Collections.IList MenuItems { get; } = new List<object>();
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
    }

    public class ApplicationBarMenuItem : IApplicationBarMenuItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;

        public event EventHandler Click;

        /// <summary>
        /// What a tap on it does.
        /// </summary>
        internal void OnClick()
        {
            if (Click != null)
            {
                Click(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// This derives from ApplicationBarMenuItem here, so an icon button also passes casts and
    /// OfType filters for menu items. On the phone the two classes are separate and only share the
    /// menu item interface.
    /// </summary>
    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }
}

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// The toolkit's frame with page transitions; nothing is animated here.
    /// </summary>
    public class TransitionFrame : PhoneApplicationFrame
    {
    }

    public class MenuItem : System.Windows.Controls.ContentControl
    {
        public object Header { get; set; }

        /// <summary>
        /// Nothing in this stub raises Click, unlike the toolkit's menu item, which raises it when
        /// the item is tapped.
        /// </summary>
        public event System.Windows.RoutedEventHandler Click;
    }

    /// <summary>
    /// The toolkit's context menu, shown on tap and hold.
    /// </summary>
    public class ContextMenu : System.Windows.Controls.ItemsControl
    {
        public double VerticalOffset { get; set; }
    }

    public static class ContextMenuService
    {
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<System.Windows.DependencyObject, ContextMenu> menus = new System.Runtime.CompilerServices.ConditionalWeakTable<System.Windows.DependencyObject, ContextMenu>();

        public static void SetContextMenu(System.Windows.DependencyObject element, ContextMenu value)
        {
            menus.AddOrUpdate(element, value);
            ((System.Windows.FrameworkElement)element).Adopt(value);
        }

        public static ContextMenu GetContextMenu(System.Windows.DependencyObject element)
        {
            ContextMenu menu;
            return menus.TryGetValue(element, out menu) ? menu : null;
        }
    }
}
