/*
 * Declares the interface the host implements so the native side can switch positioning and the
 * compass on or off and set the positioning interval. Through it the native side also reads
 * status, methods, the last known position and the heading. Flags travel as ints, and results come
 * back as out parameters.
 */
namespace MeldaNia.COM
{
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("F6C236B2-686E-4637-B81C-427DE02E36DB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IComSensorsObserver
    {
        void SetPositioningEnabled(int enabled);
        void IsPositioningEnabled(out int enabled);

        void GetPositioningStatus(out int positioningStatus);
        void GetPositioningMethods(out int positioningMethods);

        void SetPositioningInterval(int seconds);
        void GetPositioningInterval(out int seconds);

        /// <summary>
        /// Returns a whole fix in one call, with an error value alongside the coordinate, speed,
        /// accuracy and time fields.
        /// </summary>
        void GetLastKnownPosition(out int error, out double latitude, out double longitude, out double course, out double altitude, out double speed, out double horizontalAccuracy, out double verticalAccuracy, out uint time, out int positionType);

        void SetCompassEnabled(int enabled);
        void IsCompassEnabled(out int enabled);

        void GetCompassCalibrationState(out int calibrationState);

        /// <summary>
        /// Heading comes back together with an error code.
        /// </summary>
        void GetCompassHeading(out int errorCode, out int heading);
    }
}
