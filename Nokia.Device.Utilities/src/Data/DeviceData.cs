using System;
using System.Security.Cryptography;

namespace Nokia.Device.Utilities.Data
{
    /// <summary>
    /// Lumia Device Specific Info
    /// </summary>
    public class DeviceData
    {
        /// <summary>
        /// Lumia Device IMEI [Unique Device Id].
        /// </summary>
        public String IMEI { get; private set; }

        /// <summary>
        /// Constructor with Devicedata Param.
        /// </summary>
        /// <param name="strIMEI"></param>
        internal DeviceData(String strIMEI)
        {
            // The value is stored exactly as passed; no format or length check is made here.
            IMEI = strIMEI;
        }

        /// <summary>
        /// Validate device Details
        /// True: if valid data available
        /// False: if invalid data available
        /// </summary>
        /// <returns>Boolean</returns>
        public Boolean HasValidData()
        {
            // Only presence is checked, so any non-empty string counts as valid whatever its
            // length or characters.
            return !String.IsNullOrEmpty(IMEI);
        }                

    }
}
