namespace MeldaNia.COM
{
    using System.Runtime.InteropServices;

    ////
    //// This interface is intended to register content handler that should explicitly handle debugging messages.
    ////
    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("2204F718-A517-4d76-874C-FAA224F2E453")]
    interface IComDebug
    {
        ////
        //// Registers content handler observer.
        ////
        int RegisterComDebugContentHandler(IComDebugContentHandler observer);
    }
}
