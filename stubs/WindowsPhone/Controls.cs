// Stand-in for Silverlight's controls (System.Windows.Controls): the properties and events the
// project's pages use. Nothing is drawn; the phone host lists them as text.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    /// <summary>
    /// Children of a panel or items of a list; each added element gets its parent.
    /// </summary>
    public class ElementCollection<T> : Collection<T>
    {
        readonly FrameworkElement owner;

        internal ElementCollection(FrameworkElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            owner.Adopt(item);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            owner.Adopt(item);
            base.SetItem(index, item);
        }
    }

    public class UIElementCollection : ElementCollection<UIElement>
    {
        internal UIElementCollection(FrameworkElement owner) : base(owner)
        {
        }
    }

    public class ItemCollection : ElementCollection<object>
    {
        internal ItemCollection(FrameworkElement owner) : base(owner)
        {
        }
    }

    public class Control : FrameworkElement
    {
        public Brush Foreground { get; set; }
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public double FontSize { get; set; }
        public FontFamily FontFamily { get; set; }
        public FontWeight FontWeight { get; set; }
        public bool IsEnabled { get; set; } = true;
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        object content;

        public object Content
        {
            get { return content; }
            set { content = Adopt(value); }
        }

        internal override IEnumerable<object> LogicalChildren
        {
            get { return content == null ? new object[0] : new[] { content }; }
        }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>
        /// What a tap on the button does.
        /// </summary>
        public void OnClick()
        {
            if (Click != null)
            {
                Click(this, new RoutedEventArgs { OriginalSource = this });
            }
        }
    }

    [ContentProperty("Text")]
    public class TextBlock : FrameworkElement
    {
        /// <summary>
        /// Text is a plain property in this stub, so GetValue and SetValue with TextProperty never
        /// read or change it, unlike Silverlight, where the Text property is stored through
        /// TextProperty.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), null);

        public string Text { get; set; }
        public Brush Foreground { get; set; }
        public double FontSize { get; set; }
        public FontFamily FontFamily { get; set; }
        public FontWeight FontWeight { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public TextWrapping TextWrapping { get; set; }
    }

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Control
    {
        string text = string.Empty;

        public int MaxLength { get; set; }
        public TextWrapping TextWrapping { get; set; }

        public event TextChangedEventHandler TextChanged;

        /// <summary>
        /// Typed text longer than MaxLength is cut, as the phone's box does.
        /// </summary>
        public string Text
        {
            get { return text; }
            set
            {
                text = value ?? string.Empty;
                if (TextChanged != null)
                {
                    TextChanged(this, new TextChangedEventArgs { OriginalSource = this });
                }
            }
        }

        /// <summary>
        /// What typing into the box does: MaxLength caps the text.
        /// </summary>
        public void Type(string typed)
        {
            Text = MaxLength > 0 && typed.Length > MaxLength ? typed.Substring(0, MaxLength) : typed;
        }
    }

    public class PasswordBox : Control
    {
        public string Password { get; set; } = string.Empty;
        public int MaxLength { get; set; }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }

        internal override IEnumerable<object> LogicalChildren
        {
            get { return Children.Cast<object>(); }
        }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Canvas : Panel
    {
    }

    public struct GridLength
    {
        public double Value { get; set; }

        public static GridLength Parse(string text)
        {
            double value;
            return new GridLength { Value = double.TryParse(text.TrimEnd('*'), Globalization.NumberStyles.Float, Globalization.CultureInfo.InvariantCulture, out value) ? value : 1 };
        }
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; }
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; }
    }

    public class Grid : Panel
    {
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();

        /// <summary>
        /// This stub ignores both arguments, so the element keeps no row; Silverlight's Grid.SetRow
        /// stores the value as the element's Grid.Row attached property, which places it in that
        /// row.
        /// </summary>
        public static void SetRow(UIElement element, int value)
        {
        }

        /// <summary>
        /// This stub ignores both arguments, so the element keeps no column; Silverlight's
        /// Grid.SetColumn stores the value as the element's Grid.Column attached property, which
        /// places it in that column.
        /// </summary>
        public static void SetColumn(UIElement element, int value)
        {
        }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        UIElement child;

        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Brush Background { get; set; }

        public UIElement Child
        {
            get { return child; }
            set { child = (UIElement)Adopt(value); }
        }

        internal override IEnumerable<object> LogicalChildren
        {
            get { return child == null ? new object[0] : new object[] { child }; }
        }
    }

    public class ScrollViewer : ContentControl
    {
    }

    public class UserControl : ContentControl
    {
    }

    [ContentProperty("Items")]
    public partial class ItemsControl : Control
    {
        public ItemsControl()
        {
            Items = new ItemCollection(this);
        }

        public ItemCollection Items { get; private set; }
    }
}

