// Stand-in for Silverlight's run-time XAML reader (Application.LoadComponent): builds the element
// tree of a component from the XAML embedded in its assembly.
using System;
using System.Collections;
using System.Collections.Generic;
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
                // Attribute-syntax attached properties such as Grid.Row="1" are skipped here, so
                // they keep their defaults; Silverlight sets them through the owner's static Set
                // method.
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
                // An attribute naming no writable property is dropped silently, as is text that
                // TryValue can't convert; Silverlight's parser raises a XamlParseException for
                // both.
                if (property != null && property.CanWrite)
                {
                    object value;
                    if (TryValue(attribute.Value, property.PropertyType, component, out value))
                    {
                        Data.Binding binding = value as Data.Binding;
                        if (binding != null && property.PropertyType != typeof(Data.Binding))
                        {
                            if (target is FrameworkElement)
                            {
                                ((FrameworkElement)target).Bind(property.Name, binding);
                            }
                        }
                        else
                        {
                            property.SetValue(target, value);
                        }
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
                    string propertyName = tag.Substring(tag.LastIndexOf('.') + 1);
                    PropertyInfo property = type.GetProperty(propertyName, Members);
                    Type owner = Resolve(child.Name.Namespace + tag.Substring(0, tag.LastIndexOf('.')));
                    MethodInfo attach = owner == null ? null : owner.GetMethod("Set" + propertyName, BindingFlags.Public | BindingFlags.Static);
                    if (property == null && attach != null)
                    {
                        // An attached property, set through its owner's Set method.
                        foreach (XElement item in child.Elements())
                        {
                            attach.Invoke(null, new[] { target, Create(item, component) });
                        }
                        continue;
                    }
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

        internal static object Create(XElement element, object component)
        {
            Type type = Resolve(element.Name);
            // An unresolved tag yields null, and the caller leaves out the element with its whole
            // subtree; Silverlight throws a XamlParseException for an unknown type.
            if (type == null)
            {
                return null;
            }
            object created = Activator.CreateInstance(type, true);
            DataTemplate template = created as DataTemplate;
            if (template != null)
            {
                // A template's content is made for each item, when it is loaded.
                template.Xml = element.Elements().FirstOrDefault();
                template.Component = component;
                string name = (string)element.Attribute(XamlNs + "Name");
                if (name != null)
                {
                    SetName(template, name, component);
                }
                return created;
            }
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
            // A parent without a ContentProperty drops the child here without a word; Silverlight
            // reports a parse error for content it can't place.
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
                string key = element == null ? null : (string)element.Attribute(XamlNs + "Key") ?? (string)element.Attribute(XamlNs + "Name");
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
                return TryExtension(text, type, component, out value);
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

        /// <summary>
        /// A markup extension: {StaticResource key}, {x:Null}, or {Binding path, Name=value...},
        /// whose values may be extensions too.
        /// </summary>
        static bool TryExtension(string text, Type type, object component, out object value)
        {
            value = null;
            string inner = text.Substring(1, text.Length - 2).Trim();
            int space = inner.IndexOf(' ');
            string name = space < 0 ? inner : inner.Substring(0, space);
            List<string> parts = new List<string>();
            int depth = 0, start = space < 0 ? inner.Length : space + 1;
            for (int i = start; i <= inner.Length; i++)
            {
                if (i == inner.Length || (inner[i] == ',' && depth == 0))
                {
                    if (inner.Substring(start, i - start).Trim().Length > 0)
                    {
                        parts.Add(inner.Substring(start, i - start).Trim());
                    }
                    start = i + 1;
                }
                else if (inner[i] == '{')
                {
                    depth++;
                }
                else if (inner[i] == '}')
                {
                    depth--;
                }
            }
            if (name == "StaticResource" && parts.Count == 1)
            {
                value = FindResource(parts[0], component);
                // A key found nowhere, or a resource of the wrong type, gives false and the
                // property keeps its value; Silverlight throws when a StaticResource can't be
                // found.
                return value != null && type.IsInstanceOfType(value);
            }
            if (name == "x:Null")
            {
                return !type.IsValueType;
            }
            // Other extensions, including ones Silverlight supports such as TemplateBinding and
            // RelativeSource, give false here, so the property is left unset.
            if (name != "Binding")
            {
                return false;
            }
            Data.Binding binding = new Data.Binding();
            foreach (string part in parts)
            {
                int equals = part.IndexOf('=');
                string key = equals < 0 ? "Path" : part.Substring(0, equals).Trim();
                string setting = equals < 0 ? part : part.Substring(equals + 1).Trim();
                PropertyInfo property = typeof(Data.Binding).GetProperty(key);
                object converted;
                if (property != null && TryValue(setting, property.PropertyType == typeof(object) ? typeof(object) : property.PropertyType, component, out converted))
                {
                    property.SetValue(binding, converted);
                }
            }
            value = binding;
            return true;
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
