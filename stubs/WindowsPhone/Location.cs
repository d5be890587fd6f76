// Stand-in for the phone's location, network information, touch and bitmap APIs
// (System.Device.Location, Microsoft.Phone.Net.NetworkInformation, touch input,
// WriteableBitmap) and the map control's geometry types. Positions, network changes and touches
// come from the phone host through PhoneStandIn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using PhoneStandIn;

namespace System.Device.Location
{
    /// <summary>
    /// A WGS84 position; NaN parts are unknown.
    /// </summary>
    public class GeoCoordinate : IEquatable<GeoCoordinate>
    {
        public static readonly GeoCoordinate Unknown = new GeoCoordinate();

        public GeoCoordinate()
        {
            Latitude = Longitude = Altitude = HorizontalAccuracy = VerticalAccuracy = Speed = Course = double.NaN;
        }

        public GeoCoordinate(double latitude, double longitude) : this(latitude, longitude, double.NaN)
        {
        }

        public GeoCoordinate(double latitude, double longitude, double altitude) : this(latitude, longitude, altitude, double.NaN, double.NaN, double.NaN, double.NaN)
        {
        }

        public GeoCoordinate(double latitude, double longitude, double altitude, double horizontalAccuracy, double verticalAccuracy, double speed, double course)
        {
            // Only latitude and longitude are range-checked here. System.Device's GeoCoordinate
            // also throws ArgumentOutOfRangeException for a negative horizontal or vertical
            // accuracy, a negative speed, or a course outside 0 to 360.
            if (latitude < -90 || latitude > 90 || longitude < -180 || longitude > 180)
            {
                throw new ArgumentOutOfRangeException("latitude/longitude");
            }
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
            HorizontalAccuracy = horizontalAccuracy;
            VerticalAccuracy = verticalAccuracy;
            Speed = speed;
            Course = course;
        }

        /// <summary>
        /// These setters accept any value. In System.Device, the Latitude and Longitude setters
        /// throw ArgumentOutOfRangeException outside ±90 and ±180, so here an out-of-range position
        /// can still be set after construction.
        /// </summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double HorizontalAccuracy { get; set; }
        public double VerticalAccuracy { get; set; }
        public double Speed { get; set; }
        public double Course { get; set; }

        public bool IsUnknown
        {
            get { return double.IsNaN(Latitude) || double.IsNaN(Longitude); }
        }

        /// <summary>
        /// The great-circle distance in metres.
        /// </summary>
        public double GetDistanceTo(GeoCoordinate other)
        {
            // If either coordinate is unknown, its NaN parts flow through and the result is NaN.
            // System.Device throws ArgumentException for an unknown coordinate instead.
            double f1 = Latitude * Math.PI / 180, f2 = other.Latitude * Math.PI / 180;
            double df = f2 - f1, dl = (other.Longitude - Longitude) * Math.PI / 180;
            double a = Math.Sin(df / 2) * Math.Sin(df / 2) + Math.Cos(f1) * Math.Cos(f2) * Math.Sin(dl / 2) * Math.Sin(dl / 2);
            return 6371000 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        public bool Equals(GeoCoordinate other)
        {
            return other != null && Latitude.Equals(other.Latitude) && Longitude.Equals(other.Longitude);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as GeoCoordinate);
        }

        public override int GetHashCode()
        {
            return Latitude.GetHashCode() ^ Longitude.GetHashCode();
        }

