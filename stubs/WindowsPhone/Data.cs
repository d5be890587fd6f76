// Stand-in for Silverlight's dependency properties and data binding (System.Windows.Data):
// property values with change callbacks, a data context that children inherit, and bindings
// that read a path from their source when they are set and when the data context changes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public struct DependencyPropertyChangedEventArgs
    {
        public DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) : this(defaultValue, null)
        {
        }

        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) : this(null, propertyChangedCallback)
        {
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    /// <summary>
    /// A property whose value an element keeps for it, with a default and a change callback.
    /// </summary>
    public class DependencyProperty
    {
        DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            Metadata = metadata ?? new PropertyMetadata(null);
        }

        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
        public Type OwnerType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }

        internal object DefaultValue
        {
            get
            {
                object value = Metadata.DefaultValue;
                return value == null && PropertyType.IsValueType ? Activator.CreateInstance(PropertyType) : value;
            }
        }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty(name, propertyType, ownerType, typeMetadata);
        }
    }

    public partial class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }

        /// <summary>
        /// Sets the value and calls the property's change callback when it changed.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            values[dp] = value;
            if (Equals(old, value))
            {
                return;
            }
            if (dp.Metadata.PropertyChangedCallback != null)
            {
                dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(dp, old, value));
            }
            FrameworkElement element = this as FrameworkElement;
            if (element != null)
            {
                element.WriteBack(dp.Name, value);
            }
        }
    }

    public class PropertyPath
    {
        public PropertyPath(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    public partial class FrameworkElement
    {
        object dataContext;
        bool hasDataContext;
        readonly List<KeyValuePair<string, Data.Binding>> bindings = new List<KeyValuePair<string, Data.Binding>>();

        /// <summary>
        /// The element's own data context, else its parent's.
        /// </summary>
        public object DataContext
        {
            get { return hasDataContext ? dataContext : Parent != null ? Parent.DataContext : null; }
            set
            {
                dataContext = value;
                hasDataContext = true;
                RefreshBindings();
            }
        }

        public void SetBinding(DependencyProperty dp, Data.Binding binding)
        {
            Bind(dp.Name, binding);
        }

        internal void Bind(string property, Data.Binding binding)
        {
            bindings.RemoveAll(b => b.Key == property);
            bindings.Add(new KeyValuePair<string, Data.Binding>(property, binding));
            ComponentModel.INotifyPropertyChanged notifying = binding.Source as ComponentModel.INotifyPropertyChanged;
            // Only a Source set on the binding itself is watched for changes in this stub; a
            // data-context source that raises PropertyChanged is read again only when a
            // DataContext is set, unlike Silverlight, which follows changes of any source.
            if (notifying != null && binding.Mode != Data.BindingMode.OneTime)
            {
                // The source tells of its changes; the target follows.
                notifying.PropertyChanged += (sender, e) =>
                {
                    if (binding.Path != null && binding.Path.Path.Split('.')[0] == e.PropertyName)
                    {
                        Apply(property, binding);
                    }
                };
            }
            Apply(property, binding);
        }

        /// <summary>
        /// A two-way binding writes a changed target value back to its source.
        /// </summary>
        internal void WriteBack(string property, object value)
        {
            foreach (KeyValuePair<string, Data.Binding> pair in bindings)
            {
                Data.Binding binding = pair.Value;
                // Only a binding with its own Source and a one-step path writes back in this stub;
                // Silverlight also writes a two-way binding back to a data-context source and
                // along a dotted path.
                if (pair.Key == property && binding.Mode == Data.BindingMode.TwoWay && binding.Source != null && binding.Path != null && !binding.Path.Path.Contains("."))
                {
                    PropertyInfo target = binding.Source.GetType().GetProperty(binding.Path.Path);
                    if (target != null && target.CanWrite && !Equals(target.GetValue(binding.Source), value))
                    {
                        target.SetValue(binding.Source, value);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the element's bound properties, and its children's, from their sources again.
        /// </summary>
        internal void RefreshBindings()
        {
            foreach (KeyValuePair<string, Data.Binding> binding in bindings.ToArray())
            {
                Apply(binding.Key, binding.Value);
            }
            foreach (object child in LogicalChildren)
            {
                FrameworkElement element = child as FrameworkElement;
                if (element != null)
                {
                    element.RefreshBindings();
                }
            }
        }

        void Apply(string property, Data.Binding binding)
        {
            object source = binding.Source ?? DataContext;
            if (source == null)
            {
                return;
            }
            object value = source;
            if (binding.Path != null && !string.IsNullOrEmpty(binding.Path.Path) && binding.Path.Path != ".")
            {
                foreach (string part in binding.Path.Path.Split('.'))
                {
                    PropertyInfo step = value == null ? null : value.GetType().GetProperty(part);
                    value = step == null ? null : step.GetValue(value);
                }
            }
            PropertyInfo target = GetType().GetProperty(property);
            if (target == null)
            {
                return;
            }
            if (value != null && !target.PropertyType.IsInstanceOfType(value) && target.PropertyType == typeof(string))
            {
                value = Convert.ToString(value, CultureInfo.CurrentCulture);
            }
            if (value == null || target.PropertyType.IsInstanceOfType(value))
            {
                target.SetValue(this, value);
            }
        }
    }
}

namespace System.Windows.Data
{
    public enum BindingMode
    {
        OneWay = 1,
        OneTime = 2,
        TwoWay = 3
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>
    /// Reads a property path from a source: the binding's Source, or the target's data context.
    /// </summary>
    public class Binding
    {
        public Binding()
        {
        }

        public Binding(string path)
        {
            Path = new PropertyPath(path);
        }

        public PropertyPath Path { get; set; }
        public object Source { get; set; }
        public BindingMode Mode { get; set; }
    }
}
