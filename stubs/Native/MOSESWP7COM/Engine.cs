// Stand-in for the native map and navigation engine MOSESWP7COM.dll: the Factory coclass and the
// objects it creates per COMFactory.ComClassIds value. A plain engine: the map keeps its centre,
// zoom, heading, pitch and objects, converts between geo and pixel positions by one projection,
// renders into the bitmap it is given and pans and zooms by gestures; connection, debug log,
// sensors and map sensor keep and hand on what they are given. Navigation.cs and Guidance.cs hold
// routing, search, guidance and voices. Compiled into MeldaNia, whose interfaces it implements.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using MeldaNia.COM;

[assembly: PhoneStandIn.NativeStandIn("MOSESWP7COM.dll")]

namespace MeldaNia
{
    /// <summary>
    /// Creates the engine's objects.
    /// </summary>
    public class Factory : IFactory
    {
        public object CreateInstance(COMFactory.ComClassIds classId)
        {
            switch (classId)
            {
                case COMFactory.ComClassIds.Runtime: return new EngineRuntime();
                case COMFactory.ComClassIds.Map: return new EngineMap();
                case COMFactory.ComClassIds.MapIcon: return new EngineMapIcon();
                case COMFactory.ComClassIds.MapRoute: return new EngineMapRoute();
                case COMFactory.ComClassIds.ComConnection: return EngineConnection.Instance;
                case COMFactory.ComClassIds.ComDebug: return new EngineDebug();
                case COMFactory.ComClassIds.ComSensors: return EngineSensors.Instance;
                case COMFactory.ComClassIds.MapSensor: return new EngineMapSensor();
                case COMFactory.ComClassIds.RoutePlan: return new EngineRoutePlan();
                case COMFactory.ComClassIds.Router: return new EngineRouter();
                case COMFactory.ComClassIds.Finder: return new EngineFinder();
                case COMFactory.ComClassIds.Guidance: return new EngineGuidance();
                case COMFactory.ComClassIds.ComVoiceList: return new EngineVoiceList();
                case COMFactory.ComClassIds.ComChinaSecurityModule: return new EngineChinaSecurityModule();
                default: throw new ArgumentOutOfRangeException("classId");
            }
        }
    }

    /// <summary>
    /// The engine's runtime: its timer, from the timer source the app hands it, runs the
    /// engine's timed work (animations) on the UI thread.
    /// </summary>
    internal class EngineRuntime : IRuntime, IMAFTimerObserver
    {
        const uint TickMs = 40;
        static IMAFTimerSource timer;
        static readonly List<Func<bool>> work = new List<Func<bool>>();

        public void Init(IMAFTimerSource source, string appID, string isoLocale)
        {
            if (string.IsNullOrEmpty(appID))
            {
                throw new ArgumentException("No application id");
            }
            timer = source;
            timer.SetObserver(this);
            EngineDebug.Log(0, 0, "Runtime started for " + appID + " (" + isoLocale + ")");
        }

        public void clearMapModelCache()
        {
            EngineConnection.Instance.ClearCache();
        }

        /// <summary>
        /// Runs a step on each tick until it returns false.
        /// </summary>
        internal static void Every(Func<bool> step)
        {
            work.Add(step);
            if (timer != null)
            {
                timer.Start(TickMs);
            }
        }

        internal static void Cancel(Func<bool> step)
        {
            work.Remove(step);
        }

        public void TimeOut(IMAFTimerSource source)
        {
            foreach (Func<bool> step in work.ToArray())
            {
                if (!step())
                {
                    work.Remove(step);
                }
            }
            if (work.Count > 0)
            {
                source.Start(TickMs);
            }
        }
    }

    /// <summary>
    /// The map: a Mercator projection around its centre, scaled by its zoom scale (centimetres
    /// per pixel) and turned by its heading.
    /// </summary>
    internal class EngineMap : IMap
    {
        const double EarthRadius = 6378137;
        const uint MinZoomScale = 1000;
        const uint MaxZoomScale = 50000000;
        static readonly uint[] SchemeColours = { 0xFFE8E0C8, 0xFFD0D0D0, 0xFF202838, 0xFF303030 };
        readonly List<EngineMapObject> objects = new List<EngineMapObject>();
        readonly EngineGesture gesture;
        IMapObserver observer;
        double latitude = 52.530104, longitude = 13.385269, altitude;
        uint zoomScale = 5000, scheme = 8;
        int orientation, perspective, centerX, centerY;
        bool landmarks;
        IntPtr buffer;
        int width, height;
        Func<bool> animation;

