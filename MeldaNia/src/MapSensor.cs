/*
 * Creates a native map sensor and keeps it told which kind of network connection the device is
 * using. The first check reads the interface type on a thread-pool thread and passes it on through
 * a private event. After that, availability notifications update the stored type and resend it.
 * Each platform interface type is reduced to one of three codes before it is sent.
 */
using System;
using System.Threading;
using System.ComponentModel;
using Microsoft.Phone.Net.NetworkInformation;
using MeldaNia.COM;

namespace MeldaNia
{
    public class MapSensor
    {
        private IMapSensor mapSensor;
        /// <summary>
        /// Last interface type seen; written by the thread-pool work item and by the availability
        /// handler.
        /// </summary>
        NetworkInterfaceType networkInterfaceType;

        /// <summary>
        /// The integer values are the codes sent to setConnectionType.
        /// </summary>
        private enum NetworkType
        {
            // convert between NetworkInterfaceType and NetworkType!
            NETWORK_MODE_WLAN = 0,
            NETWORK_MODE_CELLULAR = 1,
            NETWORK_MODE_OTHER = 2,
        }

        /// <summary>
        /// Used only to run UpdateConnectionType after the thread-pool check.
        /// </summary>
        private event EventHandler NetworkInterfaceTypeChanged;

        internal MapSensor()
        {
            // In the designer no native sensor is created, and no connection type is passed on.
            if (!DesignerProperties.IsInDesignTool)
            {
                mapSensor = (IMapSensor)COMFactory.CreateInstance(COMFactory.ComClassIds.MapSensor);
                CheckCurrentNetworkType();
                Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.NetworkAvailabilityChanged += NetworkAvailabilityChanged;
            }
        }

        public bool Enabled
        {
            // In the design tool mapSensor is null, so this member throws there.
            get { return mapSensor.isEnabled(); }
            set { mapSensor.setEnabled(value); }
        }

        public void ClearLocalData()
        {
            mapSensor.clearLocalData();
        }

        private void CheckCurrentNetworkType()
        {
            // The null check keeps the handler from being added twice if this method runs again.
            if (NetworkInterfaceTypeChanged == null)
                NetworkInterfaceTypeChanged += (a, b) => {
                    UpdateConnectionType();
                };

            // The type is read off the calling thread, and the native sensor is updated from the
            // pool thread.
            ThreadPool.QueueUserWorkItem(o =>
            {
                networkInterfaceType = Microsoft.Phone.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType;
                if (NetworkInterfaceTypeChanged != null)
                    NetworkInterfaceTypeChanged(this, EventArgs.Empty);
            });
        }

        private void NetworkAvailabilityChanged(object sender, NetworkNotificationEventArgs e)
        {
            // When the notification carries no interface, the stored type is kept and sent again.
            if (e.NetworkInterface != null)
                networkInterfaceType = e.NetworkInterface.InterfaceType;
            UpdateConnectionType();
        }

        private void UpdateConnectionType()
        {
            // Wi-Fi and Ethernet give code 0, GSM and CDMA mobile broadband give 1, and every
            // other type, including None, gives 2.
            switch (networkInterfaceType)
            {
                case NetworkInterfaceType.Wireless80211:
                case NetworkInterfaceType.Ethernet:
                    mapSensor.setConnectionType((uint)NetworkType.NETWORK_MODE_WLAN);
                    break;
                case NetworkInterfaceType.MobileBroadbandGsm:
                case NetworkInterfaceType.MobileBroadbandCdma:
                    mapSensor.setConnectionType((uint)NetworkType.NETWORK_MODE_CELLULAR);
                    break;
                default:
                    mapSensor.setConnectionType((uint)NetworkType.NETWORK_MODE_OTHER);
                    break;
            }
        }
    }
}
