/*
 * Feeds touch points to native gesture handling and sets each gesture's behavior; results go to
 * the IGestureObserver.
 */
namespace MeldaNia.COM
{
    using System;
    using System.Runtime.InteropServices;

    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("1BA36A24-B23F-4818-9353-3B5CE16AB8A4")]
    public interface IGesture
    {
        /// <summary>
        /// SizeParamIndex = 1 makes the marshaler take the array length from size, so size must not
        /// exceed touchPoints.Length.
        /// </summary>
        void SetTouchPoints([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] TouchPoint[] touchPoints, Int32 size);
        void SetObserver(IGestureObserver observer);
        int GestureConfigured(int gesture);
        void ConfigureGesture(int gesture, int behavior);
    }
}