        public EngineMap()
        {
            gesture = new EngineGesture(this);
        }

        /// <summary>
        /// Takes the observer, and tells it the maximum zoom scale on the runtime's next tick.
        /// </summary>
        public void SetObserver(IMapObserver observer)
        {
            this.observer = observer;
            EngineRuntime.Every(() =>
            {
                this.observer?.MaxZoomScaleChanged(MaxZoomScale);
                return false;
            });
        }

        public void SetBitmapRenderBuffer(IntPtr renderBuffer, int width, int height)
        {
            buffer = renderBuffer;
            this.width = width;
            this.height = height;
            centerX = width / 2;
            centerY = height / 2;
            Invalidate();
        }

        void Invalidate()
        {
            if (observer != null)
            {
                observer.MapInvalidated();
            }
        }

        public void SetZoomScale(uint zoomScale)
        {
            zoomScale = Math.Max(MinZoomScale, Math.Min(MaxZoomScale, zoomScale));
            if (zoomScale != this.zoomScale)
            {
                this.zoomScale = zoomScale;
                observer?.ZoomScaleChanged(zoomScale);
                Invalidate();
            }
        }

        public void GetZoomScale(out uint zoomScale)
        {
            zoomScale = this.zoomScale;
        }

        public void SetOrientation(int orientation)
        {
            orientation = ((orientation % 360) + 360) % 360;
            if (orientation != this.orientation)
            {
                this.orientation = orientation;
                observer?.OrientationChanged(orientation);
                Invalidate();
            }
        }

        public void GetOrientation(out uint orientation)
        {
            orientation = (uint)this.orientation;
        }

        public void SetPerspective(int perspective)
        {
            perspective = Math.Max(MapControl.MinPitch, Math.Min(MapControl.MaxPitch, perspective));
            if (perspective != this.perspective)
            {
                this.perspective = perspective;
                observer?.PerspectiveChanged(perspective);
                Invalidate();
            }
        }

        public void GetPerspective(out int perspective)
        {
            perspective = this.perspective;
        }

        public void SetLandmarksVisibility(bool visible)
        {
            if (visible != landmarks)
            {
                landmarks = visible;
                observer?.LandmarksVisibilityChanged(visible);
                Invalidate();
            }
        }

        public void GetLandmarksVisiblility(out uint visible)
        {
            visible = landmarks ? 1u : 0u;
        }

        public void SetConfigurationScheme(uint scheme)
        {
            if (scheme > 23)
            {
                throw new ArgumentOutOfRangeException("scheme");
            }
            if (scheme != this.scheme)
            {
                this.scheme = scheme;
                observer?.ConfigurationSchemeChanged((int)scheme);
                Invalidate();
            }
        }

        public void GetConfigurationScheme(out uint scheme)
        {
            scheme = this.scheme;
        }

        public void SetCenter(double latitude, double longitude, double altitude)
        {
            if (latitude != this.latitude || longitude != this.longitude)
            {
                this.latitude = latitude;
                this.longitude = longitude;
                this.altitude = double.IsNaN(altitude) ? 0 : altitude;
                EngineConnection.Instance.Fetch(latitude, longitude, zoomScale);
                observer?.CenterChanged(latitude, longitude, this.altitude);
                Invalidate();
            }
        }

        public void GetCenter(out double latitude, out double longitude, out double altitude)
        {
            latitude = this.latitude;
            longitude = this.longitude;
            altitude = this.altitude;
        }

        public void SetTransformCenter(int x, int y)
        {
            centerX = x;
            centerY = y;
            Invalidate();
        }

        public void GetTransformCenter(out int x, out int y)
        {
            x = centerX;
            y = centerY;
        }

        static double MercatorY(double latitude)
        {
            return EarthRadius * Math.Log(Math.Tan(Math.PI / 4 + latitude * Math.PI / 360));
        }

        double MetresPerPixel
        {
            get { return zoomScale / 100.0; }
        }

