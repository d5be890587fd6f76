/*
 * Reads a named attribute from the App element of WMAppManifest.xml, which XmlXapResolver lets
 * XmlReader open from the application package.
 */
using System;
using System.IO;
using System.Xml;

namespace Switch
{
    public class SwitchUtil
    {
        #region GetAttributeFromApp

        public static string GetAppAttribute(string attributeName)
        {
            string filePath = "WMAppManifest.xml";
            string appNodeName = "App";
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = new XmlXapResolver();
            using (XmlReader oXmlReader = XmlReader.Create(filePath, settings))
            {
                oXmlReader.ReadToDescendant(appNodeName);
                // When no App element exists, the reader is left off any start element, so this
                // throws instead of reading attributes from elsewhere.
                if (!oXmlReader.IsStartElement())
                {
                    throw new System.FormatException(filePath + " is missing " + appNodeName);
                }
                return oXmlReader.GetAttribute(attributeName);
            }
        }

        #endregion
    }
}
