// Stand-in for the navigation half of MOSESWP7COM.dll (see Engine.cs): route plans, routing
// through the plan's stopovers (great-circle legs, a duration from a speed per mode, a maneuver
// per stopover, the bounding box), search (locations built from the query), guidance along a
// route on timer ticks or with the positions handed in (maneuvers, lanes, speed warnings,
// destination, voice prompts), the voice catalogue and map matching onto the route.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MeldaNia.COM;

namespace MeldaNia
{
    internal class EngineRoutePlan : IRoutePlan
    {
        internal readonly List<double[]> Stopovers = new List<double[]>();

        public void AddStopover(double latitude, double longitude)
        {
            Stopovers.Add(new[] { latitude, longitude });
        }

        public void InsertStopover(double latitude, double longitude, uint index)
        {
            if (index > Stopovers.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            Stopovers.Insert((int)index, new[] { latitude, longitude });
        }

        public void RemoveStopover(uint index)
        {
            if (index >= Stopovers.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            Stopovers.RemoveAt((int)index);
        }

        public void RemoveAllStopovers()
        {
            Stopovers.Clear();
        }

        public void GetStopoverAt(uint index, out double latitude, out double longitude)
        {
            if (index >= Stopovers.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            latitude = Stopovers[(int)index][0];
            longitude = Stopovers[(int)index][1];
        }

        public void StopoversCount(out uint count)
        {
            count = (uint)Stopovers.Count;
        }
    }

    /// <summary>
    /// Calculates a route over a few timer ticks, reporting its progress.
    /// </summary>
    internal class EngineRouter : IRouter
    {
        const int NoStartPoint = -8998, NoEndPoint = -8997, Cancelled = -8990;
        IRouterObserver observer;
        bool forceOnline;
        Func<bool> running;

        public void SetObserver(IRouterObserver observer)
        {
            this.observer = observer;
        }

        public void Calculate(IRoutePlan routePlan, RouteOptions.RouteMode routeMode, RouteOptions.RouteType routeType)
        {
            Cancel();
            List<double[]> stopovers = new List<double[]>(((EngineRoutePlan)routePlan).Stopovers);
            int progress = 0;
            running = () =>
            {
                if (stopovers.Count < 2)
                {
                    running = null;
                    observer.RoutingDone(stopovers.Count == 0 ? NoStartPoint : NoEndPoint, null);
                    return false;
                }
                if (progress < 100)
                {
                    observer.RoutingProgress(progress);
                    progress += 25;
                    return true;
                }
                running = null;
                observer.RoutingDone(0, new EngineRoute(stopovers, routeMode));
                return false;
            };
            EngineRuntime.Every(running);
        }

        public void Cancel()
        {
            if (running != null)
            {
                EngineRuntime.Cancel(running);
                running = null;
                observer.RoutingDone(Cancelled, null);
            }
        }

        public void SetForceOnline(bool forceOnline)
        {
            this.forceOnline = forceOnline;
        }

        public void GetForceOnline(out uint forceOnline)
        {
            forceOnline = this.forceOnline ? 1u : 0u;
        }
    }

    /// <summary>
    /// A route through its stopovers: great-circle legs, a maneuver at each stopover.
    /// </summary>
    internal class EngineRoute : IRoute, IEnumerable<KeyValuePair<double, double>>
    {
        internal readonly List<double[]> Points;
        internal readonly List<EngineManeuver> Maneuvers = new List<EngineManeuver>();
        readonly double speed;

        internal EngineRoute(List<double[]> points, RouteOptions.RouteMode mode)
        {
            Points = points;
            // Kilometres an hour for each mode.
            speed = mode == RouteOptions.RouteMode.MODE_PEDESTRIAN ? 5 : mode == RouteOptions.RouteMode.MODE_TRACK ? 15 : 60;
            double start = 0;
            for (int i = 0; i < points.Count; i++)
            {
                double leg = i == 0 ? 0 : Distance(points[i - 1], points[i]);
                start += leg;
                double bearingIn = i == 0 ? Bearing(points[0], points[1]) : Bearing(points[i - 1], points[i]);
                double bearingOut = i == points.Count - 1 ? bearingIn : Bearing(points[i], points[i + 1]);
                Maneuvers.Add(new EngineManeuver(points[i], (uint)start, (uint)leg, i, points.Count, bearingIn, bearingOut));
            }
            Length = start;
        }

        internal double Length { get; private set; }

        internal static double Distance(double[] a, double[] b)
        {
            return new System.Device.Location.GeoCoordinate(a[0], a[1]).GetDistanceTo(new System.Device.Location.GeoCoordinate(b[0], b[1]));
        }

        internal static double Bearing(double[] a, double[] b)
        {
            double f1 = a[0] * Math.PI / 180, f2 = b[0] * Math.PI / 180, dl = (b[1] - a[1]) * Math.PI / 180;
            double y = Math.Sin(dl) * Math.Cos(f2), x = Math.Cos(f1) * Math.Sin(f2) - Math.Sin(f1) * Math.Cos(f2) * Math.Cos(dl);
            return (Math.Atan2(y, x) * 180 / Math.PI + 360) % 360;
        }

        /// <summary>
        /// The point a distance along the route, and the leg it is on.
        /// </summary>
        internal double[] At(double distance, out int leg)
        {
            for (leg = 1; leg < Points.Count; leg++)
            {
                double length = Distance(Points[leg - 1], Points[leg]);
                if (distance <= length || leg == Points.Count - 1)
                {
                    double t = length > 0 ? Math.Min(1, distance / length) : 1;
                    return new[] { Points[leg - 1][0] + (Points[leg][0] - Points[leg - 1][0]) * t, Points[leg - 1][1] + (Points[leg][1] - Points[leg - 1][1]) * t };
                }
                distance -= length;
            }
            leg = 1;
            return Points[0];
        }

        /// <summary>
        /// How far along the route the route point nearest to a position is.
        /// </summary>
        internal double Along(double[] position)
        {
            double best = double.MaxValue, along = 0, step = Math.Max(1, Length / 1000);
            // The last step samples the route's end.
            for (double d = 0; d < Length + step; d += step)
            {
                int leg;
                double at = Math.Min(d, Length);
                double gap = Distance(At(at, out leg), position);
                if (gap < best)
                {
                    best = gap;
                    along = at;
                }
            }
            return along;
        }

        public void GetLength(out uint length)
        {
            length = (uint)Math.Round(Length);
        }

        public void GetDuration(out uint duration)
        {
            GetDurationAtSpeed((uint)speed, out duration);
        }

        public void GetManeuversCount(out uint count)
        {
            count = (uint)Maneuvers.Count;
        }

        public void GetManeuverAt(uint index, out IManeuver maneuver)
        {
            maneuver = Maneuvers[(int)index];
        }

        /// <summary>
        /// Seconds to drive the route at a speed in kilometres an hour.
        /// </summary>
        public void GetDurationAtSpeed(uint speed, out uint duration)
        {
            duration = speed == 0 ? uint.MaxValue : (uint)Math.Round(Length / (speed / 3.6));
        }

        public void GetBoundingBox(out double top, out double left, out double bottom, out double right)
        {
            top = Points.Max(p => p[0]);
            bottom = Points.Min(p => p[0]);
            left = Points.Min(p => p[1]);
            right = Points.Max(p => p[1]);
        }

        /// <summary>
        /// The points the map draws: every 10 m along the legs, and the last stopover.
        /// </summary>
        public IEnumerator<KeyValuePair<double, double>> GetEnumerator()
        {
            int leg;
            for (double d = 0; d < Length; d += 10)
            {
                double[] point = At(d, out leg);
                yield return new KeyValuePair<double, double>(point[0], point[1]);
            }
            yield return new KeyValuePair<double, double>(Points[Points.Count - 1][0], Points[Points.Count - 1][1]);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The maneuver at a stopover: start, stopover or end, with the turn from the road in to the
    /// road out.
    /// </summary>
    internal class EngineManeuver : IManeuver
    {
        readonly double[] point;
        readonly uint fromStart, fromPrevious, action, icon, orientation;
        readonly int index;

        internal EngineManeuver(double[] point, uint fromStart, uint fromPrevious, int index, int count, double bearingIn, double bearingOut)
        {
            this.point = point;
            this.fromStart = fromStart;
            this.fromPrevious = fromPrevious;
            this.index = index;
            orientation = (uint)Math.Round(bearingOut) % 360;
            Angle = (uint)Math.Round((bearingOut - bearingIn + 360) % 360) % 360;
            Turn = TurnFor(Angle);
            action = index == 0 ? (uint)Maneuver.ActionId.ACTION_NO_ACTION : index == count - 1 ? (uint)Maneuver.ActionId.ACTION_END : (uint)Maneuver.ActionId.ACTION_STOPOVER;
            icon = index == 0 ? (uint)Maneuver.IconId.ICON_START : index == count - 1 ? (uint)Maneuver.IconId.ICON_END : IconFor(Turn);
        }

        internal uint Angle { get; private set; }
        internal Maneuver.TurnId Turn { get; private set; }

        /// <summary>
        /// The turn for an angle between the roads, clockwise from straight on.
        /// </summary>
        internal static Maneuver.TurnId TurnFor(uint angle)
        {
            if (angle < 20 || angle > 340) return Maneuver.TurnId.TURN_NO_TURN;
            if (angle < 60) return Maneuver.TurnId.TURN_LIGHT_RIGHT;
            if (angle < 120) return Maneuver.TurnId.TURN_QUITE_RIGHT;
            if (angle < 170) return Maneuver.TurnId.TURN_HEAVY_RIGHT;
            if (angle <= 190) return Maneuver.TurnId.TURN_RETURN;
            if (angle < 240) return Maneuver.TurnId.TURN_HEAVY_LEFT;
            if (angle < 300) return Maneuver.TurnId.TURN_QUITE_LEFT;
            return Maneuver.TurnId.TURN_LIGHT_LEFT;
        }

        static uint IconFor(Maneuver.TurnId turn)
        {
            switch (turn)
            {
                case Maneuver.TurnId.TURN_LIGHT_RIGHT: return (uint)Maneuver.IconId.ICON_LIGHT_RIGHT;
                case Maneuver.TurnId.TURN_QUITE_RIGHT: return (uint)Maneuver.IconId.ICON_QUITE_RIGHT;
                case Maneuver.TurnId.TURN_HEAVY_RIGHT: return (uint)Maneuver.IconId.ICON_HEAVY_RIGHT;
                case Maneuver.TurnId.TURN_RETURN: return (uint)Maneuver.IconId.ICON_UTURN_LEFT;
                case Maneuver.TurnId.TURN_HEAVY_LEFT: return (uint)Maneuver.IconId.ICON_HEAVY_LEFT;
                case Maneuver.TurnId.TURN_QUITE_LEFT: return (uint)Maneuver.IconId.ICON_QUITE_LEFT;
                case Maneuver.TurnId.TURN_LIGHT_LEFT: return (uint)Maneuver.IconId.ICON_LIGHT_LEFT;
                default: return (uint)Maneuver.IconId.ICON_GO_STRAIGHT;
            }
        }

        /// <summary>
        /// The voice prompt for the maneuver, a file of the engine's voice.
        /// </summary>
        internal string Prompt
        {
            get
            {
                if (action == (uint)Maneuver.ActionId.ACTION_END) return "voice/destination.wav";
                if (Turn == Maneuver.TurnId.TURN_NO_TURN) return "voice/straight.wav";
                return Angle < 180 ? "voice/turn_right.wav" : "voice/turn_left.wav";
            }
        }

        public void getGeoCoordinates(out double latitude, out double longitude, out double altitude)
        {
            latitude = point[0];
            longitude = point[1];
            altitude = 0;
        }

        public uint getDistanceFromStart() { return fromStart; }
        public uint getDistanceFromPreviousManeuver() { return fromPrevious; }
        /// <summary>
        /// In this stub a road name is "Leg" with the maneuver's index, and the next road is the
        /// next index. A navigation engine gives the names of the roads at the maneuver.
        /// </summary>
        public string getRoadName() { return "Leg " + index; }
        public string getNextRoadName() { return "Leg " + (index + 1); }
        public string getRouteName() { return ""; }
        public string getNextRouteName() { return ""; }
        public uint getAction() { return action; }
        public uint getTurn() { return (uint)Turn; }
        public uint getIcon() { return icon; }
        public uint getTrafficDirection() { return (uint)Maneuver.TrafficDir.TRAFFIC_DIR_RIGHT; }
        public uint getAngle() { return Angle; }
        public uint getMapOrientation() { return orientation; }
        public uint getDirections() { return 0; }
        public bool isOnRoute() { return true; }
    }

    /// <summary>
    /// A lane before a maneuver: where it leads, and whether that is the route.
    /// </summary>
    internal class EngineLaneInfo : ILaneInfo
    {
        readonly uint directions;
        readonly bool onRoute;

        internal EngineLaneInfo(LaneInfo.Direction directions, bool onRoute)
        {
            this.directions = (uint)directions;
            this.onRoute = onRoute;
        }

        public uint getDirections() { return directions; }
        public bool isOnRoute() { return onRoute; }
    }

    /// <summary>
    /// A found location: its address or place fields by index, position, type and meta data.
    /// </summary>
    internal class EngineLocation : ILocation
    {
        readonly Dictionary<uint, string> fields;
        readonly double latitude, longitude;
        readonly int type, metaData;

        internal EngineLocation(Dictionary<uint, string> fields, double latitude, double longitude, Location.LocationType type)
        {
            this.fields = fields;
            this.latitude = latitude;
            this.longitude = longitude;
            this.type = (int)type;
            metaData = (int)Location.LocationMetaData.MetaDataSearchCenter;
        }

        public void GetInfo(uint field, out string fieldValue)
        {
            fields.TryGetValue(field, out fieldValue);
        }

        public void GetGeoPosition(out double latitude, out double longitude)
        {
            latitude = this.latitude;
            longitude = this.longitude;
        }

        public void GetType(out int type) { type = this.type; }
        public void GetMetaData(out int metaData) { metaData = this.metaData; }
    }

    /// <summary>
    /// Search: each query answers, on the next timer tick, with locations built from it.
    /// </summary>
    internal class EngineFinder : IFinder
    {
        // Field indexes of Location's address and place fields.
        const uint Country = 1, State = 2, City = 6, Street = 11, House = 12, PlaceName = 20, PlaceCategory = 24;
        const int BadLocation = -7000, Cancelled = -6998;
        IFinderObserver observer;
        Func<bool> pending;

        public void SetObserver(IFinderObserver observer)
        {
            this.observer = observer;
        }

        void Answer(int error, params object[] results)
        {
            Cancel();
            pending = () =>
            {
                pending = null;
                observer.SearchDone(error, results);
                return false;
            };
            EngineRuntime.Every(pending);
        }

        static EngineLocation Address(double latitude, double longitude, string country, string state, string city, string street, string house)
        {
            Dictionary<uint, string> fields = new Dictionary<uint, string>();
            foreach (KeyValuePair<uint, string> field in new Dictionary<uint, string> { { Country, country }, { State, state }, { City, city }, { Street, street }, { House, house } })
            {
                if (!string.IsNullOrEmpty(field.Value))
                {
                    fields[field.Key] = field.Value;
                }
            }
            return new EngineLocation(fields, latitude, longitude, Location.LocationType.TypeAddress);
        }

        /// <summary>
        /// The address at a position, named by its coordinates.
        /// </summary>
        public void ReverseGeoCode(int searchType, double latitude, double longitude)
        {
            // In this stub the reverse geocode gives only a street field holding the coordinates
            // to four decimals, whatever the position. An engine would look up the address there.
            Answer(0, Address(latitude, longitude, null, null, null, string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.0000} {1:0.0000}", latitude, longitude), null));
        }

        /// <summary>
        /// "street [number], city[, country]" at the search centre; an empty query is a bad
        /// location.
        /// </summary>
        public void GeoCode(string searchString, double latitude, double longitude, uint maxResults, int lookahead, uint didYouMeanCount)
        {
            string[] parts = (searchString ?? "").Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
            if (parts.Length == 0 || maxResults == 0)
            {
                Answer(parts.Length == 0 ? BadLocation : 0);
                return;
            }
            string[] street = parts[0].Split(' ');
            bool numbered = street.Length > 1 && street.Last().All(char.IsDigit);
            Answer(0, Address(latitude, longitude, parts.Length > 2 ? parts[2] : null, null, parts.Length > 1 ? parts[1] : null,
                numbered ? string.Join(" ", street.Take(street.Length - 1)) : parts[0], numbered ? street.Last() : null));
        }

        /// <summary>
        /// Up to three places of the name and category, north of the centre within the radius.
        /// </summary>
        public void PlaceGeoCode(string placeName, string category, int placeType, double latitude, double longitude, uint radius, uint maxResults, int lookahead, uint didYouMeanCount)
        {
            if (string.IsNullOrEmpty(placeName))
            {
                Answer(BadLocation);
                return;
            }
            object[] places = new object[Math.Min(maxResults, 3)];
            for (int i = 0; i < places.Length; i++)
            {
                double metres = radius * (i + 1.0) / (places.Length + 1);
                places[i] = new EngineLocation(new Dictionary<uint, string> { { PlaceName, placeName + " " + (i + 1) }, { PlaceCategory, category } },
                    latitude + metres / 111320, longitude, Location.LocationType.TypePOI);
            }
            Answer(0, places);
        }

        public void StructuredGeoCode(string country, string state, string city, string street, string houseNumber, uint maxResults, uint didYouMeanCount)
        {
            if (string.IsNullOrEmpty(city) && string.IsNullOrEmpty(street))
            {
                Answer(BadLocation);
                return;
            }
            double[] near = EngineSensors.Instance.LastPosition ?? new double[] { 0, 0 };
            Answer(0, Address(near[0], near[1], country, state, city, street, houseNumber));
        }

        /// <summary>
        /// The places along a route: one at each maneuver.
        /// </summary>
        public void RouteGeoCode(IRoute route, uint radius)
        {
            EngineRoute engineRoute = route as EngineRoute;
            if (engineRoute == null)
            {
                Answer(BadLocation);
                return;
            }
            Answer(0, engineRoute.Points.Select(p => (object)Address(p[0], p[1], null, null, null, null, null)).ToArray());
        }

        public void Cancel()
        {
            if (pending != null)
            {
                EngineRuntime.Cancel(pending);
                pending = null;
                observer.SearchDone(Cancelled, new object[0]);
            }
        }
    }
}
