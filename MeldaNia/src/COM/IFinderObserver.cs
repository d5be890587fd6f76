/*
 * Receives a finder search's error code together with its results, marshaled from a COM SAFEARRAY
 * into object[].
 */
namespace MeldaNia.COM
{
    using System.Runtime.InteropServices;

    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("CD7CC388-5E4C-484d-B425-C2C492B7887A")]
    interface IFinderObserver
    {
        void SearchDone(int errorCode, [MarshalAs(UnmanagedType.SafeArray)] object[] results);
    }
}
