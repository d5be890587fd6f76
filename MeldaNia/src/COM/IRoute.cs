/*
 * Reads a calculated route from native code: its length, duration, duration at a given speed,
 * bounding box and indexed maneuvers, with every value returned through out parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace MeldaNia.COM
{
    //
    // COM interface that provides access to Route.
    //
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("56151F0C-FD44-4514-9705-02C792D6103A")]
    public interface IRoute
    {
        /// <summary>
        /// Methods map to vtable slots in declaration order, so reordering them breaks the binding.
        /// </summary>
        void GetLength(out uint length);
        void GetDuration(out uint duration);
        void GetManeuversCount(out uint count);
        void GetManeuverAt(uint index, out IManeuver maneuver);
        void GetDurationAtSpeed(uint speed, out uint duration);
        void GetBoundingBox(out double top, out double left, out double bottom, out double right);
    }
}