namespace System.Windows.Controls.Primitives
{
    /// <summary>
    /// A pop-up over the page; while open the phone host lists it with the page.
    /// </summary>
    [ContentProperty("Child")]
    public class Popup : FrameworkElement
    {
        /// <summary>
        /// The pop-ups open now, oldest first.
        /// </summary>
        public static readonly List<Popup> Open = new List<Popup>();

        UIElement child;
        bool isOpen;

        public double VerticalOffset { get; set; }
        public double HorizontalOffset { get; set; }

        public UIElement Child
        {
            get { return child; }
            set { child = (UIElement)Adopt(value); }
        }

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                isOpen = value;
                lock (Open)
                {
                    Open.Remove(this);
                    if (value)
                    {
                        Open.Add(this);
                    }
                }
            }
        }

        internal override IEnumerable<object> LogicalChildren
        {
            get { return child == null ? new object[0] : new object[] { child }; }
        }
    }
}

namespace System.Windows.Controls
{
    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }
    }
}

namespace System.Windows
{
    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public Exception ErrorException { get; internal set; }
    }

    public delegate void ExceptionRoutedEventHandler(object sender, ExceptionRoutedEventArgs e);
}

namespace System.Windows.Media
{
    public enum MediaElementState
    {
        Closed, Opening, Buffering, Playing, Paused, Stopped
    }
}

namespace System.Windows.Controls
{
    /// <summary>
    /// Plays its source file (an MP3 shipped with the app) for as long as the file lasts, then
    /// raises MediaEnded; raises MediaFailed when the file can't be opened or read.
    /// </summary>
    public class MediaElement : FrameworkElement
    {
        static readonly int[] Mpeg1Layer3Kbps = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        Uri source;
        System.Threading.Timer playing;

        public bool AutoPlay { get; set; } = true;
        public MediaElementState CurrentState { get; private set; } = MediaElementState.Closed;

        public event RoutedEventHandler MediaEnded;
        public event ExceptionRoutedEventHandler MediaFailed;

        public Uri Source
        {
            get { return source; }
            set
            {
                Stop();
                source = value;
                if (AutoPlay && value != null)
                {
                    Play();
                }
            }
        }

        public void Play()
        {
            TimeSpan length;
            try
            {
                length = Duration(source);
            }
            catch (Exception e)
            {
                CurrentState = MediaElementState.Closed;
                Dispatcher.BeginInvoke(() =>
                {
                    if (MediaFailed != null)
                    {
                        MediaFailed(this, new ExceptionRoutedEventArgs { OriginalSource = this, ErrorException = e });
                    }
                });
                return;
            }
            Stop();
            CurrentState = MediaElementState.Playing;
            PhoneStandIn.Hardware.Play(source.OriginalString);
            System.Threading.Timer own = null;
            own = new System.Threading.Timer(_ => Dispatcher.BeginInvoke(() =>
            {
                if (playing == own)
                {
                    Stop();
                    if (MediaEnded != null)
                    {
                        MediaEnded(this, new RoutedEventArgs { OriginalSource = this });
                    }
                }
            }));
            playing = own;
            own.Change(length, System.Threading.Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            if (playing != null)
            {
                playing.Dispose();
                playing = null;
            }
            if (CurrentState == MediaElementState.Playing)
            {
                CurrentState = MediaElementState.Stopped;
            }
        }

        /// <summary>
        /// How long an MPEG-1 Layer III file lasts, from its size and its first frame's bit rate.
        /// </summary>
        static TimeSpan Duration(Uri uri)
        {
            Resources.StreamResourceInfo info = uri == null ? null : Application.GetResourceStream(new Uri(uri.OriginalString.Replace("./", ""), UriKind.Relative));
            if (info == null)
            {
                throw new IO.FileNotFoundException("Media not found: " + uri);
            }
            using (IO.Stream stream = info.Stream)
            {
                byte[] header = new byte[4];
                // Only a file that starts with an MPEG-1 Layer III frame header and has a usable
                // bit-rate index opens in this stub, and its length assumes that rate holds for
                // the whole file; Silverlight's MediaElement also opens other formats it supports.
                if (stream.Read(header, 0, 4) < 4 || header[0] != 0xFF || (header[1] & 0xFE) != 0xFA || (header[2] >> 4) == 0 || (header[2] >> 4) == 15)
                {
                    throw new InvalidOperationException("Not an MPEG-1 Layer III file: " + uri);
                }
                return TimeSpan.FromSeconds(stream.Length * 8.0 / (Mpeg1Layer3Kbps[header[2] >> 4] * 1000));
            }
        }
    }
}

namespace System.Windows
{
    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    /// <summary>
    /// The XAML of a list item, made into elements for each item.
    /// </summary>
    public class DataTemplate
    {
        internal Xml.Linq.XElement Xml;
        internal object Component;

