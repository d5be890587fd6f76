/*
 * Wraps a native map behind a Silverlight user control for Windows Phone, exposing camera state
 * (center, heading, pitch, zoom scale, scheme, landmarks) as dependency properties. The change
 * callback of each camera property passes the change to a MapControlImpl instance, together with a
 * tag that names the property. That instance holds the map state and the underlying COM.IMap.
 * Commands such as MoveTo, coordinate conversion, map objects, points of interest, guidance and
 * gestures are forwarded to the same instance or its map. Internal Notify and AnimationDone
 * methods raise the public events, and the constructor binds connection and sensor flags to
 * objects held by RuntimeSingleton.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;
using MeldaNia.COM;
using MeldaNia;
using System;
using System.Device.Location;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Windows.Automation.Peers;
using Microsoft.Phone.Controls.Maps;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows.Threading;
using Microsoft.Xna.Framework.Audio;
using System.Runtime.CompilerServices;


namespace MeldaNia
{
    public partial class MapControl : System.Windows.Controls.UserControl
    {
        #region Animation
        /// <summary>
        /// Animation style passed through both MoveTo overloads to the implementation; this class
        /// only forwards the value and never reads it.
        /// </summary>
        public enum Animation
        {
            None,
            Linear,
            Bow,
        }
        #endregion

        #region Constants
        /// <summary>
        /// Maxmimum pitch supported (degrees)
        /// </summary>
        public const int MaxPitch = 75;

        /// <summary>
        /// Mininum pitch supported (degrees)
        /// </summary>
        public const int MinPitch = 0;

        /// <summary>
        /// Maximum map heading supported (degrees)
        /// </summary>
        public const int MaxHeading = 359;

        /// <summary>
        /// Minimum map heading supported (degrees)
        /// </summary>
        public const int MinHeading = 0;
        #endregion

        #region Events
        /// <summary>
        /// Raised by AnimationDone with empty EventArgs, so subscribers learn nothing about the
        /// finished move from the event itself; the Target properties or the live properties give
        /// the state.
        /// </summary>
        public event System.EventHandler<System.EventArgs> AnimationDoneEvent;
        #endregion

        #region DependencyProperty implementation

        #region Center DependencyProperty
        /// <summary>
        /// The change callback makes every effective change of Center, whether from SetValue, a
        /// binding or XAML, run OnCenterChanged on the owning instance; the default coordinate
        /// applies until a value is set and does not by itself fire the callback.
        /// </summary>
        public static readonly DependencyProperty CenterProperty = DependencyProperty.Register("Center",
                                                                            typeof(GeoCoordinate),
                                                                            typeof(MapControl),
                                                                            new PropertyMetadata(new GeoCoordinate(52.530104, 13.385269),
                                                                            delegate(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((MapControl)d).OnCenterChanged(e); }
                                                                            ));

        #endregion

        #region Heading DependencyProperty
        /// <summary>
        /// Heading starts at 0 and its callback routes changes to the implementation with the
        /// HeadingChanged tag; nothing in this class clamps it to MinHeading..MaxHeading.
        /// </summary>
        public static readonly DependencyProperty HeadingProperty = DependencyProperty.Register("Heading",
                                                                            typeof(int),
                                                                            typeof(MapControl),
                                                                            new PropertyMetadata(0,
                                                                                delegate(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((MapControl)d).OnHeadingChanged(e); }
                                                                            ));
        #endregion

        #region HorizonHeight DependencyProperty
        /// <summary>
        /// Registered with only a callback and no explicit default; the CLR wrapper below has a
        /// getter but no setter, so writing it takes SetValue on HorizonHeightProperty.
        /// </summary>
        public static readonly DependencyProperty HorizonHeightProperty = DependencyProperty.Register("HorizonHeight",
                                                                            typeof(int),
                                                                            typeof(MapControl),
                                                                            new PropertyMetadata(delegate(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((MapControl)d).OnHorizonHeightChanged(e); }
                                                                            ));
        #endregion

        #region MaxZoomScale DependencyProperty
        /// <summary>
        /// Like HorizonHeight, this has a callback but only a getter in its wrapper, so the value
        /// is written through SetValue on MaxZoomScaleProperty.
        /// </summary>
        public static readonly DependencyProperty MaxZoomScaleProperty = DependencyProperty.Register("MaxZoomScale",
                                                                            typeof(int),
                                                                            typeof(MapControl),
                                                                            new PropertyMetadata(delegate(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((MapControl)d).OnMaxZoomScaleChanged(e); }
                                                                            ));
        #endregion

        #region Pitch DependencyProperty
        /// <summary>
        /// Pitch defaults to 0; values are not limited to MinPitch..MaxPitch here before the
        /// callback forwards them.
        /// </summary>
        public static readonly DependencyProperty PitchProperty = DependencyProperty.Register("Pitch",
                                                                            typeof(int),
                                                                            typeof(MapControl),
                                                                            new PropertyMetadata(0,
                                                                                delegate(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((MapControl)d).OnPitchChanged(e); }
                                                                            ));
        #endregion

        #region ZoomScale DependencyProperty
        /// <summary>
        /// ZoomScale defaults to 100; the callback only informs the implementation, while
        /// subscribers to ZoomScaleChanged hear of changes through NotifyOnZoomScaleChanged.
        /// </summary>
        public static readonly DependencyProperty ZoomScaleProperty = DependencyProperty.Register("ZoomScale",
                                                                            typeof(int),
                                                                            typeof(MapControl),
                                                                            new PropertyMetadata(100,
                                                                                delegate(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((MapControl)d).OnZoomScaleChanged(e); }
                                                                            ));
        #endregion

        #region LandmarksVisibility DependencyProperty
        /// <summary>
        /// Landmarks start hidden (false); changes are forwarded with the
        /// LandmarksVisibilityChanged tag.
        /// </summary>
        public static readonly DependencyProperty LandmarksVisibilityProperty = DependencyProperty.Register("LandmarksVisibility",
                                                                            typeof(bool),
                                                                            typeof(MapControl),
                                                                            new PropertyMetadata(false,
                                                                                delegate(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((MapControl)d).OnLandmarksVisibilityChanged(e); }
                                                                            ));
        #endregion

        #region ConfigureScheme DependencyProperty
        /// <summary>
        /// The scheme defaults to NormalDay; changes are forwarded with the
        /// ConfigurationSchemeChanged tag.
        /// </summary>
        public static readonly DependencyProperty ConfigurationSchemeProperty = DependencyProperty.Register("ConfigurationScheme",
                                                                            typeof(MapConfiguration.MapScheme),
                                                                            typeof(MapControl),
                                                                            new PropertyMetadata(MapConfiguration.MapScheme.NormalDay,
                                                                                delegate(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((MapControl)d).OnConfigurationSchemeChanged(e); }
                                                                            ));

        #endregion

       #region TransferredDataCounterKb DependencyProperty
        /// <summary>
        /// Registered without a callback, so updates never reach MapControlImpl; the -1 default
        /// shows only until the constructor's binding supplies a value from the connection object.
        /// </summary>
        public static readonly DependencyProperty TransferredDataCounterKbProperty = DependencyProperty.Register("TransferredDataCounterKb",
                                                                                              typeof(int),
                                                                                              typeof(MapControl),
                                                                                              new PropertyMetadata(-1));
        #endregion

        #region Downloading DependencyProperty
        /// <summary>
        /// Plain state with no callback, filled one way from the connection's Downloading flag by
        /// the constructor's binding.
        /// </summary>
        public static readonly DependencyProperty DownloadingProperty = DependencyProperty.Register("Downloading",
                                                                                              typeof(bool),
                                                                                              typeof(MapControl),
                                                                                              new PropertyMetadata(false));
        #endregion

        #region Online DependencyProperty
        /// <summary>
        /// No callback either; because the constructor binds it two ways, a value set on the
        /// control is written back to the connection object.
        /// </summary>
        public static readonly DependencyProperty OnlineProperty = DependencyProperty.Register("Online",
                                                                                              typeof(bool),
                                                                                              typeof(MapControl),
                                                                                              new PropertyMetadata(false));
        #endregion

        #region PositioningSimulation Property
        /// <summary>
        /// Bound two ways to the sensors object in the constructor; with no callback, the map
        /// implementation is not told of changes through this property.
        /// </summary>
        public static readonly DependencyProperty PositioningSimulationProperty = DependencyProperty.Register("PositioningSimulation",
                                                                                              typeof(bool),
                                                                                              typeof(MapControl),
                                                                                              new PropertyMetadata(false));
        #endregion

        #region PositioningEnabled Property
        /// <summary>
        /// Same pattern as PositioningSimulation: no callback, bound two ways to the sensors'
        /// PositioningEnabled.
        /// </summary>
        public static readonly DependencyProperty PositioningEnabledProperty = DependencyProperty.Register("PositioningEnabled",
                                                                                              typeof(bool),
                                                                                              typeof(MapControl),
                                                                                              new PropertyMetadata(false));
        #endregion


        #endregion

        #region DependenyPropertyChanged implementation
        // Define the CenterChanged event
        public virtual event DependencyPropertyChangedEventHandler CenterChanged;
        // Define the HeadingChanged event
        public virtual event DependencyPropertyChangedEventHandler HeadingChanged;
        // Define the HorizonHeightChanged event
        public virtual event DependencyPropertyChangedEventHandler HorizonHeightChanged;
        // Define the MaxZoomScaleChanged event
        public virtual event DependencyPropertyChangedEventHandler MaxZoomScaleChanged;
        // Define the PitchChanged event
        public virtual event DependencyPropertyChangedEventHandler PitchChanged;
        // Define the ZoomScaleChanged event
        public virtual event DependencyPropertyChangedEventHandler ZoomScaleChanged;
        // Define the LandmarksVisible event
        public virtual event DependencyPropertyChangedEventHandler LandmarksVisibleChanged;

        #region Invoking PropertyChanged event handler
        /// <summary>
        /// Callback target for CenterProperty. It does not raise CenterChanged itself; in this
        /// class that event is raised from NotifyOnCenterChanged.
        /// </summary>
        protected virtual void OnCenterChanged(DependencyPropertyChangedEventArgs eventArgs)
        {
            mapControlImpl.OnDependencyPropertyChanged(eventArgs, MapControlImpl.DependencyPropertyCallback.CenterChanged);
        }

        /// <summary>
        /// The tag tells the implementation which property the shared args type belongs to; a
        /// subclass override that skips the base call cuts the map off from heading changes.
        /// </summary>
        protected virtual void OnHeadingChanged(DependencyPropertyChangedEventArgs eventArgs)
        {
            mapControlImpl.OnDependencyPropertyChanged(eventArgs, MapControlImpl.DependencyPropertyCallback.HeadingChanged);
        }

        /// <summary>
        /// Forwards horizon height changes; OldValue and NewValue in the args are boxed ints.
        /// </summary>
        protected virtual void OnHorizonHeightChanged(DependencyPropertyChangedEventArgs eventArgs)
        {
            mapControlImpl.OnDependencyPropertyChanged(eventArgs, MapControlImpl.DependencyPropertyCallback.HorizonHeightChanged);
        }

        /// <summary>
        /// Forwards max zoom scale changes with the MaxZoomScaleChanged tag; subscribers are told
        /// separately through NotifyOnMaxZoomScaleChanged.
        /// </summary>
        protected virtual void OnMaxZoomScaleChanged(DependencyPropertyChangedEventArgs eventArgs)
        {
            mapControlImpl.OnDependencyPropertyChanged(eventArgs, MapControlImpl.DependencyPropertyCallback.MaxZoomScaleChanged);
        }

        /// <summary>
        /// Forwards pitch changes; the tag has to match the property, because every callback passes
        /// the same args type.
        /// </summary>
        protected virtual void OnPitchChanged(DependencyPropertyChangedEventArgs eventArgs)
        {
            mapControlImpl.OnDependencyPropertyChanged(eventArgs, MapControlImpl.DependencyPropertyCallback.PitchChanged);
        }

        /// <summary>
        /// Forwards zoom scale changes with the ZoomScaleChanged tag.
        /// </summary>
        protected virtual void OnZoomScaleChanged(DependencyPropertyChangedEventArgs eventArgs)
        {
            mapControlImpl.OnDependencyPropertyChanged(eventArgs, MapControlImpl.DependencyPropertyCallback.ZoomScaleChanged);
        }

        /// <summary>
        /// Forwards landmark visibility changes; NewValue is a boxed bool.
        /// </summary>
        protected virtual void OnLandmarksVisibilityChanged(DependencyPropertyChangedEventArgs eventArgs)
        {
            mapControlImpl.OnDependencyPropertyChanged(eventArgs, MapControlImpl.DependencyPropertyCallback.LandmarksVisibilityChanged);
        }

        /// <summary>
        /// Forwards scheme changes; NewValue is a MapConfiguration.MapScheme value.
        /// </summary>
        protected virtual void OnConfigurationSchemeChanged(DependencyPropertyChangedEventArgs eventArgs)
        {
            mapControlImpl.OnDependencyPropertyChanged(eventArgs, MapControlImpl.DependencyPropertyCallback.ConfigurationSchemeChanged);
        }
        #endregion
        #endregion
        #region One Finger Pan, Two Finger Pan & Two Finger Pinch
        // Define the delegate method for the MapPanTriggered event
        public delegate void MapPanTriggeredEventHandler(object sender, MapPanEventArgs e);
        // Define the MapPanTriggered event
        public virtual event MapPanTriggeredEventHandler MapPanTriggered;

        // Define the delegate method for the MapPinchTriggered event
        public delegate void MapPinchTriggeredEventHandler(object sender, MapPinchEventArgs e);
        // Define the MapPinchTriggered event
        public virtual event MapPinchTriggeredEventHandler MapPinchTriggered;

        // Define the delegate method for the MapGestureEnded event
        public delegate void MapGestureEndedEventHandler(object sender, EventArgs e);
        // Define the MapGestureEnded event
        public virtual event MapGestureEndedEventHandler MapGestureEnded;

        #endregion

        #region Target transformation parameter (after animation is completed)
        // Target center of map animation
        private GeoCoordinate targetCenter;

        // Target heading of map animation
        private int targetHeading;

        // Target pitch of map animation
        private int targetPitch;

        // Target zoomScale of map animation
        private int targetZoomScale;
        #endregion

        // Implementation object that holds the states of the map control
        private MapControlImpl mapControlImpl;


        /// <summary>
        /// Creates an instance of the MapControl class with
        /// the default backend to use.
        /// </summary>
        public MapControl()
        {
            // Loads the XAML part before MapControlImpl is created with a reference to this
            // control, so the implementation is built on a control whose components already exist.
            InitializeComponent();

            // Create an implementation object that holds states described in the MapControl class
            mapControlImpl = new MapControlImpl(this);

            // Each binding below links a property of this control to the property of the same name
            // on a shared object from RuntimeSingleton.
            Binding binding1 = new Binding("TransferredDataCounterKb");
            // OneWay: the counter flows only from the connection to the control, and a later local
            // SetValue on TransferredDataCounterKb replaces this binding.
            binding1.Mode = BindingMode.OneWay;
            binding1.Source = RuntimeSingleton.GetInstance().Connection;
            SetBinding(TransferredDataCounterKbProperty, binding1);

            // Downloading is also one way from the connection object.
            Binding downloadBinding = new Binding("Downloading");
            downloadBinding.Mode = BindingMode.OneWay;
            downloadBinding.Source = RuntimeSingleton.GetInstance().Connection;
            SetBinding(DownloadingProperty, downloadBinding);

            Binding onlineBinding = new Binding("Online");
            // TwoWay, so assigning Online on the control also changes Online on the connection
            // object.
            onlineBinding.Mode = BindingMode.TwoWay;
            onlineBinding.Source = RuntimeSingleton.GetInstance().Connection;
            SetBinding(OnlineProperty, onlineBinding);

            // Positioning flags come from the Sensors object rather than the connection.
            Binding positioningSimulationBinding = new Binding("PositioningSimulation");
            positioningSimulationBinding.Mode = BindingMode.TwoWay;
            // TwoWay on a shared object: setting PositioningSimulation here changes it for every
            // user of that Sensors instance.
            positioningSimulationBinding.Source = RuntimeSingleton.GetInstance().Sensors;
            SetBinding(PositioningSimulationProperty, positioningSimulationBinding);

            // Same two-way pattern for the PositioningEnabled flag of the Sensors object.
            Binding positioningEnabledBinding = new Binding("PositioningEnabled");
            positioningEnabledBinding.Mode = BindingMode.TwoWay;
            positioningEnabledBinding.Source = RuntimeSingleton.GetInstance().Sensors;
            SetBinding(PositioningEnabledProperty, positioningEnabledBinding);
        }


        /// <summary>
        /// Calls mapControlImpl.map() on every access instead of caching the result in this class.
        /// </summary>
        public COM.IMap map
        {
            get
            {
                return mapControlImpl.map();
            }
        }

        #region Exposed Properties
        /// <summary>
        /// Gets or sets the location of the center of the map.
        /// </summary>
        /// <value>The center.</value>
        [TypeConverter(typeof(Microsoft.Phone.Controls.Maps.Design.LocationConverter))]
        public GeoCoordinate Center
        {
            get
            {
                // The cast holds because CenterProperty is registered with type GeoCoordinate.
                return (GeoCoordinate)GetValue(CenterProperty);
            }
            set
            {
                // SetValue with a changed value runs OnCenterChanged, which forwards the change to
                // the implementation.
                SetValue(CenterProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the heading of the camera, in degrees.
        /// Heading is clockwise from north (so west is 270 degrees).
        /// </summary>
        /// <value>The heading.</value>
        public int Heading
        {
            get
            {
                return (int)GetValue(HeadingProperty);
            }
            set
            {
                // A value outside 0..359 is not wrapped here; for example, 370 is stored and
                // forwarded as 370.
                SetValue(HeadingProperty, value);
            }
        }

        /// <summary>
        /// Gets the horizon height as percentage of the map height.
        /// </summary>
        /// <value>The height of the horizon.</value>
        public int HorizonHeight
        {
            get
            {
                // Read-only from outside; the value lives in HorizonHeightProperty.
                return (int)GetValue(HorizonHeightProperty);
            }
        }

        /// <summary>
        /// Gets the maximum zoom scale value depending on the chosen source resource.
        /// When maximum zoom scale is reached, the map no longer provides further 
        /// details.
        /// </summary>
        /// <value>The maximum zoom scale.</value>
        public int MaxZoomScale
        {
            get
            {
                // Read-only from outside; the value lives in MaxZoomScaleProperty.
                return (int)GetValue(MaxZoomScaleProperty);
            }
        }


        /// <summary>
        /// Gets or sets the camera pitch, in degrees.
        /// </summary>
        /// <value>The pitch.</value>
        public int Pitch
        {
            get
            {
                return (int)GetValue(PitchProperty);
            }
            set
            {
                // Values outside MinPitch..MaxPitch are stored unchanged; for example, 80 stays 80
                // in this class.
                SetValue(PitchProperty, value);
            }
        }

        /// <summary>
        /// Minimum zoom scale value depending on the chosen source resource.
        /// When maximum zoom out is reached, further zoom out is not possible.
        /// </summary>
        public int MinZoomScale
        {
            get
            {
                // Not a dependency property: it is asked of the implementation on each read, so it
                // raises no change notification and cannot serve as a binding source that updates.
                return mapControlImpl.GetMinZoomScale();
            }
        }


        /// <summary>
        /// Gets or sets the current zoom scale of the camera.
        /// </summary>
        /// <value>The scale of the zoom.</value>
        public int ZoomScale
        {
            get
            {
                return (int)GetValue(ZoomScaleProperty);
            }
            set
            {
                // When the value changes, the property callback forwards it to the implementation
                // through OnZoomScaleChanged.
                SetValue(ZoomScaleProperty, value);
            }
        }


        /// <summary>
        /// Gets or sets a boolean value, indicating whether landmarks are visible.
        /// </summary>
        /// <value>true, to show landmarks; otherwise, false.</value>
        public bool LandmarksVisibility
        {
            get
            {
                return (bool)GetValue(LandmarksVisibilityProperty);
            }
            set
            {
                // When the value changes, the callback forwards it to the implementation through
                // OnLandmarksVisibilityChanged.
                SetValue(LandmarksVisibilityProperty, value);
            }
        }


        /// <summary>
        /// Gets or sets the map configuration's scheme.
        /// </summary>
        public MapConfiguration.MapScheme ConfigurationScheme
        {
            set
            {
                // Runs OnConfigurationSchemeChanged when the scheme changes.
                SetValue(ConfigurationSchemeProperty, value);
            }
            get
            {
                return (MapConfiguration.MapScheme)GetValue(ConfigurationSchemeProperty);
            }
        }


        /// <summary>
        /// Gets or sets the transform center.
        /// </summary>
        /// <value>The transform center.</value>
        public System.Windows.Point TransformCenter
        {
            get
            {
                // The map reports the transform center as integer pixels through out parameters,
                // which are then turned into a Point.
                int x;
                int y;

                map.GetTransformCenter(out x, out y);

                return new System.Windows.Point(x, y);
            }
            set
            {
                // The int casts drop fractions: a Point of (240.8, 400.3) is sent as (240, 400),
                // so reading it back returns (240, 400).
                map.SetTransformCenter((int)value.X, (int)value.Y);
            }
        }

        /// <summary>
        /// The configuration of this map: detail, animation, features shown and scheme.
        /// </summary>
        public MapConfiguration Configuration { get; internal set; }
        #endregion


        #region VisualMap
        /// <summary>
        /// Gets the target zoom scale of the map animation. 
        /// </summary>
        /// <value>The target zoom scale.</value>
        public int TargetZoomScale
        {
            get
            {
                return targetZoomScale;
            }
            // The internal setter lets code in this assembly record the target; as a plain field
            // it raises no change notification and updates no binding.
            internal set 
            {
                targetZoomScale = value;
            }
        }
        /// <summary>
        /// Gets the target heading of the map animation. 
        /// </summary>
        /// <value>The target heading.</value>
        public int TargetHeading
        {
            get
            {
                return targetHeading;
            }
            // Plain field behind an internal setter, so no change notification when the target
            // heading is recorded.
            internal set
            {
                targetHeading = value;
            }
        }
        /// <summary>
        /// Gets the target pitch of the map animation. 
        /// </summary>
        /// <value>The target pitch.</value>
        public int TargetPitch
        {
            get
            {
                return targetPitch;
            }
            // Plain field behind an internal setter, so no change notification when the target
            // pitch is recorded.
            internal set
            {
                targetPitch = value;
            }
        }

        /// <summary>
        /// Gets the target center of the map animation. 
        /// </summary>
        /// <value>The target center.</value>
        public GeoCoordinate TargetCenter
        {
            get
            {
                return targetCenter;
            }
            // Stores the reference passed in; no change notification is raised for the target
            // center.
            internal set
            {
                targetCenter = value;
            }
        }


        /// <summary>
        /// Gets or sets the count of the transferred data from online map source.
        /// </summary>
        /// <value>The transferred data counter kb.</value>
        public int TransferredDataCounterKb
        {
            get
            {
                return (int)GetValue(TransferredDataCounterKbProperty);
            }
            set
            {
                // A local value set here replaces the OneWay binding from the constructor, after
                // which updates from the connection no longer arrive.
                SetValue(TransferredDataCounterKbProperty, value);
            }
        }

        /// <summary>
        /// Mirrors the connection's Downloading flag through the one-way binding; a local set has
        /// the same effect on that binding as for TransferredDataCounterKb.
        /// </summary>
        public bool Downloading
        {
            get
            {
                return (bool)GetValue(DownloadingProperty);
            }
            set
            {
                SetValue(DownloadingProperty, value);
            }
        }

        /// <summary>
        /// Two-way bound, so the setter also updates Online on the connection object.
        /// </summary>
        public bool Online
        {
            get
            {
                return (bool)GetValue(OnlineProperty);
            }
            set
            {
                SetValue(OnlineProperty, value);
            }
        }

        /// <summary>
        /// Two-way bound to the sensors object, so writing it here changes that object's
        /// PositioningSimulation.
        /// </summary>
        public bool PositioningSimulation
        {
          get
          {
            return (bool)GetValue(PositioningSimulationProperty);
          }
          set
          {
            SetValue(PositioningSimulationProperty, value);
          }
        }

        /// <summary>
        /// Two-way bound to the sensors object, so writing it here changes that object's
        /// PositioningEnabled.
        /// </summary>
        public bool PositioningEnabled
        {
          get
          {
            return (bool)GetValue(PositioningEnabledProperty);
          }
          set
          {
            SetValue(PositioningEnabledProperty, value);
          }
        }
        #endregion

        #region VisualMap methods
        #region IMap methods
        /// <summary>
        /// Moves to the desired center with animation effect.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="zoomScale">The zoom scale.</param>
        /// <param name="heading">The heading.</param>
        /// <param name="pitch">The pitch.</param>
        /// <param name="animation">The animation.</param>
        public virtual void MoveTo(GeoCoordinate center, int zoomScale, int heading, int pitch, Animation animation)
        {
            // Hands the full target camera state and the animation style to the implementation in
            // one call; this method does not check or change any property itself.
            mapControlImpl.MoveTo(center, zoomScale, heading, pitch, animation);
        }

        /// <summary>
        /// Moves the complete map's rectangular bounds.
        /// </summary>
        /// <param name="locationRect">The location rectangle.</param>
        /// <param name="pixelRect">The pixel rectangle.</param>
        /// <param name="animation">The animation.</param>
        public virtual void MoveTo(LocationRect locationRect, System.Windows.Rect pixelRect, Animation animation)
        {
            // Forwards the geographic rectangle and the pixel rectangle unchanged, together with
            // the animation style.
            mapControlImpl.MoveTo(locationRect, pixelRect, animation);
        }


        /// <summary>
        /// Cancels the active animation.
        /// </summary>
        public virtual void CancelAnimation()
        {
            // Goes straight to the map object instead of through a MapControlImpl method;
            // AnimationDoneEvent fires only when AnimationDone is called.
            mapControlImpl.map().CancelAnimation();
        }

        /// <summary>
        /// Pixels to geo.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns></returns>
        public virtual GeoCoordinate PixelToGeo(System.Windows.Point point)
        {
            // Pixel coordinates are cut to int before the call, so (120.9, 40.2) is resolved as
            // pixel (120, 40); the map supplies latitude, longitude and altitude through out
            // parameters.
            double lat, lng, alt;
            mapControlImpl.map().PixelToGeo((int)point.X, (int)point.Y, out lat, out lng, out alt);
            return new GeoCoordinate(lat, lng, alt);
        }

        /// <summary>
        /// Geos to pixel.
        /// </summary>
        /// <param name="coord">The coord.</param>
        /// <returns></returns>
        public virtual System.Windows.Point GeoToPixel(GeoCoordinate coord)
        {
            int pixelx, pixely;
            // Only latitude and longitude are passed, so the altitude of coord has no effect on
            // the result; the map's integer pixel values become the Point.
            mapControlImpl.map().GeoToPixel(coord.Latitude, coord.Longitude, out pixelx, out pixely);
            return new System.Windows.Point(pixelx, pixely);
        }
        #endregion

        #region POI
        public void ShowPoiCategory(MapConfiguration.PoiCategory category, bool visible)
        {
            // Casting the enum to uint hands the map the category's underlying number.
            mapControlImpl.map().ShowPoiCategory((uint)category, visible);
        }
        #endregion

        #region Map Object
        /// <summary>
        /// Adds the map object.
        /// </summary>
        /// <param name="mapObject">The map object.</param>
        /// <returns></returns>
        public virtual void AddMapObject(MapObject mapObject)
        {
            // Passes the wrapped native object in theMapObject; a null mapObject throws
            // NullReferenceException before the map is called.
            mapControlImpl.map().AddMapObject(mapObject.theMapObject);
        }

        /// <summary>
        /// Removes the map object.
        /// </summary>
        /// <param name="mapObject">The map object.</param>
        /// <returns></returns>
        public virtual void RemoveMapObject(MapObject mapObject)
        {
            // Removal is keyed by the same wrapped theMapObject that AddMapObject passed to the
            // map.
            mapControlImpl.map().RemoveMapObject(mapObject.theMapObject);
        }

        /// <summary>
        /// Selects the objects.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns></returns>
        public virtual MapObject[] SelectObjects(int x, int y)
        {
            // The map returns raw objects at pixel (x, y); the result array has the same length,
            // so an empty hit list gives an empty array.
            object[] objects = mapControlImpl.map().SelectObjects(x, y);
            MapObject[] mapObjects = new MapObject[objects.Length];

            int count = 0;
            // The shared factory turns each raw object back into a MapObject wrapper.
            MapObjectFactory factory = RuntimeSingleton.GetInstance().MapObjectFactory;
            // foreach casts each element to IMapObject; an element of another type throws
            // InvalidCastException.
            foreach (IMapObject mapObject in objects)
            {
                // count++ keeps the wrappers in the order the map returned them.
                mapObjects[count++] = factory.getMapObject(mapObject);
            }

            return mapObjects;
        }
        #endregion

        #region Guiance
        public void ShowGuidance(Guidance guidance)
        {
            // A null guidance passes null to the map; otherwise its comGuidance member is passed.
            mapControlImpl.map().ShowGuidance( guidance != null ? guidance.comGuidance : null);
        }
        #endregion


        #endregion

        #region MapGesture
        /// <summary>
        /// Configures the gesture.
        /// </summary>
        /// <param name="gesture">The gesture.</param>
        /// <param name="behavior">The behavior.</param>
        public void ConfigureGesture(MapGesture gesture, MapGestureBehavior behavior)
        {
            // Gesture settings are kept in the gesture object that the implementation returns, not
            // in this control.
            mapControlImpl.GetGesture().ConfigureGesture(gesture, behavior);
        }

        /// <summary>
        /// Gestures the configured.
        /// </summary>
        /// <param name="gesture">The gesture.</param>
        /// <returns></returns>
        public MapGestureBehavior GestureConfigured(MapGesture gesture)
        {
            // Reads back the behavior stored for that gesture in the same gesture object that
            // ConfigureGesture writes to.
            return mapControlImpl.GetGesture().GestureConfigured(gesture);
        }

        #endregion

        /// <summary>
        /// Internal, so only code in this assembly can raise ZoomScaleChanged through here; the
        /// null check skips the call when no handler is attached.
        /// </summary>
        internal void NotifyOnZoomScaleChanged(DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if(ZoomScaleChanged != null)
              ZoomScaleChanged(this, dependencyPropertyChangedEventArgs);
        }

        /// <summary>
        /// Raises HeadingChanged with the args as received, with this control as sender.
        /// </summary>
        internal void NotifyOnHeadingChanged(DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if(HeadingChanged != null)
              HeadingChanged(this, dependencyPropertyChangedEventArgs);
        }

        /// <summary>
        /// Raises PitchChanged with the args as received, with this control as sender.
        /// </summary>
        internal void NotifyOnPitchChanged(DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if(PitchChanged != null)
              PitchChanged(this, dependencyPropertyChangedEventArgs);
        }

        /// <summary>
        /// Raises CenterChanged with the args as received, with this control as sender.
        /// </summary>
        internal void NotifyOnCenterChanged(DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if(CenterChanged != null)
              CenterChanged(this, dependencyPropertyChangedEventArgs);
        }

        /// <summary>
        /// Raises MaxZoomScaleChanged; nothing happens when no handler is attached.
        /// </summary>
        internal void NotifyOnMaxZoomScaleChanged(DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if(MaxZoomScaleChanged != null)
              MaxZoomScaleChanged(this, dependencyPropertyChangedEventArgs);
        }


        /// <summary>
        /// Creates a new, empty EventArgs for each raise; nothing happens when there are no
        /// subscribers.
        /// </summary>
        internal void AnimationDone()
        {
            if (AnimationDoneEvent != null)
            {
                AnimationDoneEvent(this, new System.EventArgs());
            }
        }


        /// <summary>
        /// Relays pan gesture data to MapPanTriggered without changing the args.
        /// </summary>
        internal void NotifyOnPanTriggered(MapPanEventArgs mapPanEventArgs)
        {
            if (MapPanTriggered != null)
            {
                MapPanTriggered(this, mapPanEventArgs);
            }
        }

        /// <summary>
        /// Relays pinch gesture data to MapPinchTriggered without changing the args.
        /// </summary>
        internal void NotifyOnPinchTriggered(MapPinchEventArgs mapPinchEventArgs)
        {
            if (MapPinchTriggered != null)
            {
                MapPinchTriggered(this, mapPinchEventArgs);
            }
        }

        /// <summary>
        /// Passes the args on as given, typed as plain EventArgs, so handlers of MapGestureEnded
        /// receive no gesture detail.
        /// </summary>
        internal void NotifyOnGestureEnded(System.EventArgs mapGestureEventArgs)
        {
            if (MapGestureEnded != null)
            {
                MapGestureEnded(this, mapGestureEventArgs);
            }
        }
    }
}
