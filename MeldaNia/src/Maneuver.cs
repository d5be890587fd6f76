/*
 * Maneuver gives a read-only view of one native maneuver object. Every property calls the wrapped
 * object on each read, with no caching, so values follow whatever the native side reports at that
 * moment. Integer codes from the native side are cast into the nested enums, whose numeric values
 * must match those codes.
 */
using System;
using MeldaNia.COM;
using System.Device.Location;

namespace MeldaNia
{
    public class Maneuver
    {
        /// <summary>
        /// Set once by the constructor and used by every property.
        /// </summary>
        private IManeuver maneuver;

        /// <summary>
        /// Only code in this assembly can create instances; no null check is made, so a null
        /// argument fails on the first property read.
        /// </summary>
        internal Maneuver(IManeuver maneuver)
        {
            this.maneuver = maneuver;
        }

        public GeoCoordinate GeoCoordinates
        {
            get
            {
                Double latitude, longitude, altitude;
                // Altitude is read here but not passed on, so the returned coordinate holds only
                // latitude and longitude.
                maneuver.getGeoCoordinates(out latitude, out longitude, out altitude);
                // GeoCoordinate throws ArgumentOutOfRangeException if latitude is outside -90..90
                // or longitude outside -180..180.
                return new GeoCoordinate(latitude, longitude);
            }
        }

        public UInt32 DistanceFromStart { get { return maneuver.getDistanceFromStart(); } }
        public UInt32 DistanceFromPreviousManeuver { get { return maneuver.getDistanceFromPreviousManeuver(); } }
        public string RoadName { get { return maneuver.getRoadName(); } }
        public string NextRoadName { get { return maneuver.getNextRoadName(); } }
        public string RouteName { get { return maneuver.getRouteName(); } }
        public string NextRouteName { get { return maneuver.getNextRouteName(); } }

        /// <summary>
        /// These casts are unchecked: a native code with no matching member, such as 99, still
        /// becomes an enum value and prints as "99" rather than throwing.
        /// </summary>
        public ActionId Action { get { return (ActionId)maneuver.getAction(); } }
        public TurnId Turn { get { return (TurnId)maneuver.getTurn(); } }
        public IconId Icon { get { return (IconId)maneuver.getIcon(); } }
        public TrafficDir TrafficDirection { get { return (TrafficDir)maneuver.getTrafficDirection(); } }

        public UInt32 Angle { get { return maneuver.getAngle(); } }
        public UInt32 MapOrientation { get { return maneuver.getMapOrientation(); } }

        /// <summary>
        /// Members are matched to native action codes by number, so renumbering or reordering them
        /// changes what each code means.
        /// </summary>
        public enum ActionId
        {
            ACTION_UNDEFINED = 0,
            ACTION_NO_ACTION = 1,
            ACTION_END = 2,
            ACTION_STOPOVER = 3,
            ACTION_JUNCTION = 4,
            ACTION_ROUNDABOUT = 5,
            ACTION_UTURN = 6,
            ACTION_ENTER_HIGHWAY_FROM_RIGHT = 7,
            ACTION_ENTER_HIGHWAY_FROM_LEFT = 8,
            ACTION_ENTER_HIGHWAY = 9,
            ACTION_LEAVE_HIGHWAY = 10,
            ACTION_CHANGE_HIGHWAY = 11,
            ACTION_CONTINUE_HIGHWAY = 12,
            ACTION_FERRY = 13,
            ACTION_PASS_JUNCTION = 14,
            ACTION_PASS_STATION = 15
        }

