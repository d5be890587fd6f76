/*
 * Reads a location result: text fields picked by an unsigned field number, its coordinates, a type
 * code and metadata.
 */
namespace MeldaNia.COM
{
    using System;
    using System.Runtime.InteropServices;

    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("BC33892B-73CC-45c7-9407-1FEF4D958AA6")]
    interface ILocation
    {
        /// <summary>
        /// Each call returns a single field, so reading several fields takes one call each.
        /// </summary>
        void GetInfo(UInt32 field, out string fieldValue);
        void GetGeoPosition(out double latitude, out double longitude);
        void GetType(out int type);
        void GetMetaData(out int metaData);
    }
}
