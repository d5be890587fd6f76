using System.Runtime.InteropServices;

namespace MeldaNia.COM
{
    //
    // COM interface that provides routing callbacks for managed code.
    //
    [ComImportAttribute()]
    [GuidAttribute("6484840C-D1AF-4587-9C08-A22708879634")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IRouterObserver
    {
        /// <summary>
        /// The native engine calls this, so managed code implements this interface rather than
        /// calling it.
        /// </summary>
        void RoutingDone(int errorCode, IRoute route);
        void RoutingProgress(int progress);
    }
}
