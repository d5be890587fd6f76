/*
 * Exposes a map-matched position through COM getters that each return one value by out parameter.
 * A parallel set of getters prefixed Input reports a second position, whose time and position type
 * come back in the same forms.
 */
namespace MeldaNia.COM
{
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Because this is an imported IUnknown interface, the order of the methods sets their vtable
    /// slots, so reordering or inserting members breaks calls into the native object.
    /// </summary>
    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("4F55D0E0-4B75-43a1-AACB-68708C35050A")]
    public interface IComMapMatchedLocation
    {
        void GetLatitude(out double latitude);
        
        void GetLongitude(out double longitude);

        void GetCourse(out double course);
        
        void GetSpeed(out double speed);
        
        void GetHorizontalAccuracy(out double horizontalAccuracy);
        
        void GetVerticalAccuracy(out double verticalAccuracy);

        void GetTime(out uint time);
        
        void GetPositionType(out int type);

        void GetMapMatchFitness(out int fitness);

        /// <summary>
        /// The on-street state comes back as an int, not a bool.
        /// </summary>
        void IsOnStreet(out int onStreet);
        
        /// <summary>
        /// Road details are read through a second COM object, IComRoadElement, rather than from
        /// this interface.
        /// </summary>
        void GetRoadElement(out IComRoadElement roadElement);

        void GetInputLatitude(out double latitude);

        void GetInputLongitude(out double longitude);

        void GetInputAltitude(out double altitude);

        void GetInputCourse(out double course);
        
        void GetInputSpeed(out double speed);

        void GetInputHorizontalAccuracy(out double horizontalAccuracy);

        void GetInputVerticalAccuracy(out double verticalAccuracy);

        void GetInputTime(out uint time);

        void GetInputPositionType(out int type);
    }
}
