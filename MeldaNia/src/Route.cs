/*
 * Route wraps a native route and exposes its duration, length, maneuvers and bounding box. Every
 * read allows the native route to be null and then returns 0, an empty list or a default
 * rectangle. The maneuver list is built once, on first read, and reused after that.
 */
using System;
using System.Collections.Generic;
using MeldaNia.COM;
using Microsoft.Phone.Controls.Maps;

namespace MeldaNia
{
    public class Route
    {
        private List<Maneuver> maneuvers;
        /// <summary>
        /// Left internal so that MapRoute's setter can hand the native route back to the map route.
        /// </summary>
        internal IRoute comRoute;

        internal Route(IRoute route)
        {
            comRoute = route;
        }

        public UInt32 Duration
        {
            get
            {
                UInt32 duration = 0;
                if (comRoute != null)
                    comRoute.GetDuration(out duration);
                return duration;
            }
        }

        public UInt32 Length
        {
            get
            {
                UInt32 length = 0;
                if (comRoute != null)
                    comRoute.GetLength(out length);
                return length;
            }
        }

        public List<Maneuver> Maneuvers
        {
            get
            {
                // The list is built only once; later reads return the same instance, so later
                // native changes are not seen and changes a caller makes to the list remain. With
                // a null native route, an empty list is cached.
                if (maneuvers == null)
                {
                    maneuvers = new List<Maneuver>();
                    UInt32 maneuverCount = 0;
                    if (comRoute != null)
                    {
                        comRoute.GetManeuversCount(out maneuverCount);
                        // A count of 3 fetches the indices 0, 1 and 2.
                        for (UInt32 i = 0; i < maneuverCount; ++i)
                        {
                            IManeuver maneuver = null;
                            comRoute.GetManeuverAt(i, out maneuver);
                            maneuvers.Add(new Maneuver(maneuver));
                        }

                    }
                }
                return maneuvers;
            }
        }

        public UInt32 DurationAtSpeed(UInt32 speed)
        {
            UInt32 duration = 0;
            // The unit of speed is whatever the native route expects; with a null route the result
            // is 0.
            if (comRoute != null)
                comRoute.GetDurationAtSpeed(speed, out duration);
            return duration;
        }

        public LocationRect BoundingBox
        {
            get 
            { 
                // With a null native route, this default rectangle is returned unchanged.
                LocationRect locationRect = new LocationRect();
                if (comRoute != null)
                {
                    double north, south, east, west;
                    // The native out order is north, west, south, east, unlike MoveToRect's north,
                    // east, south, west, so each value is assigned by name.
                    comRoute.GetBoundingBox(out north, out west, out south, out east);
                    locationRect.North = north;
                    locationRect.West = west;
                    locationRect.South = south;
                    locationRect.East = east;
                }
                return locationRect; 
            }
        }
    }
}
