// Stand-in for the native securerouter.dll, the China security module: the coclass
// COMSecurityModule. It shifts WGS84 positions inside China to the offset grid that Chinese map
// data uses (the published GCJ-02 approximation) and computes routes between shifted positions.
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
        const double A = 6378245.0;
        const double EE = 0.00669342162296594323;

        /// <summary>
        /// A position outside China is not shifted (rv 1).
        /// </summary>
        public void AdjustPos(double lat, double lon, double alt, uint time, out double adjustedLat, out double adjustedLon, out int rv)
        {
            adjustedLat = lat;
            adjustedLon = lon;
            if (lon < 72.004 || lon > 137.8347 || lat < 0.8293 || lat > 55.8271)
            {
                rv = 1;
                return;
            }
            double x = lon - 105.0, y = lat - 35.0;
            double dLat = -100.0 + 2.0 * x + 3.0 * y + 0.2 * y * y + 0.1 * x * y + 0.2 * Math.Sqrt(Math.Abs(x))
                + (20.0 * Math.Sin(6.0 * x * Math.PI) + 20.0 * Math.Sin(2.0 * x * Math.PI)) * 2.0 / 3.0
                + (20.0 * Math.Sin(y * Math.PI) + 40.0 * Math.Sin(y / 3.0 * Math.PI)) * 2.0 / 3.0
                + (160.0 * Math.Sin(y / 12.0 * Math.PI) + 320 * Math.Sin(y * Math.PI / 30.0)) * 2.0 / 3.0;
            double dLon = 300.0 + x + 2.0 * y + 0.1 * x * x + 0.1 * x * y + 0.1 * Math.Sqrt(Math.Abs(x))
                + (20.0 * Math.Sin(6.0 * x * Math.PI) + 20.0 * Math.Sin(2.0 * x * Math.PI)) * 2.0 / 3.0
                + (20.0 * Math.Sin(x * Math.PI) + 40.0 * Math.Sin(x / 3.0 * Math.PI)) * 2.0 / 3.0
                + (150.0 * Math.Sin(x / 12.0 * Math.PI) + 300.0 * Math.Sin(x / 30.0 * Math.PI)) * 2.0 / 3.0;
            double radLat = lat / 180.0 * Math.PI;
            double magic = 1 - EE * Math.Sin(radLat) * Math.Sin(radLat);
            double sqrtMagic = Math.Sqrt(magic);
            adjustedLat = lat + dLat * 180.0 / (A * (1 - EE) / (magic * sqrtMagic) * Math.PI);
            adjustedLon = lon + dLon * 180.0 / (A / sqrtMagic * Math.Cos(radLat) * Math.PI);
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
