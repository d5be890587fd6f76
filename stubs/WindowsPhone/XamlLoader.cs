// Stand-in for Silverlight's run-time XAML reader (Application.LoadComponent): builds the element
// tree of a component from the XAML embedded in its assembly.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    /// <summary>
    /// Creates elements by tag, converts attribute text to property values, wires event
    /// attributes to the component's handlers, nests children and records names.
    /// </summary>
    public static class XamlLoader
    {
        static readonly XNamespace XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>
        /// The CLR namespaces that the default XAML namespace stands for.
        /// </summary>
        static readonly string[] DefaultNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives",
            "System.Windows.Media", "System.Windows.Media.Imaging", "System.Windows.Shapes",
            "System.Windows.Media.Animation", "System.Windows.Navigation", "System.Windows.Data"
        };

        const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// The assembly a "/Assembly;component/path" URI names, and the path in it; a plain path
        /// names the app's own assembly.
        /// </summary>
        internal static Assembly SplitUri(string uri, out string path)
        {
            uri = uri.Split('?')[0].TrimStart('/');
            int marker = uri.IndexOf(";component/", StringComparison.Ordinal);
            if (marker < 0)
            {
                path = uri;
                return Application.Current != null ? Application.Current.GetType().Assembly : null;
            }
            string name = uri.Substring(0, marker);
            path = uri.Substring(marker + ";component/".Length);
            Assembly found = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
            try
            {
                return found ?? Assembly.Load(name);
            }
            catch (IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// A resource embedded in the assembly a URI names, or null.
        /// </summary>
        internal static Stream OpenComponent(string uri)
        {
            string path;
            Assembly assembly = SplitUri(uri, out path);
            return assembly == null ? null : assembly.GetManifestResourceStream(path);
        }

        public static void Load(object component, Uri xamlUri)
        {
            using (Stream stream = OpenComponent(xamlUri.OriginalString))
            {
                if (stream == null)
                {
                    throw new IOException("XAML not found: " + xamlUri.OriginalString);
                }
                XElement root = XDocument.Load(stream).Root;
                FrameworkElement scope = component as FrameworkElement;
                if (scope != null)
                {
                    scope.NameScope = new System.Collections.Generic.Dictionary<string, object>();
                }
                Fill(root, component, component);
            }
        }

        /// <summary>
        /// Sets an element's attributes and children.
        /// </summary>
        static void Fill(XElement element, object target, object component)
        {
            Type type = target.GetType();
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration)
                {
                    continue;
                }
                string local = attribute.Name.LocalName;
                if (attribute.Name.Namespace == XamlNs || local == "Name")
                {
                    if (local == "Name")
                    {
                        SetName(target, attribute.Value, component);
                    }
                    continue;
                }
                if (local.Contains("."))
                {
                    continue;
                }
                EventInfo ev = type.GetEvent(local);
                if (ev != null)
                {
                    MethodInfo handler = component.GetType().GetMethod(attribute.Value, Members);
                    ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, component, handler));
                    continue;
                }
                PropertyInfo property = type.GetProperty(local, Members);
                if (property != null && property.CanWrite)
                {
                    object value;
                    if (TryValue(attribute.Value, property.PropertyType, component, out value))
                    {
                        property.SetValue(target, value);
                    }
                }
            }
            foreach (XNode node in element.Nodes())
            {
                XElement child = node as XElement;
                if (child == null)
                {
                    XText text = node as XText;
                    if (text != null && text.Value.Trim().Length > 0)
                    {
                        AddContent(target, text.Value.Trim(), null);
                    }
                    continue;
                }
                string tag = child.Name.LocalName;
                if (tag.Contains("."))
                {
                    PropertyInfo property = type.GetProperty(tag.Substring(tag.LastIndexOf('.') + 1), Members);
                    if (property == null)
                    {
                        continue;
                    }
                    object current = property.GetValue(target);
                    foreach (XElement item in child.Elements())
                    {
                        object created = Create(item, component);
                        if (created == null)
                        {
                            continue;
                        }
                        if (current is ResourceDictionary || (current is IList && !(created is IList)))
                        {
                            Add(current, created, item);
                        }
                        else if (property.CanWrite)
                        {
                            property.SetValue(target, created);
                            current = created;
                        }
                    }
                    continue;
                }
                object childObject = Create(child, component);
                if (childObject != null)
                {
                    AddContent(target, childObject, child);
                }
            }
        }

        static void SetName(object target, string name, object component)
        {
            FrameworkElement element = target as FrameworkElement;
            if (element != null)
            {
                element.Name = name;
            }
            FrameworkElement scope = component as FrameworkElement;
            if (scope != null && scope.NameScope != null)
            {
                scope.NameScope[name] = target;
            }
        }

        static object Create(XElement element, object component)
        {
            Type type = Resolve(element.Name);
            if (type == null)
            {
                return null;
            }
            object created = Activator.CreateInstance(type, true);
            Fill(element, created, component);
            return created;
        }

        /// <summary>
        /// The type of a tag: a clr-namespace prefix names its namespace (and assembly), the
        /// default namespace the stand-in's System.Windows namespaces.
        /// </summary>
        static Type Resolve(XName name)
        {
            string xmlns = name.NamespaceName;
            string[] namespaces = DefaultNamespaces;
            if (xmlns.StartsWith("clr-namespace:"))
            {
                namespaces = new[] { xmlns.Substring("clr-namespace:".Length).Split(';')[0] };
            }
            foreach (string ns in namespaces)
            {
                string full = ns + "." + name.LocalName;
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type type = assembly.GetType(full);
                    if (type != null)
                    {
                        return type;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Places a child in the property that its parent's ContentProperty names.
        /// </summary>
        static void AddContent(object parent, object child, XElement element)
        {
            if (parent is ResourceDictionary || parent is IList)
            {
                Add(parent, child, element);
                return;
            }
            ContentPropertyAttribute content = parent.GetType().GetCustomAttribute<ContentPropertyAttribute>(true);
            if (content == null)
            {
                return;
            }
            PropertyInfo property = parent.GetType().GetProperty(content.Name, Members);
            object current = property.GetValue(parent);
            if (current is IList && !(child is string))
            {
                ((IList)current).Add(child);
            }
            else
            {
                object value;
                if (child is string && TryValue((string)child, property.PropertyType, parent, out value))
                {
                    child = value;
                }
                property.SetValue(parent, child);
            }
        }

        static void Add(object collection, object child, XElement element)
        {
            ResourceDictionary dictionary = collection as ResourceDictionary;
            if (dictionary != null)
            {
                string key = element == null ? null : (string)element.Attribute(XamlNs + "Key");
                dictionary[key ?? child.GetType().FullName] = child;
            }
            else
            {
                ((IList)collection).Add(child);
            }
        }

        /// <summary>
        /// Converts attribute text to a property's type; false where the stand-in has no use for
        /// it (an unknown resource or markup extension, a value it can't read).
        /// </summary>
        static bool TryValue(string text, Type type, object component, out object value)
        {
            value = null;
            if (text.StartsWith("{") && !text.StartsWith("{}"))
            {
                string[] parts = text.Trim('{', '}').Split(new[] { ' ' }, 2);
                if (parts[0] == "StaticResource" && parts.Length == 2)
                {
                    value = FindResource(parts[1].Trim(), component);
                    return value != null && type.IsInstanceOfType(value);
                }
                return parts[0] == "x:Null" && !type.IsValueType;
            }
            if (text.StartsWith("{}"))
            {
                text = text.Substring(2);
            }
            try
            {
                value = Convert(text, Nullable.GetUnderlyingType(type) ?? type);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        static object FindResource(string key, object component)
        {
            for (FrameworkElement element = component as FrameworkElement; element != null; element = element.Parent)
            {
                if (element.Resources.Contains(key))
                {
                    return element.Resources[key];
                }
            }
            Application app = component as Application ?? Application.Current;
            return app == null ? null : app.Resources[key];
        }

        static object Convert(string text, Type type)
        {
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(double) && text == "Auto")
            {
                return double.NaN;
            }
            if (type.IsPrimitive)
            {
                return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            if (type == typeof(Uri))
            {
                return new Uri(text, UriKind.RelativeOrAbsolute);
            }
            if (type == typeof(Media.ImageSource))
            {
                return new Media.Imaging.BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            }
            MethodInfo parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (parse != null)
            {
                return parse.Invoke(null, new object[] { text });
            }
            return Activator.CreateInstance(type, text);
        }
    }
}
