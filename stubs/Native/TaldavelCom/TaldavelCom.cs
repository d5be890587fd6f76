// Stand-in for the native TaldavelCom.dll, the device test driver that the test pages take from
// Application.Current.Resources["TaldavelCom"]. Headset detection: it calls the registered
// callback, from a driver thread, with the current state on registration and when the phone host
// plugs or unplugs a headset (PhoneStandIn.Hardware). Device management: it reads a provisioning
// document and keeps the access points it defines, refusing an IAP name that exists.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using APN;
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
    internal class TaldavelComClass : IHeadsetInterface, IDMConfigInterface
    {
        const int ERROR_ALREADY_EXISTS = unchecked((int)0x800700B7);
        IHeadsetCallback headsetCallback;

        public TaldavelComClass()
        {
            Hardware.HeadsetChanged += OnHeadsetChanged;
        }

        public int RegisterForHeadsetNotifications(IHeadsetCallback callback)
        {
            headsetCallback = callback;
            OnHeadsetChanged(Hardware.HeadsetPlugged);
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

        /// <summary>
        /// Keeps the access point of a wap-provisioningdoc: every parm of the document, under
        /// the NAME of its NAPDEF. A name already kept, or a document that can't be read, is
        /// refused with an exception.
        /// </summary>
        public void ProcessConfigXML(string configXml)
        {
            XElement document = XElement.Parse(configXml);
            XElement napdef = document.Elements("characteristic").First(c => (string)c.Attribute("type") == "NAPDEF");
            string name = napdef.Elements("parm").Where(p => (string)p.Attribute("name") == "NAME").Select(p => (string)p.Attribute("value")).First();
            lock (AccessPoints.Provisioned)
            {
                if (AccessPoints.Provisioned.ContainsKey(name))
                {
                    throw new COMException("IAP exists: " + name, ERROR_ALREADY_EXISTS);
                }
                Dictionary<string, string> parms = new Dictionary<string, string>();
                foreach (XElement parm in document.Descendants("parm"))
                {
                    parms[(string)parm.Attribute("name")] = (string)parm.Attribute("value") ?? "";
                }
                AccessPoints.Provisioned[name] = parms;
            }
        }
    }

    /// <summary>
    /// The phone's access points, as the device-management driver keeps them.
    /// </summary>
    public static class AccessPoints
    {
        /// <summary>
        /// Each access point's parms by name (NAP-ADDRESS, PXADDR, PORTNBR, AUTHNAME, ADDR...),
        /// under its IAP name.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, string>> Provisioned = new Dictionary<string, Dictionary<string, string>>();
    }
}