        public override string ToString()
        {
            return IsUnknown ? "Unknown" : Latitude.ToString(Globalization.CultureInfo.InvariantCulture) + ", " + Longitude.ToString(Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class GeoPosition<T>
    {
        public GeoPosition()
        {
        }

        public GeoPosition(DateTimeOffset timestamp, T position)
        {
            Timestamp = timestamp;
            Location = position;
        }

        public DateTimeOffset Timestamp { get; set; }
        public T Location { get; set; }
    }

    public enum GeoPositionStatus
    {
        Ready,
        Initializing,
        NoData,
        Disabled
    }

    public enum GeoPositionAccuracy
    {
        Default,
        High
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status)
        {
            Status = status;
        }

        public GeoPositionStatus Status { get; private set; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position)
        {
            Position = position;
        }

        public GeoPosition<T> Position { get; private set; }
    }

    public interface IGeoPositionWatcher<T>
    {
        GeoPosition<T> Position { get; }
        GeoPositionStatus Status { get; }
        event EventHandler<GeoPositionChangedEventArgs<T>> PositionChanged;
        event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;
        void Start();
        void Start(bool suppressPermissionPrompt);
        bool TryStart(bool suppressPermissionPrompt, TimeSpan timeout);
        void Stop();
    }

    /// <summary>
    /// The phone's location: started, it is Initializing until the first fix the phone host
    /// gives (PhoneStandIn.Hardware.ReportPosition), then Ready with each fix.
    /// </summary>
    public class GeoCoordinateWatcher : IGeoPositionWatcher<GeoCoordinate>, IDisposable
    {
        bool started;

        public GeoCoordinateWatcher() : this(GeoPositionAccuracy.Default)
        {
        }

        /// <summary>
        /// desiredAccuracy is ignored in this stub. System.Device keeps it in a DesiredAccuracy
        /// property, which this class does not have.
        /// </summary>
        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy)
        {
            Position = new GeoPosition<GeoCoordinate>(DateTimeOffset.MinValue, GeoCoordinate.Unknown);
            Status = GeoPositionStatus.Disabled;
            Hardware.PositionReported += OnPosition;
        }

        public GeoPosition<GeoCoordinate> Position { get; private set; }
        public GeoPositionStatus Status { get; private set; }

        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;
        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;

        public void Start()
        {
            Start(false);
        }

        /// <summary>
        /// suppressPermissionPrompt is ignored and no permission is asked. Status moves to
        /// Initializing at once and stays there until the phone host reports a fix.
        /// </summary>
        public void Start(bool suppressPermissionPrompt)
        {
            started = true;
            SetStatus(GeoPositionStatus.Initializing);
        }

        /// <summary>
        /// This returns true at once without waiting for a fix, so Status is still Initializing on
        /// return. System.Device blocks for up to timeout and reports whether the watcher started.
        /// </summary>
        public bool TryStart(bool suppressPermissionPrompt, TimeSpan timeout)
        {
            Start(suppressPermissionPrompt);
            return true;
        }

        public void Stop()
        {
            started = false;
            SetStatus(GeoPositionStatus.Disabled);
        }

        void SetStatus(GeoPositionStatus status)
        {
            if (Status != status)
            {
                Status = status;
                if (StatusChanged != null)
                {
                    StatusChanged(this, new GeoPositionStatusChangedEventArgs(status));
                }
            }
        }

        void OnPosition(GeoCoordinate location)
        {
            if (!started)
            {
                return;
            }
            SetStatus(GeoPositionStatus.Ready);
            Position = new GeoPosition<GeoCoordinate>(DateTimeOffset.UtcNow, location);
            if (PositionChanged != null)
            {
                PositionChanged(this, new GeoPositionChangedEventArgs<GeoCoordinate>(Position));
            }
        }

        public void Dispose()
        {
            Hardware.PositionReported -= OnPosition;
        }
    }
}

namespace Microsoft.Phone.Controls.Maps
{
    /// <summary>
    /// A rectangle of latitudes and longitudes.
    /// </summary>
    public class LocationRect
    {
        public LocationRect()
        {
        }

        public LocationRect(double north, double west, double south, double east)
        {
            North = north;
            West = west;
            South = south;
            East = east;
        }

        public double North { get; set; }
        public double West { get; set; }
        public double South { get; set; }
        public double East { get; set; }
    }
}

namespace Microsoft.Phone.Controls.Maps.Design
{
    /// <summary>
    /// Reads a location written as "latitude,longitude".
    /// </summary>
    public class LocationConverter : System.ComponentModel.TypeConverter
    {
    }
}

namespace Microsoft.Phone.Controls.Maps.Core
{
    /// <summary>
    /// The map control's core types; the namespace is imported by the project's files.
    /// </summary>
    public enum MapMode
    {
        Road
    }
}

namespace Microsoft.Phone.Controls.Maps.Platform
{
    /// <summary>
    /// The map service's platform types; the namespace is imported by the project's files.
    /// </summary>
    public class Location
    {
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        None,
        Ethernet,
        Wireless80211,
        MobileBroadbandGsm,
        MobileBroadbandCdma
    }

    public class NetworkInterfaceInfo
    {
        internal NetworkInterfaceInfo(NetworkInterfaceType type)
        {
            InterfaceType = type;
        }

        public NetworkInterfaceType InterfaceType { get; private set; }
    }

    public class NetworkNotificationEventArgs : EventArgs
    {
        internal NetworkNotificationEventArgs(NetworkInterfaceInfo networkInterface)
        {
            NetworkInterface = networkInterface;
        }

        public NetworkInterfaceInfo NetworkInterface { get; private set; }
    }

    /// <summary>
    /// The phone's network connection, as the phone host sets it (PhoneStandIn.Hardware).
    /// </summary>
    public static class DeviceNetworkInformation
    {
        public static event EventHandler<NetworkNotificationEventArgs> NetworkAvailabilityChanged;

