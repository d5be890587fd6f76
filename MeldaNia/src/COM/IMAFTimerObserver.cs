/*
 * Receives a timeout that carries the firing timer source, so one observer can tell several timers
 * apart.
 */
namespace MeldaNia.COM
{
    using System.Runtime.InteropServices;

    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("EACB19E2-C608-4521-8B28-F093582ACCF9")]
    interface IMAFTimerObserver
    {
        void TimeOut(IMAFTimerSource timer);
    }
}