        public DependencyObject LoadContent()
        {
            return Xml == null ? null : (DependencyObject)Markup.XamlLoader.Create(Xml, Component);
        }
    }

    public partial class UIElement
    {
        public event Input.MouseButtonEventHandler MouseLeftButtonDown;
    }
}

namespace System.Windows.Input
{
    public class MouseEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// This stub always gives the point (0, 0), whatever element is passed, unlike Silverlight,
        /// which gives the pointer's position relative to that element.
        /// </summary>
        public Point GetPosition(UIElement relativeTo)
        {
            return new Point();
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}

namespace System.Windows.Controls
{
    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(Collections.IList removedItems, Collections.IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public Collections.IList AddedItems { get; private set; }
        public Collections.IList RemovedItems { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public partial class ItemsControl
    {
        Collections.IEnumerable itemsSource;
        DataTemplate itemTemplate;
        readonly List<FrameworkElement> containers = new List<FrameworkElement>();

        /// <summary>
        /// The data items; each is shown through the item template with itself as data context.
        /// </summary>
        public Collections.IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                // Replacing the items clears a list's selection.
                ListBox list = this as ListBox;
                if (list != null)
                {
                    list.SelectedIndex = -1;
                }
                itemsSource = value;
                Items.Clear();
                if (value != null)
                {
                    // The items are copied once here, so later additions to or removals from an
                    // observable source never reach the list in this stub, unlike Silverlight,
                    // which follows a source's INotifyCollectionChanged events.
                    foreach (object item in value)
                    {
                        Items.Add(item);
                    }
                }
                Generate();
            }
        }

        public DataTemplate ItemTemplate
        {
            get { return itemTemplate; }
            set
            {
                itemTemplate = value;
                Generate();
            }
        }

        void Generate()
        {
            containers.Clear();
            foreach (object item in Items)
            {
                FrameworkElement container = item as FrameworkElement;
                if (container == null)
                {
                    container = (itemTemplate == null ? null : itemTemplate.LoadContent() as FrameworkElement) ?? new TextBlock { Text = Convert.ToString(item) };
                    container.DataContext = item;
                }
                containers.Add((FrameworkElement)Adopt(container));
            }
        }

        internal override IEnumerable<object> LogicalChildren
        {
            get
            {
                if (itemsSource == null)
                {
                    return Items;
                }
                return containers.Cast<object>();
            }
        }
    }

    /// <summary>
    /// A list with one selected item.
    /// </summary>
    public class ListBox : ItemsControl
    {
        int selectedIndex = -1;

        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                object old = SelectedItem;
                selectedIndex = value >= 0 && value < Items.Count ? value : -1;
                object selected = SelectedItem;
                if (!Equals(old, selected) && SelectionChanged != null)
                {
                    SelectionChanged(this, new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, selected == null ? new object[0] : new[] { selected }));
                }
            }
        }

        public object SelectedItem
        {
            get { return selectedIndex >= 0 ? Items[selectedIndex] : null; }
            set { SelectedIndex = value == null ? -1 : Items.IndexOf(value); }
        }
    }

    public class ProgressBar : Control
    {
        double value;

        public double Minimum { get; set; }
        public double Maximum { get; set; } = 100;
        public bool IsIndeterminate { get; set; }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        public double Value
        {
            get { return value; }
            set
            {
                double old = this.value;
                // Value is kept as given, even outside Minimum and Maximum, in this stub, unlike
                // Silverlight's RangeBase, which coerces it into that range.
                this.value = value;
                if (old != value && ValueChanged != null)
                {
                    ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(old, value));
                }
            }
        }
    }
}
