namespace MeldaNia.COM
{
    using System;
    using System.Runtime.InteropServices;

    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("E64956D3-43E8-4079-9E71-118A1ABADA9D")]
    public interface IManeuver
    {
        /// <summary>
        /// All three coordinates come back through out parameters in one call.
        /// </summary>
        void getGeoCoordinates(out double latitude, out double longitude, out double altitude);
        /// <summary>
        /// Both distances are unsigned, unlike the signed distance getters on IGuidance.
        /// </summary>
        UInt32 getDistanceFromStart();
        UInt32 getDistanceFromPreviousManeuver();
        string getRoadName();
        string getNextRoadName();
        string getRouteName();
        string getNextRouteName(); /** Route road name*/
        UInt32 getAction();
        UInt32 getTurn();
        UInt32 getIcon();
        UInt32 getTrafficDirection();
        UInt32 getAngle(); /** Angle (in degrees) between the *new* road direction and the *old* road direction.*/
        UInt32 getMapOrientation(); /** Orientation of the map (in degrees), so that the maneuver point lies on the horizontal line after the depature.*/
    }
}
