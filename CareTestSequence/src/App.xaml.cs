using System;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.InteropServices;
using PhoneStandIn;
using WindowsPhoneRecipes;

namespace CareTestSequence
{
    /// <summary>
    /// The test-sequence app: registers the device test drivers and hands them, with their
    /// status, to the test pages through its resources.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Class id of the OddtCom driver coclass (audio control and keyboard).
        /// </summary>
        static readonly Guid OddtComClsid = new Guid("9D4A2F10-3B7C-4E85-B6D2-71C0E5A8F934");

        /// <summary>
        /// Class id of the TaldavelCom driver coclass (headset and device management).
        /// </summary>
        static readonly Guid TaldavelComClsid = new Guid("5B0C8E55-6D3A-4C4E-9F1B-2A7D9E3C4B61");

        public App()
        {
            InitializeComponent();
            RegisterDriver("OddtCom", OddtComClsid);
            RegisterDriver("TaldavelCom", TaldavelComClsid);
            RootFrame = new PhoneApplicationFrame();
            RootVisual = RootFrame;
            NonLinearNavigationService.Instance.Initialize(RootFrame);
        }

        /// <summary>
        /// The frame the pages are shown in.
        /// </summary>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Registers a driver DLL and puts its status under "&lt;name&gt;Status" and, where it
        /// registered, its COM object under the name.
        /// </summary>
        void RegisterDriver(string name, Guid clsid)
        {
            uint status = ComBridge.RegisterComDll(name + ".dll", clsid);
            Resources.Add(name + "Status", status);
            if (status == 0)
            {
                Resources.Add(name, ComActivator.CreateInstance(clsid));
            }
        }
    }
}
