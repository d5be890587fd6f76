/*
 * Lets managed code push position, positioning status and compass readings into the native side.
 * It also registers the sensors observer and the map-matcher observer.
 */
namespace MeldaNia.COM
{
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("83A15B7A-942C-43d5-B610-87DA24109473")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IComSensors
    {
        void RegisterComSensorsObserver(IComSensorsObserver observer);

        void RegisterComMapMatcherObserver(IComMapMatcherObserver aObserver);

        /// <summary>
        /// The arguments are positional and must follow this order; time is passed as uint while
        /// the other readings are doubles.
        /// </summary>
        void UpdatePosition(double latitude, double longitude, double course, double altitude, double speed, double horizontalAccuracy, double verticalAccuracy, uint time, int positionType);
        void UpdatePositioningStatus(int positioningStatus);

        void UpdateCompassHeading(int heading);
        void UpdateCompassCalibrationState(int calibrationState);
    }
}
