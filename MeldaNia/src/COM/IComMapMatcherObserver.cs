/*
 * Declares the callback that receives each new map-matched location; it is registered through
 * IComSensors.RegisterComMapMatcherObserver.
 */
namespace MeldaNia.COM
{
    using System.Runtime.InteropServices;

    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("0493A2C9-A742-46e7-B4CB-5963E6E7E1D6")]
    interface IComMapMatcherObserver
    {
        void MapMatchedLocationUpdated(IComMapMatchedLocation aPosition);
    }
}