        /// <summary>
        /// The roundabout icons come in two runs of twelve, and each left-hand (_LH) member is
        /// twelve above its plain one; for example ICON_ROUNDABOUT_3 is 20 and ICON_ROUNDABOUT_3_LH
        /// is 32.
        /// </summary>
        public enum IconId
        {
            ICON_UNDEFINED = 0,
            ICON_GO_STRAIGHT = 1,
            ICON_UTURN_RIGHT = 2,
            ICON_UTURN_LEFT = 3,
            ICON_KEEP_RIGHT = 4,
            ICON_LIGHT_RIGHT = 5,
            ICON_QUITE_RIGHT = 6,
            ICON_HEAVY_RIGHT = 7,
            ICON_KEEP_LEFT = 8,
            ICON_LIGHT_LEFT = 9,
            ICON_QUITE_LEFT = 10,
            ICON_HEAVY_LEFT = 11,
            ICON_ENTER_MOTORWAY_RIGHT_LANE = 12,
            ICON_ENTER_MOTORWAY_LEFT_LANE = 13,
            ICON_LEAVE_MOTORWAY_RIGHT_LANE = 14,
            ICON_LEAVE_MOTORWAY_LEFT_LANE = 15,
            ICON_MOTORWAY_KEEP_RIGHT = 16,
            ICON_MOTORWAY_KEEP_LEFT = 17,
            ICON_ROUNDABOUT_1 = 18,
            ICON_ROUNDABOUT_2 = 19,
            ICON_ROUNDABOUT_3 = 20,
            ICON_ROUNDABOUT_4 = 21,
            ICON_ROUNDABOUT_5 = 22,
            ICON_ROUNDABOUT_6 = 23,
            ICON_ROUNDABOUT_7 = 24,
            ICON_ROUNDABOUT_8 = 25,
            ICON_ROUNDABOUT_9 = 26,
            ICON_ROUNDABOUT_10 = 27,
            ICON_ROUNDABOUT_11 = 28,
            ICON_ROUNDABOUT_12 = 29,
            ICON_ROUNDABOUT_1_LH = 30,
            ICON_ROUNDABOUT_2_LH = 31,
            ICON_ROUNDABOUT_3_LH = 32,
            ICON_ROUNDABOUT_4_LH = 33,
            ICON_ROUNDABOUT_5_LH = 34,
            ICON_ROUNDABOUT_6_LH = 35,
            ICON_ROUNDABOUT_7_LH = 36,
            ICON_ROUNDABOUT_8_LH = 37,
            ICON_ROUNDABOUT_9_LH = 38,
            ICON_ROUNDABOUT_10_LH = 39,
            ICON_ROUNDABOUT_11_LH = 40,
            ICON_ROUNDABOUT_12_LH = 41,
            ICON_START = 42,
            ICON_END = 43,
            ICON_FERRY = 44,
            ICON_PASS_STATION = 45
        }

        /// <summary>
        /// Only 0 and 1 are named; any other native value passes through the cast without a name.
        /// </summary>
        public enum TrafficDir
        {
            TRAFFIC_DIR_LEFT = 0,
            TRAFFIC_DIR_RIGHT = 1
        }

        /// <summary>
        /// For the roundabout members the value is n + 11; for example TURN_ROUNDABOUT_5 is 16.
        /// </summary>
        public enum TurnId
        {
            TURN_UNDEFINED = 0,
            TURN_NO_TURN = 1,     // no turn necessary
            TURN_KEEP_MIDDLE = 2,
            TURN_KEEP_RIGHT = 3,
            TURN_LIGHT_RIGHT = 4,
            TURN_QUITE_RIGHT = 5,
            TURN_HEAVY_RIGHT = 6,
            TURN_KEEP_LEFT = 7,
            TURN_LIGHT_LEFT = 8,
            TURN_QUITE_LEFT = 9,
            TURN_HEAVY_LEFT = 10,
            TURN_RETURN = 11,     // U-turn
            TURN_ROUNDABOUT_1 = 12,
            TURN_ROUNDABOUT_2 = 13,
            TURN_ROUNDABOUT_3 = 14,
            TURN_ROUNDABOUT_4 = 15,
            TURN_ROUNDABOUT_5 = 16,
            TURN_ROUNDABOUT_6 = 17,
            TURN_ROUNDABOUT_7 = 18,
            TURN_ROUNDABOUT_8 = 19,
            TURN_ROUNDABOUT_9 = 20,
            TURN_ROUNDABOUT_10 = 21,
            TURN_ROUNDABOUT_11 = 22,
            TURN_ROUNDABOUT_12 = 23
        }
    }
}