        internal static void Raise(NetworkInterfaceType type)
        {
            if (NetworkAvailabilityChanged != null)
            {
                NetworkAvailabilityChanged(null, new NetworkNotificationEventArgs(new NetworkInterfaceInfo(type)));
            }
        }
    }

    public static class NetworkInterface
    {
        public static NetworkInterfaceType NetworkInterfaceType
        {
            get { return Hardware.Network; }
        }
    }
}

namespace System.ComponentModel
{
    /// <summary>
    /// Code runs on the phone here, never in a design tool.
    /// </summary>
    public static class DesignerProperties
    {
        public static bool IsInDesignTool
        {
            get { return false; }
        }
    }
}

namespace System.Windows.Automation.Peers
{
    /// <summary>
    /// Accessibility peers; the namespace is imported by the project's files.
    /// </summary>
    public abstract class AutomationPeer
    {
    }
}

namespace Microsoft.Xna.Framework.Input.Touch
{
    /// <summary>
    /// XNA's touch panel; the namespace is imported by the project's files.
    /// </summary>
    public static class TouchPanel
    {
    }
}

namespace System.Windows
{
    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

    public struct Rect
    {
        /// <summary>
        /// A negative width or height is stored as given, whereas Silverlight's Rect throws
        /// ArgumentException for it. Only Left and Top carry the origin; there are no X and Y
        /// properties.
        /// </summary>
        public Rect(double x, double y, double width, double height)
        {
            Left = x;
            Top = y;
            Width = width;
            Height = height;
        }

        public double Left { get; private set; }
        public double Top { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }
    }

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        internal SizeChangedEventArgs(Size newSize)
        {
            NewSize = newSize;
        }

        public Size NewSize { get; private set; }
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public partial class FrameworkElement
    {
        double width = double.NaN;
        double height = double.NaN;

        public event SizeChangedEventHandler SizeChanged;
        public event RoutedEventHandler Unloaded;

        /// <summary>
        /// With no layout here, an element is as large as it is set to be.
        /// </summary>
        public double Width
        {
            get { return width; }
            set
            {
                width = value;
                Resize();
            }
        }

        public double Height
        {
            get { return height; }
            set
            {
                height = value;
                Resize();
            }
        }

        /// <summary>
        /// SizeChanged is raised on every Width or Height set, even when the value is unchanged and
        /// before any layout. Silverlight raises it after layout, and only when the rendered size
        /// differs.
        /// </summary>
        void Resize()
        {
            ActualWidth = double.IsNaN(width) ? 0 : width;
            ActualHeight = double.IsNaN(height) ? 0 : height;
            if (SizeChanged != null)
            {
                SizeChanged(this, new SizeChangedEventArgs(new Size(ActualWidth, ActualHeight)));
            }
        }

        /// <summary>
        /// Nothing is laid out here, so every element sits at the host's origin.
        /// </summary>
        public Media.GeneralTransform TransformToVisual(UIElement visual)
        {
            return new Media.GeneralTransform();
        }
    }

    public partial class UIElement
    {
        public Media.CacheMode CacheMode { get; set; }
    }
}

namespace System.Windows.Media
{
    public class CacheMode
    {
    }

    public class BitmapCache : CacheMode
    {
    }

    public class GeneralTransform
    {
        public Point Transform(Point point)
        {
            return point;
        }
    }

    public static class VisualTreeHelper
    {
        /// <summary>
        /// The elements of a subtree under a point, topmost (last drawn) first; with no layout
        /// here, every element covers the whole subtree.
        /// </summary>
        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Point intersectingPoint, UIElement subtree)
        {
            List<UIElement> all = new List<UIElement>();
            Collect(subtree as FrameworkElement, all);
            all.Reverse();
            return all;
        }

        static void Collect(FrameworkElement element, List<UIElement> all)
        {
            if (element == null || element.Visibility == Visibility.Collapsed)
            {
                return;
            }
            all.Add(element);
            foreach (object child in element.LogicalChildren)
            {
                Collect(child as FrameworkElement, all);
            }
        }
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// A bitmap whose pixels code writes; Invalidate marks it drawn again.
    /// </summary>
    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }
        public int[] Pixels { get; private set; }

        /// <summary>
        /// How many times it has been redrawn.
        /// </summary>
        public int Invalidations { get; private set; }

        public void Invalidate()
        {
            Invalidations++;
        }
    }
}

namespace System.Windows.Input
{
    public enum TouchAction
    {
        Down = 1,
        Move = 2,
        Up = 3
    }

    public class TouchDevice
    {
        public int Id { get; set; }
    }

