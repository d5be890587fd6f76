/*
 * Builds OMA-style provisioning XML for a browser or an MMS access point from page input and hands
 * it to a COM object fetched from application resources. The constructor stores that object in a
 * field after checking a status value. Each Done handler first validates the required fields and
 * colours their labels. It then fills one of two format templates with XML-escaped field values
 * and passes the result to ProcessConfigXML. It reports the outcome in a message box.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Runtime.InteropServices;

namespace APN
{
    [ComImport]
    [Guid("207A1715-B819-4B6F-AF1A-36BE78ACADD8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IDMConfigInterface
    {
        /// <summary>
        /// Takes the whole provisioning document as one string. The page treats any exception
        /// thrown here as a failed setting.
        /// </summary>
        void ProcessConfigXML(string configXml);
    }
    public partial class APNPage : Microsoft.Phone.Controls.PhoneApplicationPage
    {
        /// <summary>
        /// Set only by InitializeCom when the status resource is 0. Both Done handlers call through
        /// it.
        /// </summary>
        private IDMConfigInterface deviceMgmtConfigInterface;
        
        /// <summary>
        /// Placeholders: {0} IAP name, {1} APN, {2} proxy address, {3} proxy port, {4} user name,
        /// {5} password. The IAP name also forms the linking IDs. For example, "Work" yields NAPID
        /// "NP Work", PROXY-ID "PX Work" and TO-NAPID "NP Work", which ties the proxy back to the
        /// NAP. In this template PXLOGICAL sits inside NAPDEF, and NAPDEF carries the INTERNET
        /// parm.
        /// </summary>
        private const string BrowserProvxmlTemplate = "<wap-provisioningdoc> \n" +
            "    <characteristic type=\"NAPDEF\"> \n" +
            "        <parm name=\"NAPID\" value=\"NP {0}\" />  \n" +
            "        <parm name=\"NAME\" value=\"{0}\" />  \n" +
            "        <parm name=\"BEARER\" value=\"GSM-GPRS\" />  \n" +
            "        <parm name=\"NAP-ADDRESS\" value=\"{1}\" />  \n" +
            "        <parm name=\"NAP-ADDRTYPE\" value=\"APN\" />  \n" +
            "        <parm name=\"INTERNET\" />  \n" +
            "        <characteristic type=\"NAPAUTHINFO\"> \n" +
            "            <parm name=\"AUTHTYPE\" value=\"PAP\" />  \n" +
            "            <parm name=\"AUTHNAME\" value=\"{4}\" />  \n" +
            "            <parm name=\"AUTHSECRET\" value=\"{5}\" />  \n" +
            "        </characteristic> \n" +
            "        <characteristic type=\"PXLOGICAL\"> \n" +
            "            <parm name=\"PROXY-ID\" value=\"PX {0}\" />  \n" +
            "            <parm name=\"NAME\" value=\"{0}\" />  \n" +
            "            <characteristic type=\"PXPHYSICAL\"> \n" +
            "                <parm name=\"PHYSICAL-PROXY-ID\" value=\"PPX {0}\" />  \n" +
            "                <parm name=\"PXADDR\" value=\"{2}\" />  \n" +
            "                <parm name=\"PXADDRTYPE\" value=\"IPV4\" /> \n" +
            "                <parm name=\"PUSHENABLED\" value=\"0\" />  \n" +
            "                <parm name=\"TO-NAPID\" value=\"NP {0}\" />  \n" +
            "                <characteristic type=\"PORT\"> \n" +
            "                   <parm name=\"PORTNBR\" value=\"{3}\" />  \n" +
            "                </characteristic> \n" +
            "            </characteristic> \n" +
            "        </characteristic> \n" +
            "    </characteristic> \n" +
            "</wap-provisioningdoc>";

        /// <summary>
        /// Uses the same placeholders as the browser template plus {6}, the MMSC address. Here
        /// NAPDEF has no INTERNET parm, and PXLOGICAL is a sibling of NAPDEF rather than nested in
        /// it. An APPLICATION characteristic points at the proxy through TO-PROXY "PX {0}" and
        /// carries the MMSC address in ADDR.
        /// </summary>
        private const string MmsProvxmlTemplate = "<wap-provisioningdoc> \n" +
            "    <characteristic type=\"NAPDEF\"> \n" +
            "        <parm name=\"NAPID\" value=\"NP {0}\" />  \n" +
            "        <parm name=\"NAME\" value=\"{0}\" />  \n" +
            "        <parm name=\"BEARER\" value=\"GSM-GPRS\" />  \n" +
            "        <parm name=\"NAP-ADDRESS\" value=\"{1}\" />  \n" +
            "        <parm name=\"NAP-ADDRTYPE\" value=\"APN\" />  \n" +
            "        <characteristic type=\"NAPAUTHINFO\"> \n" +
            "            <parm name=\"AUTHTYPE\" value=\"PAP\" />  \n" +
            "            <parm name=\"AUTHNAME\" value=\"{4}\" />  \n" +
            "            <parm name=\"AUTHSECRET\" value=\"{5}\" />  \n" +
            "        </characteristic> \n" +
            "    </characteristic> \n" +
            "    <characteristic type=\"PXLOGICAL\"> \n" +
            "        <parm name=\"PROXY-ID\" value=\"PX {0}\" />  \n" +
            "        <parm name=\"NAME\" value=\"{0}\" />  \n" +
            "        <characteristic type=\"PXPHYSICAL\"> \n" +
            "            <parm name=\"PHYSICAL-PROXY-ID\" value=\"PPX {0}\" />  \n" +
            "            <parm name=\"PXADDR\" value=\"{2}\" />  \n" +
            "            <parm name=\"PXADDRTYPE\" value=\"IPV4\" /> \n" +
            "            <parm name=\"PUSHENABLED\" value=\"0\" />  \n" +
            "            <parm name=\"TO-NAPID\" value=\"NP {0}\" />  \n" +
            "            <characteristic type=\"PORT\"> \n" +
            "                <parm name=\"PORTNBR\" value=\"{3}\" />  \n" +
            "            </characteristic> \n" +
            "        </characteristic> \n" +
            "    </characteristic> \n" +
            "    <characteristic type=\"APPLICATION\"> \n" +
            "        <parm name=\"APPID\" value=\"w4\" />  \n" +
            "        <parm name=\"TO-PROXY\" value=\"PX {0}\" />  \n" +
            "        <parm name=\"NAME\" value=\"{0}\" />  \n" +
            "        <parm name=\"ADDR\" value=\"{6}\" />  \n" +
            "    </characteristic> \n" +
            "</wap-provisioningdoc>";
    
        public APNPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent so any message box it raises comes from a constructed
            // page.
            InitializeCom();
        }

        /// <summary>
        /// Returns true only when the status resource is 0 and the object resource was cast to
        /// IDMConfigInterface.
        /// </summary>
        bool InitializeCom()
        {
            bool result = false;

            try
            {
                // An unboxing cast, so it throws unless the resource holds a boxed uint. That
                // exception is caught below and its message is shown.
                var taldavelComStatus = (uint)Application.Current.Resources["TaldavelComStatus"];
                if (taldavelComStatus == 0)
                {
                    deviceMgmtConfigInterface = (IDMConfigInterface)Application.Current.Resources["TaldavelCom"];
                    result = true;
                }
                else
                {
                    // The nonzero status is shown in lowercase hex; for example, 5 appears as
                    // "0x5".
                    MessageBox.Show(string.Format("Initialization failed with error: 0x{0:x}", taldavelComStatus));
                }
            }
            catch (Exception exception)
            {
                // This also catches a failed cast of the TaldavelCom resource to the interface.
                MessageBox.Show(exception.Message);
            }

            return result;

        }

        /// <summary>
        /// Values are inserted inside double-quoted attribute values. Without escaping, a name such
        /// as a"b would end the attribute early and break the document. Null becomes an empty
        /// string, so the attribute becomes value="".
        /// </summary>
        static string EscapeXml(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            // "&" must be replaced first. Otherwise the "&" inside each entity added later would
            // be escaped again, turning "<" into "&amp;lt;".
            return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }

        /// <summary>
        /// Validates the IAP name and APN, then provisions the browser access point. The proxy
        /// address, port, user name and password may be empty and go into the XML as empty values.
        /// </summary>
        void BrowserDoneButton_Click(object sender, RoutedEventArgs e)
        {
            bool isValid = true;
            // The check is an exact comparison with string.Empty, so whitespace-only text counts
            // as filled.
            if (browserIAPName.Text == string.Empty)
            {
                browserIAPNameLabel.Foreground = new SolidColorBrush(Colors.Red);
                isValid = false;
            }
            else
            {
                // Resets a label that an earlier click turned red. Each field is checked
                // separately so that every empty required field is marked in one pass.
                browserIAPNameLabel.Foreground = (Brush)Resources["PhoneForegroundBrush"];
            }

            if (browserAPNName.Text == string.Empty)
            {
                browserAPNNameLabel.Foreground = new SolidColorBrush(Colors.Red);
                isValid = false;
            }
            else
            {
                browserAPNNameLabel.Foreground = (Brush)Resources["PhoneForegroundBrush"];
            }
        
        
            if (isValid)
            {
                var success = false;
                // User text is passed as a format argument, not as part of the format string, so
                // braces typed by the user are not read as placeholders.
                var xml = string.Format(BrowserProvxmlTemplate,
                                        EscapeXml(browserIAPName.Text),
                                        EscapeXml(browserAPNName.Text),
                                        EscapeXml(browserProxyAddress.Text),
                                        EscapeXml(browserPort.Text),
                                        EscapeXml(browserUserName.Text),
                                        EscapeXml(browserPassword.Password));

                try
                {
                    // The success message is shown only after this call returns without throwing.
                    deviceMgmtConfigInterface.ProcessConfigXML(xml);
                    success = true;
                }
                catch (Exception)
                {
                    // Every exception type gets this same message.
                    MessageBox.Show("Access point NOT set: IAP exists");
                }
                if (success)
                {
                    MessageBox.Show("Access point successfully set!");
                }
            }
            else
            {
                MessageBox.Show("Please fill the mandatory fields (in red)");
            }
        } 

        /// <summary>
        /// Follows the same flow as the browser handler but also requires the MMSC address. It then
        /// fills the MMS template, whose seventh argument is the MMSC address.
        /// </summary>
        void MMSDoneButton_Click(object sender, RoutedEventArgs e)
        {
            bool isValid = true;
            if(mmsIAPName.Text == string.Empty)
            {
                mmsIAPNameLabel.Foreground = new SolidColorBrush(Colors.Red);
                isValid = false;
            }
            else
            {
                mmsIAPNameLabel.Foreground = (Brush)Resources["PhoneForegroundBrush"];
            }

            if(mmsAPNName.Text == string.Empty)
            {
                mmsAPNNameLabel.Foreground = new SolidColorBrush(Colors.Red);
                isValid = false;
            }
            else
            {
                mmsAPNNameLabel.Foreground = (Brush)Resources["PhoneForegroundBrush"];
            }
        
            // The MMSC address is a required field because it is the only value for ADDR in the
            // APPLICATION characteristic.
            if(mmscAddress.Text == string.Empty)
            {
                mmscAddressLabel.Foreground = new SolidColorBrush(Colors.Red);
                isValid = false;
            }
            else
            {
                mmscAddressLabel.Foreground = (Brush)Resources["PhoneForegroundBrush"];
            }

            if(isValid)
            {
                var success = false;
                // The argument order must match the template placeholders, {0} through {6}.
                // Swapping two arguments would put, for example, the APN into PXADDR.
                var xml = string.Format(MmsProvxmlTemplate,
                                        EscapeXml(mmsIAPName.Text),
                                        EscapeXml(mmsAPNName.Text),
                                        EscapeXml(mmsProxyAddress.Text),
                                        EscapeXml(mmsPort.Text),
                                        EscapeXml(mmsUserName.Text),
                                        EscapeXml(mmsPassword.Password),
                                        EscapeXml(mmscAddress.Text));

                try
                {
                    // The handler reuses the field set by InitializeCom, the same one the browser
                    // handler uses.
                    deviceMgmtConfigInterface.ProcessConfigXML(xml);
                    success = true;
                }
                catch (Exception)
                {
                    MessageBox.Show("Access point NOT set: IAP exists");
                }
                // The success flag keeps this message out of the case where the catch block has
                // already reported a failure.
                if (success)
                {
                    MessageBox.Show("Access point successfully set!");
                }
            }
            else
            {
                MessageBox.Show("Please fill the mandatory fields (in red)");
            }
        }  
    }
}
