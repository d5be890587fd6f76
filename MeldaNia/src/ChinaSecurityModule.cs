using System;
using System.ComponentModel;
using System.Device.Location;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.Phone.InteropServices;
using MeldaNia.SecurityModule;

namespace MeldaNia
{
    /// <summary>Provides functions for using the China security module (using encrypted tiles and encrypted routing).</summary>
    public class ChinaSecurityModule
    {
        /// <summary>Registry GUID.</summary>
        private const string ComGuid = "96D1DFE5-5CE7-4c7b-986B-B27EDCF539BB";
        /// <summary>Reference to the communication entity.</summary>
        private ICOMSecurityModule securityModule = null;

        /// <summary>Default constructor.</summary>
        public ChinaSecurityModule()
        {
            // In the design tool nothing is registered and securityModule stays null, so every
            // call takes the fallback path.
            if (!DesignerProperties.IsInDesignTool)
            {
                try
                {
                    uint hr = ComBridge.RegisterComDll(InternalConstants.SecurityModuleComAssemblyName, new Guid(ComGuid));
                    // A non-zero result leaves securityModule null; AdjustPos then returns false
                    // and CalcRoute returns "not initialized".
                    if (hr != 0)
                    {
                        Debug.Error(Debug.Component.ChinaSecurityModule, "Failed to register COM DLL");
                        return;
                    }
                    securityModule = (ICOMSecurityModule)new COMSecurityModule();
                }
                catch (IOException)
                {
                    Debug.Error(Debug.Component.ChinaSecurityModule, "Cannot load China SM COM DLL");
                }
            }
        }

        /// <summary>Gets the corrected coordinates for a given coordinates pair.</summary>
        /// <param name="coordinate">Non-shifted input coordinates; receives the corrected coordinates on success.</param>
        /// <param name="unixTimeSec">Current time in seconds since 1970-01-01T00:00:00Z.</param>
        /// <returns><c>true</c> if the coordinates were corrected, otherwise <c>false</c>.</returns>
        public bool AdjustPos(ref GeoCoordinate coordinate, uint unixTimeSec)
        {
            if (securityModule != null)
            {
                int errorCode = -1;
                double latShifted, lonShifted;

                securityModule.AdjustPos(coordinate.Latitude, coordinate.Longitude, coordinate.Altitude, unixTimeSec, out latShifted, out lonShifted, out errorCode);

                // The caller's coordinate is changed only on success; on any error code it keeps
                // the unshifted values.
                if (errorCode == 0)
                {
                    coordinate.Latitude = latShifted;
                    coordinate.Longitude = lonShifted;
                }

                return (errorCode == 0);
            }

            return false;
        }

        /// <summary>Calculates a route throug the security backend.</summary>
        /// <param name="latStart">Geolocation if the origin, latitude.</param>
        /// <param name="lonStart">Geolocation if the origin, longitude.</param>
        /// <param name="latEnd">Geolocation if the destination, latitude.</param>
        /// <param name="lonEnd">Geolocation if the destination, longitude.</param>
        /// <returns>Route content as a string. "not initialized" if the security module is not available.</returns>
        public string CalcRoute(double latStart, double lonStart, double latEnd, double lonEnd)
        {
            // Callers must compare against this exact text to detect an unavailable module.
            string routeContent = "not initialized";

            if (securityModule != null)
            {
                // Each route request carries the manifest ProductID without its braces, read anew
                // on every call.
                securityModule.CalcRoute(Helper.ApplicationId().ToString(), latStart, lonStart, latEnd, lonEnd, out routeContent);
            }

            return routeContent;
        }
    }
}
