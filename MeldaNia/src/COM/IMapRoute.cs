using System;
using System.Runtime.InteropServices;

namespace MeldaNia.COM
{
    /// <summary>
    /// The Guid and the order of members must match the native interface, because COM calls go
    /// through the vtable by position, so reordering or inserting members breaks every later call.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("464ECC10-E1D8-4936-A21B-105051A74A61")]
    public interface IMapRoute
    {
        /**
         * Applies a route to this IMapRoute.
        */
        void setRoute(IRoute route);

        /**
        * Gets the route.
       */
        IRoute getRoute();

        /**
         * Sets the color of this map route.
         * @param r The value of red [0, 255]
         * @param g The value of green [0, 255]
         * @param b The value of blue [0, 255]
         * @param a Transparency value from 0 - 255
        */
        void setColor(byte r, byte g, byte b, byte a);

        /**
         * Gets the color of the route.
         * @return The color of the route.
         */
        uint getColor(out byte r, out byte g, out byte b, out byte a);

        /**
         * Displays or hides the maneuver numbers.
         * @param displayed true if visible, false otherwise
         */
        void setManeuverNumberDisplayed(bool displayed);

        /**
         * Returns true if the maneuver numbers are visible, false otherwise.
         * @return The maneuver numbers visibility
         */
        bool isManeuverNumberDisplayed();

        /**
         * Sets the route type.
         */
        void setRouteType(int type);

        /**
         * Gets the route type.
         * @return the type
          */
        int getRouteType();

    }
}