        public void GeoToPixel(double latitude, double longitude, out int x, out int y)
        {
            double east = EarthRadius * (longitude - this.longitude) * Math.PI / 180 / MetresPerPixel;
            double north = (MercatorY(latitude) - MercatorY(this.latitude)) / MetresPerPixel;
            double turn = orientation * Math.PI / 180;
            x = (int)Math.Round(centerX + east * Math.Cos(turn) - north * Math.Sin(turn));
            y = (int)Math.Round(centerY - (east * Math.Sin(turn) + north * Math.Cos(turn)));
        }

        public void PixelToGeo(int x, int y, out double latitude, out double longitude, out double altitude)
        {
            double dx = x - centerX, dy = centerY - y;
            double turn = orientation * Math.PI / 180;
            double east = (dx * Math.Cos(turn) + dy * Math.Sin(turn)) * MetresPerPixel;
            double north = (-dx * Math.Sin(turn) + dy * Math.Cos(turn)) * MetresPerPixel;
            longitude = this.longitude + east / EarthRadius * 180 / Math.PI;
            latitude = (2 * Math.Atan(Math.Exp((MercatorY(this.latitude) + north) / EarthRadius)) - Math.PI / 2) * 180 / Math.PI;
            altitude = 0;
        }

        /// <summary>
        /// Paints the scheme's ground colour, a line every 100 pixels of the map's grid, the
        /// routes' points and the icons, then tells the observer the map is drawn.
        /// </summary>
        public void Render()
        {
            if (buffer == IntPtr.Zero)
            {
                return;
            }
            int[] pixels = new int[width * height];
            int ground = (int)SchemeColours[scheme <= 3 ? scheme : scheme % 2 == 0 ? 0 : 2];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = (i / width - centerY) % 100 == 0 || (i % width - centerX) % 100 == 0 ? unchecked((int)0xFFB0A890) : ground;
            }
            foreach (EngineMapObject mapObject in objects.Where(o => o.Visible).OrderBy(o => o.ZIndex))
            {
                foreach (KeyValuePair<double, double> point in mapObject.Points())
                {
                    int x, y;
                    GeoToPixel(point.Key, point.Value, out x, out y);
                    for (int px = x - 2; px <= x + 2; px++)
                    {
                        for (int py = y - 2; py <= y + 2; py++)
                        {
                            if (px >= 0 && py >= 0 && px < width && py < height)
                            {
                                pixels[py * width + px] = mapObject.Colour;
                            }
                        }
                    }
                }
            }
            Marshal.Copy(pixels, 0, buffer, pixels.Length);
            observer?.MapDrawn();
        }

        public void AddMapObject(IMapObject mapObject)
        {
            objects.Add((EngineMapObject)mapObject);
            Invalidate();
        }

        public void RemoveMapObject(IMapObject mapObject)
        {
            objects.Remove((EngineMapObject)mapObject);
            Invalidate();
        }

        /// <summary>
        /// The visible objects with a point within 10 pixels of (x, y), topmost first.
        /// </summary>
        public object[] SelectObjects(int x, int y)
        {
            return objects.Where(o => o.Visible && o.Points().Any(p =>
            {
                int px, py;
                GeoToPixel(p.Key, p.Value, out px, out py);
                return Math.Abs(px - x) <= 10 && Math.Abs(py - y) <= 10;
            })).OrderByDescending(o => o.ZIndex).Cast<object>().ToArray();
        }

        /// <summary>
        /// Moves to a view at once, or with an animation over ten timer ticks; a negative zoom
        /// scale keeps the current one.
        /// </summary>
        public void MoveToPoint(double centerLatitude, double centerLongitude, double centerAltitude, int zoomScale, int heading, int pitch, int animation)
        {
            CancelAnimation();
            double fromLat = latitude, fromLon = longitude;
            uint fromZoom = this.zoomScale, toZoom = zoomScale > 0 ? (uint)zoomScale : this.zoomScale;
            int fromHeading = orientation, fromPitch = perspective;
            if (animation == (int)MapControl.Animation.None)
            {
                Step(centerLatitude, centerLongitude, centerAltitude, toZoom, heading, pitch);
                observer?.AnimationDone();
                return;
            }
            int step = 0;
            Func<bool> move = null;
            move = () =>
            {
                double t = ++step / 10.0;
                Step(fromLat + (centerLatitude - fromLat) * t, fromLon + (centerLongitude - fromLon) * t, centerAltitude,
                    (uint)(fromZoom + ((double)toZoom - fromZoom) * t), (int)(fromHeading + (heading - fromHeading) * t), (int)(fromPitch + (pitch - fromPitch) * t));
                if (step < 10)
                {
                    return true;
                }
                this.animation = null;
                observer?.AnimationDone();
                return false;
            };
            this.animation = move;
            EngineRuntime.Every(move);
        }

