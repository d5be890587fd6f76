/*
 * Reads the embedded WMAppManifest.xml and returns the ProductID of its first App element, minus
 * the first and last character. ChinaSecurityModule.CalcRoute sends this string to its backend.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using System.Xml.Linq;

namespace MeldaNia
{
    public class Helper
    {
        /// <summary>Parses the WMAppManifest.xml to find the ApplicationId.</summary>
        /// <returns>Text representation of the application id.</returns>
        public static String ApplicationId()
        {
            using (Stream stream = System.Windows.Application.GetResourceStream(new Uri("WMAppManifest.xml", UriKind.Relative)).Stream)
            {
                XElement appInfo = XElement.Load(stream);
                string appId = (from app in appInfo.Descendants("App")
                                select app.Attribute("ProductID").Value).FirstOrDefault();
                // With no App element, or an empty ProductID, the result is an empty string.
                if (String.IsNullOrEmpty(appId))
                {
                    return "";
                }
                else
                {
                    // Drops the first and last character, for example turning "{X}" into "X".
                    appId = appId.Substring(1, appId.Length - 2);
                    return appId;
                }
            }
        }
    }
}
