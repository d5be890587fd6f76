using System;
using System.Runtime.InteropServices;
using Nokia.Device.Utilities.Interface;
using Nokia.Device.Utilities.Data;

using Microsoft.Phone.InteropServices;
using Microsoft.Devices;
using System.Text;
using Environment = Microsoft.Devices.Environment;

namespace Nokia.Device.Utilities.Core
{
    /// <summary>
    /// DeviceManager   Class implements IDeviceManager and IDisposable interface
    /// Interacts with Native implementation via COM Interop (NoaSdkNativeInterface.dll)
    /// Provides supporting methods to retrieve the Lumia Device's IMEI and the active SIM details.
    /// </summary>
    public class DeviceManager : IDeviceManager
    {
        private const string ComGuid = "B991E206-99F7-48d7-9F2F-E975B0FF0F87";
        private const string ComAssemblyName = "NoaSdkNativeInterface.dll";
        /// <summary>
        /// Size in bytes of every buffer used below. The native side must report at most this many
        /// bytes, because the copy targets are arrays of this size and would throw otherwise.
        /// </summary>
        private const int MaxBufSize =32;

        /// <summary>
        /// SimStateChanged event which informs about the SIM state
        /// </summary>
        private event SimStateChangedHandler _SimStateChanged;

        /// <summary>
        /// Native SDK Platform Utility interface is used
        /// to initilaize, deinitialize
        /// Get All required info from SDK 
        /// </summary>
        private INoaSdkInterface m_NativeInterface;

        /// <summary>
        /// Flag to check whether the initialization was successfull or not
        /// </summary>
        bool m_IsInitalizationSuccessful = false;

        /// <summary>
        /// Constructor to Register COM
        /// </summary>
        public DeviceManager()
        {

            // Native setup runs only on a handset. On the emulator m_NativeInterface stays null,
            // so every native call must stay behind a device or initialization check.
            if (Environment.DeviceType == DeviceType.Device)
            {
                int status = 0;

                Microsoft.Phone.InteropServices.ComBridge.RegisterComDll(ComAssemblyName,
                                                                         new Guid(ComGuid));

                m_NativeInterface = (INoaSdkInterface)new CNoaSdkPlatformUtilities();
                m_NativeInterface.Intialize(out status);
                // Only a status of 1 counts as failure; 0 or any other value marks initialization
                // as successful.
                m_IsInitalizationSuccessful = status != 1;
            }

        }

        /// <summary>
        /// Get Device details like IMEI.
        /// </summary>
        /// <returns>DeviceData</returns>
        DeviceData IDeviceManager.GetDeviceDetails()
        {
            // This check comes first, so emulator callers always get this sample and never reach
            // the native interface.
            if (Environment.DeviceType == DeviceType.Emulator)
            {
                return new DeviceData("352684040110277");
            }                      
                 
            // Stays null when initialization failed or the native side reports zero bytes, so
            // callers must null-check before calling HasValidData.
            DeviceData devDetails = null;

            if (m_IsInitalizationSuccessful)
            {               
                byte[] buffer = new byte[MaxBufSize];

                GCHandle pinnedByteArray = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                IntPtr pBottom = pinnedByteArray.AddrOfPinnedObject();

                int bufSize = 0;
                m_NativeInterface.GetIMEI(pBottom, out bufSize);

                if (bufSize > 0)
                {

                    byte[] detailsBuffer = new byte[MaxBufSize];
                    //Copies bufSize bytes of the IMEI from the pinned buffer into 'detailsBuffer'
                    Marshal.Copy(pBottom, detailsBuffer, 0, bufSize);

                    // Decoded as UTF-16, which takes two bytes per character: a 15-digit value
                    // arrives as bufSize 30 and fits the 32-byte buffer.
                    string strMobileNumber = Encoding.Unicode.GetString(detailsBuffer, 0, bufSize);

                    devDetails = new DeviceData(strMobileNumber);

                }
                pinnedByteArray.Free();

            }
            return devDetails;

        }