        void Step(double latitude, double longitude, double altitude, uint zoomScale, int heading, int pitch)
        {
            SetCenter(latitude, longitude, altitude);
            SetZoomScale(zoomScale);
            SetOrientation(heading);
            SetPerspective(pitch);
        }

        /// <summary>
        /// Moves so that a rectangle of the earth fills a rectangle of pixels.
        /// </summary>
        public void MoveToRect(double north, double east, double south, double west, double pixelLeft, double pixelTop, double pixelWidth, double pixelHeight, int animation)
        {
            double metresWide = EarthRadius * Math.Abs(east - west) * Math.PI / 180;
            double metresHigh = Math.Abs(MercatorY(north) - MercatorY(south));
            double metresPerPixel = Math.Max(metresWide / Math.Max(1, pixelWidth), metresHigh / Math.Max(1, pixelHeight));
            MoveToPoint((north + south) / 2, (east + west) / 2, 0, (int)Math.Ceiling(metresPerPixel * 100), 0, 0, animation);
        }

        public void CancelAnimation()
        {
            if (animation != null)
            {
                EngineRuntime.Cancel(animation);
                animation = null;
                observer?.AnimationDone();
            }
        }

        public void ShowPoiCategory(uint category, bool visible)
        {
            Invalidate();
        }

        public void ShowGuidance(IGuidance guidance)
        {
            Invalidate();
        }

        public IGesture GetGesture()
        {
            return gesture;
        }

        /// <summary>
        /// Moves the map so that the point under one pixel comes under another.
        /// </summary>
        internal void Pan(int fromX, int fromY, int toX, int toY)
        {
            double lat, lon, alt;
            PixelToGeo(centerX - (toX - fromX), centerY - (toY - fromY), out lat, out lon, out alt);
            SetCenter(lat, lon, altitude);
        }

