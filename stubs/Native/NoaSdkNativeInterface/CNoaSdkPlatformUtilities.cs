// Stand-in for the native NoaSdkNativeInterface.dll: the coclass CNoaSdkPlatformUtilities. It
// answers the IMEI, the IMSI and the serving network from the stand-in device's settings
// (PhoneStandIn.Device: IMEI, IMSI, MCC, MNC, LAC, CellId), in the buffer formats the native
// library writes. Compiled into Nokia.Device.Utilities, whose internal interface it implements.
using System;
using System.Runtime.InteropServices;
using System.Text;

[assembly: PhoneStandIn.NativeStandIn("NoaSdkNativeInterface.dll")]

namespace Nokia.Device.Utilities.Core
{
    /// <summary>
    /// The platform utilities of the native SDK.
    /// </summary>
    internal class CNoaSdkPlatformUtilities : INoaSdkInterface
    {
        /// <summary>
        /// The size of the buffers the caller hands in.
        /// </summary>
        const int BufferSize = 32;

        bool initialized;

        /// <summary>
        /// Opens the radio: fails (status 1) on a device without an IMEI.
        /// </summary>
        public void Intialize(out int initStatus)
        {
            initialized = !string.IsNullOrEmpty(PhoneStandIn.Device.Get("IMEI"));
            initStatus = initialized ? 0 : 1;
        }

        /// <summary>
        /// The IMEI as UTF-16, without terminator.
        /// </summary>
        public void GetIMEI(IntPtr buff, out int buffSize)
        {
            buffSize = Write(buff, Encoding.Unicode.GetBytes(PhoneStandIn.Device.Get("IMEI") ?? ""));
        }

        /// <summary>
        /// The IMSI of the SIM as UTF-8 with its NUL terminator; nothing without a SIM.
        /// </summary>
        public void GetIMSI(IntPtr buff, out int buffSize)
        {
            string imsi = PhoneStandIn.Device.Get("IMSI") ?? "";
            buffSize = imsi.Length == 0 ? 0 : Write(buff, Encoding.UTF8.GetBytes(imsi + "\0"));
        }

        /// <summary>
        /// The serving network; zeros when it is not known.
        /// </summary>
        public void GetNetworkInformation(out int Mcc, out int Mnc, out int Lac, out int CellId)
        {
            Mcc = Number("MCC");
            Mnc = Number("MNC");
            Lac = Number("LAC");
            CellId = Number("CellId");
        }

        public void DeIntialize()
        {
            initialized = false;
        }

        int Number(string key)
        {
            int value;
            return initialized && int.TryParse(PhoneStandIn.Device.Get(key), out value) ? value : 0;
        }

        /// <summary>
        /// Copies as much as the caller's buffer holds; nothing once deinitialized.
        /// </summary>
        int Write(IntPtr buff, byte[] data)
        {
            int size = initialized ? Math.Min(data.Length, BufferSize) : 0;
            Marshal.Copy(data, 0, buff, size);
            return size;
        }
    }
}
