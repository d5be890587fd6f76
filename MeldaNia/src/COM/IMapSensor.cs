/*
 * Declares a native map-sensor interface that reports and toggles an enabled flag, clears local
 * data and sets a connection type.
 */
using System.Runtime.InteropServices;

namespace MeldaNia.COM
{
    [ComImportAttribute()]
    [GuidAttribute("2910F6DD-93C8-4cd8-866D-538D72DDD8AC")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IMapSensor
    {
        bool isEnabled();

        void setEnabled(bool enabled);

        void clearLocalData();

        void setConnectionType(uint type);
    }
}