        internal void Zoom(double factor)
        {
            SetZoomScale((uint)(zoomScale * factor));
        }
    }

    /// <summary>
    /// Turns touch frames into pans (one finger) and pinches (two).
    /// </summary>
    internal class EngineGesture : IGesture
    {
        readonly EngineMap map;
        readonly Dictionary<int, int> behaviours = new Dictionary<int, int> { { (int)MapGesture.Pan, 1 }, { (int)MapGesture.Pinch, 1 } };
        readonly Dictionary<int, TouchPoint> touching = new Dictionary<int, TouchPoint>();
        IGestureObserver observer;
        double pinchStart;

        internal EngineGesture(EngineMap map)
        {
            this.map = map;
        }

        public void SetObserver(IGestureObserver observer)
        {
            this.observer = observer;
        }

        public int GestureConfigured(int gesture)
        {
            int behaviour;
            return behaviours.TryGetValue(gesture, out behaviour) ? behaviour : 0;
        }

        public void ConfigureGesture(int gesture, int behavior)
        {
            behaviours[gesture] = behavior;
        }

        static double Length(TouchPoint a, TouchPoint b)
        {
            return Math.Sqrt((a.posX - b.posX) * (a.posX - b.posX) + (a.posY - b.posY) * (a.posY - b.posY));
        }

        public void SetTouchPoints(TouchPoint[] touchPoints, int size)
        {
            for (int i = 0; i < size; i++)
            {
                TouchPoint point = touchPoints[i];
                TouchPoint before;
                bool moved = touching.TryGetValue(point.id, out before);
                if (point.action == (int)System.Windows.Input.TouchAction.Up)
                {
                    touching.Remove(point.id);
                    if (touching.Count == 0 && observer != null)
                    {
                        observer.GestureEnded();
                    }
                    continue;
                }
                touching[point.id] = point;
                if (touching.Count == 2)
                {
                    TouchPoint[] two = touching.Values.ToArray();
                    double length = Length(two[0], two[1]);
                    if (point.action == (int)System.Windows.Input.TouchAction.Down || pinchStart == 0)
                    {
                        pinchStart = length;
                    }
                    else if (GestureConfigured((int)MapGesture.Pinch) != 0 && length > 0)
                    {
                        map.Zoom(Length(before, two[point.id == two[0].id ? 1 : 0]) / length);
                        if (observer != null)
                        {
                            observer.PinchTriggered((two[0].posX + two[1].posX) / 2, (two[0].posY + two[1].posY) / 2, (int)pinchStart, (int)length);
                        }
                    }
                }
                else if (moved && touching.Count == 1 && point.action == (int)System.Windows.Input.TouchAction.Move && GestureConfigured((int)MapGesture.Pan) != 0)
                {
                    map.Pan(before.posX, before.posY, point.posX, point.posY);
                    if (observer != null)
                    {
                        observer.PanTriggered(before.posX, before.posY, point.posX, point.posY);
                    }
                }
            }
            if (touching.Count < 2)
            {
                pinchStart = 0;
            }
        }
    }

    /// <summary>
    /// An object on the map.
    /// </summary>
    internal abstract class EngineMapObject : IMapObject
    {
        static uint lastId;
        readonly uint id = ++lastId;

        internal uint ZIndex { get; private set; }
        internal bool Visible { get; private set; } = true;
        internal abstract int Colour { get; }

        /// <summary>
        /// Where it is drawn, as latitude and longitude pairs.
        /// </summary>
        internal abstract IEnumerable<KeyValuePair<double, double>> Points();

        public uint getId()
        {
            return id;
        }

        public abstract int getType();

        public uint getZIndex()
        {
            return ZIndex;
        }

        public void setZIndex(uint zIndex)
        {
            ZIndex = zIndex;
        }

        public int isVisible()
        {
            return Visible ? 1 : 0;
        }

        public void setVisible(int visible)
        {
            Visible = visible != 0;
        }
    }

    internal class EngineMapIcon : EngineMapObject, IMapIcon
    {
        double latitude, longitude;

        internal override int Colour
        {
            get { return unchecked((int)0xFFD02020); }
        }

        internal override IEnumerable<KeyValuePair<double, double>> Points()
        {
            yield return new KeyValuePair<double, double>(latitude, longitude);
        }

        public override int getType()
        {
            return (int)MapObject.MapObjectType.ICON;
        }

        public void setData(IntPtr data, uint size)
        {
        }

        public void setCategory(uint category)
        {
        }

        public void setLocation(double latitude, double longitude)
        {
            this.latitude = latitude;
            this.longitude = longitude;
        }

        public void getLocation(out double latitude, out double longitude)
        {
            latitude = this.latitude;
            longitude = this.longitude;
        }

        public void setAnchorPoint(int x, int y)
        {
        }

        public void setSize(uint width, uint height)
        {
        }
    }

    internal class EngineMapRoute : EngineMapObject, IMapRoute
    {
        IRoute route;
        byte r = 0x20, g = 0x60, b = 0xD0, a = 0xFF;
        bool maneuverNumbers;
        int routeType;

        internal override int Colour
        {
            get { return (a << 24) | (r << 16) | (g << 8) | b; }
        }

        internal override IEnumerable<KeyValuePair<double, double>> Points()
        {
            IEnumerable<KeyValuePair<double, double>> points = route as IEnumerable<KeyValuePair<double, double>>;
            return points ?? Enumerable.Empty<KeyValuePair<double, double>>();
        }

        public override int getType()
        {
            return (int)MapObject.MapObjectType.ROUTE;
        }

        public void setRoute(IRoute route)
        {
            this.route = route;
        }

        public IRoute getRoute()
        {
            return route;
        }

        public void setColor(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public uint getColor(out byte r, out byte g, out byte b, out byte a)
        {
            r = this.r;
            g = this.g;
            b = this.b;
            a = this.a;
            return (uint)Colour;
        }

        public void setManeuverNumberDisplayed(bool displayed)
        {
            maneuverNumbers = displayed;
        }

        public bool isManeuverNumberDisplayed()
        {
            return maneuverNumbers;
        }

        public void setRouteType(int type)
        {
            routeType = type;
        }

        public int getRouteType()
        {
            return routeType;
        }
    }

    /// <summary>
    /// The engine's network use: online or offline, and the map data it has fetched. Moving the
    /// map to an area it has not shown before, while online, fetches that area's data.
    /// </summary>
    internal class EngineConnection : IComConnection
    {
        internal static readonly EngineConnection Instance = new EngineConnection();
        const int TileBytes = 4096;
        readonly HashSet<string> fetched = new HashSet<string>();
        readonly List<IComConnectionObserver> observers = new List<IComConnectionObserver>();
        bool online;
        int bytes;

        public int RegisterComConnectionObserver(IComConnectionObserver observer)
        {
            observers.Add(observer);
            return 0;
        }

        public int SetOnline(int enabled)
        {
            online = enabled != 0;
            observers.ForEach(o => o.ConnectionStatusChange(online ? 0 : 1));
            return 0;
        }

        public int GetConnectionStatus(out int status)
        {
            status = online ? 0 : 1;
            return 0;
        }

        public int GetDataTransferVolume(out int bytes)
        {
            bytes = this.bytes;
            return 0;
        }

        /// <summary>
        /// Fetches the data of the area around a point, once per area and zoom level.
        /// </summary>
        internal void Fetch(double latitude, double longitude, uint zoomScale)
        {
            double size = zoomScale / 100.0 * 256 / 111320;
            string tile = Math.Floor(latitude / size) + "/" + Math.Floor(longitude / size) + "/" + (int)Math.Log(zoomScale, 2);
            if (!online || !fetched.Add(tile))
            {
                return;
            }
            observers.ForEach(o => o.NetworkActivityStarted());
            bytes += TileBytes;
            observers.ForEach(o => o.DataDownloaded());
            observers.ForEach(o => o.NetworkActivityFinished());
        }

        internal void ClearCache()
        {
            fetched.Clear();
        }
    }

    /// <summary>
    /// The engine's log, handed to the registered content handler.
    /// </summary>
    internal class EngineDebug : IComDebug
    {
        static IComDebugContentHandler handler;

        public int RegisterComDebugContentHandler(IComDebugContentHandler observer)
        {
            handler = observer;
            Log(0, 0, "Debug log attached");
            return 0;
        }

        internal static void Log(int level, int component, string text)
        {
            if (handler != null)
            {
                handler.ForwardText(level, component, text);
            }
        }
    }

    /// <summary>
    /// The positions and compass readings the app hands the engine.
    /// </summary>
    internal class EngineSensors : IComSensors
    {
        internal static readonly EngineSensors Instance = new EngineSensors();

        internal IComMapMatcherObserver MapMatcher { get; private set; }
        internal double[] LastPosition { get; private set; }
        internal int CompassHeading { get; private set; }
        internal int CompassCalibration { get; private set; }

        public void RegisterComSensorsObserver(IComSensorsObserver observer)
        {
        }

        public void RegisterComMapMatcherObserver(IComMapMatcherObserver aObserver)
        {
            MapMatcher = aObserver;
        }

        public void UpdatePosition(double latitude, double longitude, double course, double altitude, double speed, double horizontalAccuracy, double verticalAccuracy, uint time, int positionType)
        {
            LastPosition = new[] { latitude, longitude, course, altitude, speed, horizontalAccuracy, verticalAccuracy, time, positionType };
            EngineDebug.Log(0, 0, "Position " + latitude + ", " + longitude);
            EngineGuidance.Fix(LastPosition);
            if (MapMatcher != null)
            {
                MapMatcher.MapMatchedLocationUpdated(new EngineMapMatchedLocation(LastPosition));
            }
        }

        public void UpdatePositioningStatus(int positioningStatus)
        {
        }

        public void UpdateCompassHeading(int heading)
        {
            CompassHeading = heading;
        }

        public void UpdateCompassCalibrationState(int calibrationState)
        {
            CompassCalibration = calibrationState;
        }
    }

    /// <summary>
    /// The map sensor: collects map data while enabled, on the connection types it is told.
    /// </summary>
    internal class EngineMapSensor : IMapSensor
    {
        bool enabled;

        internal uint ConnectionType { get; private set; } = uint.MaxValue;

        public bool isEnabled()
        {
            return enabled;
        }

        public void setEnabled(bool enabled)
        {
            this.enabled = enabled;
        }

        public void clearLocalData()
        {
        }

        public void setConnectionType(uint type)
        {
            ConnectionType = type;
        }
    }
}
