using System;
using System.Runtime.InteropServices;
using System.Windows;
using MeldaNia.COM;
using Microsoft.Phone.InteropServices;

namespace MeldaNia
{
    /// <summary>COM factory class.</summary>
    public class COMFactory
    {
        /// <summary>Registry GUID.</summary>
        private const string ComGuid = "37B1DB2B-A2CC-42CC-805D-EC8EB619D266";
        /// <summary>Class Ids for COM registry.</summary>
        public enum ComClassIds
        {
            /// <summary>
            /// Each entry's numeric value is what the native factory receives, so inserting or
            /// reordering entries changes which class gets created.
            /// </summary>
            ComConnection = 0,
            ComDebug,
            ComSensors,
            ComVoiceList,

            Finder,
            Guidance,
            Map,
            MapIcon,
            MapRoute,
            RoutePlan,
            Router,
            Runtime,
            MapSensor,

            ComChinaSecurityModule
        };
        /// <summary>Reference to factory instance.</summary>
        private IFactory factory = null;
        /// <summary>COM runtime instance.</summary>
        /// For details: http://en.wikipedia.org/wiki/Singleton_pattern
        private static COMFactory singletonInstance = null;

        /// <summary>Creates singleton instance if not already created and returns it.</summary>
        /// <returns>Class instance.</returns>
        private static COMFactory GetInstance()
        {
            if (singletonInstance == null)
            {
                singletonInstance = new COMFactory();
            }
            return singletonInstance;
        }
        
        /// <summary>Class instance creator.</summary>
        /// <param name="classId">COM Class (Id) of which to create instance of.</param>
        /// <returns>Requested instance. Null, if instantiation failed.</returns>
        public static object CreateInstance(ComClassIds classId)
        {
            // In the design tool factory is null and this throws; callers check IsInDesignTool
            // before calling.
            return GetInstance().factory.CreateInstance(classId);
        }

        /// <summary>Constructor.</summary>
        /// <remarks>Registers the COM entity in MOSESWP7COM.dll and creates the IFactory instance.</remarks>
        private COMFactory()
        {
            if (!System.ComponentModel.DesignerProperties.IsInDesignTool)
            {
                // A failure throws from the constructor, so singletonInstance stays null and the
                // next CreateInstance tries to register again.
                uint hr = ComBridge.RegisterComDll(InternalConstants.ComAssemblyName, new Guid(ComGuid));
                if (hr != 0)
                {
                    throw new Exception("RegisterComDll failed with error code " + hr);
                }

                // Create COM factory
                factory = (IFactory)new Factory();
            }
        }
    }
}
