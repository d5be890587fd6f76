/*
 * RoadElement is a snapshot of one native road element. Its constructor asks the native object for
 * each value once and stores them in plain auto-properties. Later native changes are not
 * reflected, and because the setters are public, callers can change the copy. Integer flags become
 * bools and integer codes are cast to the nested enums.
 */
using System;
using Microsoft.Phone.Net.NetworkInformation;
using System.Device.Location;
using MeldaNia.COM;

namespace MeldaNia
{
    public class RoadElement
    {
        public FormOfWay Form { get; set; }
        /// <summary>
        /// Holds the raw bit field; test it with the Attribute values, for example (Attributes
        /// &amp; (int)Attribute.TUNNEL) != 0.
        /// </summary>
        public int Attributes { get; set; }
        public bool IsPlural { get; set; }
        public Plural PluralType { get; set; }

        public string RoadName { get; set; }
        public string RouteName { get; set; }

        public int SpeedLimit { get; set; }
        public int AverageSpeed { get; set; }

        public int NumberOfLanes { get; set; }

        public bool IsPedestrian { get; set; }

        /// <summary>
        /// Reads every value in one pass.
        /// </summary>
        internal RoadElement(IComRoadElement comRoadElement)
        {
            int form;
            comRoadElement.GetFormOfWay(out form);
            // Unchecked cast: an unknown code is kept as an unnamed FormOfWay value.
            Form = (FormOfWay)form;

            int attributes;
            comRoadElement.GetAttributes(out attributes);
            Attributes = attributes;

            string roadName;
            comRoadElement.GetRoadName(out roadName);
            RoadName = roadName;

            string routeName;
            comRoadElement.GetRouteName(out routeName);
            RouteName = routeName;

            int plural;
            comRoadElement.IsPlural(out plural);
            // Any nonzero value counts as true.
            IsPlural = (plural != 0);

            int pluralType;
            comRoadElement.GetPluralType(out pluralType);
            PluralType = (Plural)pluralType;

            int speedLimit;
            comRoadElement.GetSpeedLimit(out speedLimit);
            SpeedLimit = speedLimit;

            int averageSpeed;
            comRoadElement.GetAverageSpeed(out averageSpeed);
            AverageSpeed = averageSpeed;

            int numberOfLanes;
            comRoadElement.GetNumberOfLanes(out numberOfLanes);
            NumberOfLanes = numberOfLanes;

            int isPedestrian;
            comRoadElement.IsPedestrian(out isPedestrian);
            // Any nonzero value counts as true.
            IsPedestrian = (isPedestrian != 0);
        }

        /// <summary>
        /// The low two bits form a direction field, with DIR_BOTH being DIR_FORWARD | DIR_BACKWARD,
        /// or 3. UNDEFINED and DIR_NO_CARS are both 0, so they cannot be told apart. The other
        /// members are single-bit flags, so 0x00005003 means DIR_BOTH with TOLLROAD and TUNNEL.
        /// </summary>
        public enum Attribute
        {
            UNDEFINED = 0x00000000,
            DIR_NO_CARS   = 0x00000000,
            DIR_FORWARD   = 0x00000001,
            DIR_BACKWARD  = 0x00000002,
            DIR_BOTH      = 0x00000003,
            DIRT_ROAD                     = 0x00000100,
            USAGE_FEE_REQUIRED            = 0x00000200,
            CARPOOL                       = 0x00000400,
            URBAN                         = 0x00000800,
            TOLLROAD                      = 0x00001000,
            NO_THROUGH_TRAFFIC            = 0x00002000,
            TUNNEL                        = 0x00004000,
            EXPLICATION                   = 0x00008000,
            SLIPROAD                      = 0x00040000,
            UNDER_CONSTRUCTION            = 0x00100000,
            HAS_LANE_DIR                  = 0x00200000,
            HAS_LANE_EXIT                 = 0x00400000,
            FERRY                         = 0x00800000,
            RAIL_FERRY                    = 0x01000000
        }

        public enum FormOfWay
        {
            UNDEFINED = 0,
            MOTORWAY = 1,        
            MULTI_CARRIAGEWAY = 2, // used to be DIVIDED_HIGHWAY so DIVIDED_HIGHWAY should be handled as well        
            SINGLE_CARRIAGEWAY = 3, // used to be UNDIVIDED_HIGHWAY so UNDIVIDED_HIGHWAY should be handled as well        
            ROUNDABOUT = 4,        
            SPECIAL_TRAFFIC_FIGURE = 5,        
            SLIPROAD = 6,        
            PEDESTRIAN_ZONE = 7,        
            PEDESTRIAN_WALKWAY = 8,        
            SERVICE_ACCESS_PARKING = 9,        
            SERVICE_ACCESS_OTHER = 10,        
            SERVICE_ROAD = 11,        
            ETA_PARKING_PLACE = 12,        
            ETA_PARKING_BUILDING = 13,        
            ETA_UNSTRUCTURED_TRAFFIC_SQUARE = 14,        
            ROAD_FOR_AUTHORITIES = 15
        }

        /// <summary>
        /// Cast directly from the native plural code.
        /// </summary>
        public enum Plural
        {
            PLURAL_NONE = 0,
            PLURAL_MANEUVER = 1,
            PLURAL_CONNECTOR = 2,
            PLURAL_INDETERMINATE = 3
        }
    }
}
