// Stand-in for the native securerouter.dll, the China security module: the coclass
// COMSecurityModule. It shifts WGS84 positions inside China by a plain offset of its own (a few
// hundred metres computed from the position; not the real offset grid of Chinese map data) and
// computes routes between shifted positions.
// Compiled into MeldaNia, whose interface it implements.
using System;
using System.Globalization;
using System.Xml.Linq;
using MeldaNia.SecurityModule;

[assembly: PhoneStandIn.NativeStandIn("securerouter.dll")]

namespace MeldaNia
{
    /// <summary>
    /// The security module's coclass.
    /// </summary>
    public class COMSecurityModule : ICOMSecurityModule
    {
        /// <summary>
        /// A position inside China's bounding box is moved north and east by a few hundred
        /// metres that vary with the position; one outside is not shifted (rv 1).
        /// </summary>
        public void AdjustPos(double lat, double lon, double alt, uint time, out double adjustedLat, out double adjustedLon, out int rv)
        {
            adjustedLat = lat;
            adjustedLon = lon;
            if (lon < 73 || lon > 135 || lat < 18 || lat > 54)
            {
                rv = 1;
                return;
            }
            adjustedLat = lat + 0.001 * (1 + Math.Sin(lon * Math.PI / 180));
            adjustedLon = lon + 0.002 * (1 + Math.Cos(lat * Math.PI / 180));
            rv = 0;
        }

        /// <summary>
        /// A route between two shifted positions, as XML with its length in metres; refused for
        /// an app without an id.
        /// </summary>
        public void CalcRoute(string appGUID, double latStart, double lonStart, double latEnd, double lonEnd, out string result)
        {
            if (string.IsNullOrEmpty(appGUID))
            {
                result = "error: no application id";
                return;
            }
            double startLat, startLon, endLat, endLon;
            int rv;
            AdjustPos(latStart, lonStart, 0, 0, out startLat, out startLon, out rv);
            AdjustPos(latEnd, lonEnd, 0, 0, out endLat, out endLon, out rv);
            double length = new System.Device.Location.GeoCoordinate(startLat, startLon).GetDistanceTo(new System.Device.Location.GeoCoordinate(endLat, endLon));
            result = new XElement("route",
                new XAttribute("length", Math.Round(length).ToString(CultureInfo.InvariantCulture)),
                new XElement("point", new XAttribute("lat", startLat), new XAttribute("lon", startLon)),
                new XElement("point", new XAttribute("lat", endLat), new XAttribute("lon", endLon))).ToString(SaveOptions.DisableFormatting);
        }
    }
}
