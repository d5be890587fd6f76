using System;
using System.Runtime.InteropServices;

namespace Nokia.Device.Utilities.Core
{
    /// <summary>
    /// Exposes the method for COM Interop Communication with NoaSdkNativeInterface.dll 
    /// </summary>
    [ComImport, Guid("F0769730-8AB2-4ffe-B984-BFA6F60C6741"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface INoaSdkInterface
    {
        /// <summary>
        /// Intialize IMEI buffer and other required buffers like Imsi, Mcc, Mnc, BaseMsin 
        /// </summary>
        /// <param name="initStatus"></param>
        void Intialize(out int initStatus);

        /// <summary>
        /// Get Mobile Equipment Identity of the Lumia device.
        /// </summary>
        /// <param name="buff">pointer points to device IMEI value</param>
        /// <param name="buffSize">IMEI value length</param>
        void GetIMEI(IntPtr buff, out int buffSize);
                                

        /// <summary>
        /// Get SIM's International Mobile Subscription Identity
        /// (Using IMSI, user can identify country, network code as well as subscriber id)
        /// </summary>
        /// <param name="buff">pointer points to sim IMSI value</param>
        /// <param name="buffSize">IMSI value length</param>
        void GetIMSI(IntPtr buff, out int buffSize);


        /// <summary>
        /// Get Mobile Country Code, Mobile Network Code, Local Area Code and Cell Id of the network
        /// </summary>
        /// <param name="Mcc">variable which is to hold value of mobile country code of the sim</param>
        /// <param name="Mnc">variable which is to hold Mobile network code</param>
        /// <param name="Lac">vairable which is to hold value local area code</param>
        /// <param name="CellId">variable which is to hold value cell Id of the mobile nwk opertor</param>
        void GetNetworkInformation(out int Mcc, out int Mnc, out int Lac, out int CellId);

        /// <summary>
        /// De Intialize all resources allocated.
        /// </summary>
        void DeIntialize();
    }
}