        /// <summary>
        /// Get Active Sim details like IMSI, MCC,MNC,LAC,Cell ID
        /// </summary>
        /// <returns>Sim Data</returns>
        SimData IDeviceManager.GetActiveSimDetails()
        {

            if (Environment.DeviceType == DeviceType.Emulator)
            {
                // The sample MSIN is the sample IMSI with the "404" and "45" prefix removed, which
                // is what GetMSIN would return.
                return new SimData("404450312329316", "404", "45", "0312329316", "1", "1");
            }
            

            SimData simDetails = null;

            if (m_IsInitalizationSuccessful)
            {
               
                byte[] buffer = new byte[MaxBufSize];

                GCHandle pinnedByteArray = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                IntPtr pBottom = pinnedByteArray.AddrOfPinnedObject();

                int bufSize = 0;
                m_NativeInterface.GetIMSI(pBottom, out bufSize);
                if (bufSize > 0)
                {
                   
                    byte[] ByteArray = new byte[MaxBufSize];
                    //Copies the IMSI bytes from the pinned buffer into 'ByteArray'
                    Marshal.Copy(pBottom, ByteArray, 0, bufSize-1);
                    // Unlike the IMEI, the IMSI is read as UTF-8 and the last reported byte is
                    // left out, so a bufSize of 16 yields 15 characters.
                    String strImsi = Encoding.UTF8.GetString(ByteArray, 0, bufSize-1);
                   
                    int mcc = 0, mnc = 0, lac = 0, cellId = 0;
                    string MncValue = string.Empty;
                    m_NativeInterface.GetNetworkInformation(out mcc, out mnc, out lac, out cellId);


                    // Restores the leading zeros of the MNC, which has two digits, or three in the
                    // US and Canada: 5 becomes "05", 26 under MCC 310 becomes "026", while 45 and
                    // 260 are unchanged. GetMSIN depends on this because it strips as many
                    // characters as the MCC and MNC text together.
                    MncValue = Convert.ToString(mnc).PadLeft(mcc == 302 || (mcc >= 310 && mcc <= 316) ? 3 : 2, '0');

                    simDetails = new SimData(strImsi,Convert.ToString(mcc),MncValue,GetMSIN(strImsi,mcc,MncValue),Convert.ToString(lac),Convert.ToString(cellId));
                }
                pinnedByteArray.Free();

            }
            return simDetails;      

        }

        /// <summary>
        /// User should get MSIN details from IMSI, MCC and MNC 
        /// @params Imsi - Mobile Subscription Identity Number
        /// @params Mcc - Mobile Country Code
        /// @params MncValue - Mobile NetWork Code
        /// </summary>
        /// <param name="Imsi"></param>
        /// <param name="Mcc"></param>
        /// <param name="MncValue"></param>
        /// <returns>Base MSIN</returns>
        private string GetMSIN(string Imsi, int Mcc, string MncValue)
        {
            // The prefix is removed by length only. For MCC 404 and MNC "45", 5 characters go, so
            // "404450312329316" gives "0312329316". An IMSI shorter than the prefix makes
            // Substring throw.
            return Imsi.Substring((Convert.ToString(Mcc) + MncValue).Length);
        }

        /// <summary>
        /// EventHandler
        /// </summary>
        event SimStateChangedHandler IDeviceManager.SimStateChanged
        {
            add
            {
                _SimStateChanged += value;
            }
            remove
            {
                _SimStateChanged -= value;

            }
        }

        /// <summary>
        /// Raises the SimStateChanged event
        /// </summary>
        /// <param name="state"></param>
        private void OnSimStateChanged(SimState state)
        {
            // The null test is needed because invoking a delegate that has no subscribers throws
            // NullReferenceException.
            if (_SimStateChanged != null)
            {
                _SimStateChanged(state);
            }
        }
        /// <summary>
        /// Deinitializes the native interface
        /// </summary>
        public void Dispose()
        {    
            // On the emulator no native interface is created, so deinitialization runs only on a
            // handset.
            if (Environment.DeviceType == DeviceType.Device)
            {

            m_NativeInterface.DeIntialize();
            }
        }

    }
}
