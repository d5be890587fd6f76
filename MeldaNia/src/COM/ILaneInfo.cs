/*
 * Describes one lane: its directions as an unsigned value, and whether it is on the route.
 */
namespace MeldaNia.COM
{
    using System;
    using System.Runtime.InteropServices;

    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("83B06C77-8CCA-44a1-BFE9-16A12E03F670")]
    public interface ILaneInfo
    {
        UInt32 getDirections();
        bool isOnRoute();
    }
}
