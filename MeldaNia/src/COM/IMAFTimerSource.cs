/*
 * Declares a timer reached through COM. Set the observer first, then call Start with a duration in
 * ms to get a TimeOut callback.
 */
namespace MeldaNia.COM
{
    using System;
    using System.Runtime.InteropServices;
	
	[ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("072530F3-5A9F-4e54-A930-D20BC41F6307")]
    interface IMAFTimerSource
    {
        void SetObserver(IMAFTimerObserver observer);
        void Start(UInt32 ms);
    }
}
