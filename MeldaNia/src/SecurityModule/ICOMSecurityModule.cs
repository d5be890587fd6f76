/*
 * Has a native module calculate a route between two coordinates, returned as a string, and adjust
 * a position using altitude and time.
 */
using System.Runtime.InteropServices;

namespace MeldaNia.SecurityModule
{
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("2B3B8CA2-7636-42a4-ACB0-7DB56F0CD7BE")]
    [ComImport]
    public interface ICOMSecurityModule
    {
        void CalcRoute(string appGUID, double latStart, double lonStart, double latEnd, double lonEnd, out string result);
        /// <summary>
        /// The adjusted latitude, the adjusted longitude and an integer rv all come back as out
        /// values.
        /// </summary>
        void AdjustPos(double lat, double lon, double alt, uint time, out double adjustedLat, out double adjustedLon, out int rv);
    }
}
