// Stand-in for the native TaldavelCom.dll, the device test driver that the test pages take from
// Application.Current.Resources["TaldavelCom"]. Headset detection: it calls the registered
// callback, from a driver thread, when the phone host plugs or unplugs a headset
// (PhoneStandIn.Hardware).
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Headset;
using PhoneStandIn;

[assembly: NativeStandIn("TaldavelCom.dll")]

namespace TaldavelCom
{
    /// <summary>
    /// The driver's coclass.
    /// </summary>
    [Guid("5B0C8E55-6D3A-4C4E-9F1B-2A7D9E3C4B61")]
    internal class TaldavelComClass : IHeadsetInterface
    {
        IHeadsetCallback headsetCallback;

        public TaldavelComClass()
        {
            Hardware.HeadsetChanged += OnHeadsetChanged;
        }

        public int RegisterForHeadsetNotifications(IHeadsetCallback callback)
        {
            headsetCallback = callback;
            return 0;
        }

        public void UnregisterForHeadsetNotifications()
        {
            headsetCallback = null;
        }

        void OnHeadsetChanged(bool plugged)
        {
            IHeadsetCallback callback = headsetCallback;
            if (callback != null)
            {
                Task.Run(() => callback.StatusChanged(plugged ? 1 : 0)).Wait();
            }
        }
    }
}
