/*
 * MapRoute is a map object that draws a route. It keeps its native object in the MapObject base
 * and casts it to IMapRoute on each access. It is created either around an existing native route
 * or through the runtime singleton's factory, and every property reads or writes the native object
 * directly.
 */
using System;
using System.Device.Location;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using MeldaNia.COM;
using Microsoft.Phone.Controls.Maps;

namespace MeldaNia
{
    public class MapRoute : MapObject
    {
        internal MapRoute(IMapRoute route)
            : base((IMapObject)route)
        { }

        public MapRoute()
            : base((IMapObject)RuntimeSingleton.GetInstance().MapObjectFactory.createMapRoute())
        {
        }

        public Route Route
        { 
            // Builds a new Route on each read, so its maneuver cache starts empty every time.
            get { return new Route(theMapRoute.getRoute()); } 
            // Passes on the wrapped native route, so a null value throws NullReferenceException.
            set { theMapRoute.setRoute(value.comRoute); } 
        }

        public RouteType routeType 
        { 
            get { return (RouteType)theMapRoute.getRouteType(); } 
            set { theMapRoute.setRouteType((int)value); } 
        }

        public System.Windows.Media.Color Color
        {
            get
            {
                Byte r, g, b, a;
                theMapRoute.getColor(out r, out g, out b, out a);
                // The native side returns r, g, b, a, which FromArgb takes with alpha first.
                return System.Windows.Media.Color.FromArgb(a, r, g, b);
            }
            set
            {
                theMapRoute.setColor(value.R, value.G, value.B, value.A);
            }
        }

        public bool ManeuverNumberDisplayed
        {
            get
            {
                return theMapRoute.isManeuverNumberDisplayed();
            }
            set
            {
                theMapRoute.setManeuverNumberDisplayed(value);
            }
        }

        private IMapRoute theMapRoute
        {
            // The cast runs on every access and throws InvalidCastException if the base object is
            // not an IMapRoute.
            get { return (IMapRoute)theMapObject; }
        }

        public enum RouteType
        {
            PRIMARY = 0,
            SECONDARY = 1,
            TERTIARY = 2,
            USER_DEFINED = 3
        }
    }
}
