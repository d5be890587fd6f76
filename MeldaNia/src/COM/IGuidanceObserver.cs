/*
 * Declares the callback interface for guidance events: updates, maneuvers, destination arrival,
 * reroutes, lane info and speed warnings. Reroutes, GPS state and speed warnings arrive as
 * begin/end or lost/restored pairs.
 */
namespace MeldaNia.COM
{
    using System;
    using System.Runtime.InteropServices;

    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("10FC87A6-6155-44c5-900A-AED48405A1FE")]
    public interface IGuidanceObserver
    {
        void GuidanceUpdated();
        void ManeuverAvailable(IManeuver maneuver);
        void DestinationReached();
        void RerouteBegin();
        void RerouteEnd();
        void GpsLost();
        void GpsRestored();
        /// <summary>
        /// Both lane callbacks receive a SAFEARRAY marshaled into Object[], so each element needs
        /// casting to its COM interface.
        /// </summary>
        void LaneInfoShow([MarshalAs(UnmanagedType.SafeArray)] Object[] laneInfo);
        void LaneInfoHide([MarshalAs(UnmanagedType.SafeArray)] Object[] laneInfo);
        void SpeedExceededBegin(string roadName, Int32 speed);
        void SpeedExceededEnd(string roadName, Int32 speed);
        void SafetySpotNotification();
    }
}