    public class TouchPoint
    {
        public TouchPoint(int id, TouchAction action, Point position)
        {
            TouchDevice = new TouchDevice { Id = id };
            Action = action;
            Position = position;
            // Every touch gets a fixed 10 by 10 size here. On the phone, the size comes from the
            // touch panel's contact.
            Size = new Size(10, 10);
        }

        public TouchDevice TouchDevice { get; private set; }
        public TouchAction Action { get; private set; }
        public Point Position { get; private set; }
        public Size Size { get; private set; }
    }

    public class TouchPointCollection : List<TouchPoint>
    {
    }

    public class TouchFrameEventArgs : EventArgs
    {
        readonly TouchPoint[] points;

        internal TouchFrameEventArgs(TouchPoint[] points)
        {
            this.points = points;
        }

        /// <summary>
        /// The frame's touches; with no layout, positions are the same relative to any element.
        /// </summary>
        public TouchPointCollection GetTouchPoints(UIElement relativeTo)
        {
            TouchPointCollection collection = new TouchPointCollection();
            collection.AddRange(points);
            return collection;
        }
    }

    public delegate void TouchFrameEventHandler(object sender, TouchFrameEventArgs e);

    /// <summary>
    /// The touch screen: each frame of touches the phone host gives (Screen.Touch).
    /// </summary>
    public static class Touch
    {
        public static event TouchFrameEventHandler FrameReported;

        internal static void Report(TouchPoint[] points)
        {
            if (FrameReported != null)
            {
                FrameReported(null, new TouchFrameEventArgs(points));
            }
        }
    }
}

namespace Microsoft.Devices.Sensors
{
    public class CompassReading
    {
        public double TrueHeading { get; internal set; }
    }

    public class SensorReadingEventArgs<T> : EventArgs
    {
        public T SensorReading { get; internal set; }
    }

    public class CalibrationEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The phone's compass: started, it reads each heading the phone host gives
    /// (PhoneStandIn.Hardware.ReportCompass) and raises Calibrate when the host says it needs
    /// calibrating (Hardware.RequestCompassCalibration).
    /// </summary>
    public class Compass
    {
        bool started;

        public Compass()
        {
            Hardware.CompassReported += OnHeading;
            Hardware.CompassCalibrationRequested += OnCalibration;
        }

        public bool IsDataValid
        {
            get { return CurrentValue != null; }
        }

        public CompassReading CurrentValue { get; private set; }

        public event EventHandler<SensorReadingEventArgs<CompassReading>> CurrentValueChanged;
        public event EventHandler<CalibrationEventArgs> Calibrate;

        public void Start()
        {
            started = true;
        }

        public void Stop()
        {
            started = false;
        }

        void OnHeading(double trueHeading)
        {
            if (!started)
            {
                return;
            }
            CurrentValue = new CompassReading { TrueHeading = trueHeading };
            if (CurrentValueChanged != null)
            {
                CurrentValueChanged(this, new SensorReadingEventArgs<CompassReading> { SensorReading = CurrentValue });
            }
        }

        void OnCalibration()
        {
            if (started && Calibrate != null)
            {
                Calibrate(this, new CalibrationEventArgs());
            }
        }
    }
}

namespace PhoneStandIn
{
    public static partial class Hardware
    {
        public static event Action<double> CompassReported;
        public static event Action CompassCalibrationRequested;

        /// <summary>
        /// A heading from the phone's compass, in degrees from true north.
        /// </summary>
        public static void ReportCompass(double trueHeading)
        {
            if (CompassReported != null)
            {
                CompassReported(trueHeading);
            }
        }

        /// <summary>
        /// The phone's compass needs calibrating.
        /// </summary>
        public static void RequestCompassCalibration()
        {
            if (CompassCalibrationRequested != null)
            {
                CompassCalibrationRequested();
            }
        }

        /// <summary>
        /// The phone's network connection.
        /// </summary>
        public static Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType Network { get; private set; } = Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType.Wireless80211;

        public static event Action<System.Device.Location.GeoCoordinate> PositionReported;

        /// <summary>
        /// A position fix from the phone's GPS.
        /// </summary>
        public static void ReportPosition(System.Device.Location.GeoCoordinate location)
        {
            if (PositionReported != null)
            {
                PositionReported(location);
            }
        }

        /// <summary>
        /// The phone moves to another network.
        /// </summary>
        public static void SetNetwork(Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType type)
        {
            Network = type;
            Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.Raise(type);
        }
    }

    public static partial class Screen
    {
        /// <summary>
        /// A frame of touches on the screen, on the UI thread.
        /// </summary>
        public static void Touch(params System.Windows.Input.TouchPoint[] points)
        {
            Run(() => System.Windows.Input.Touch.Report(points));
            Idle();
        }
    }
}
