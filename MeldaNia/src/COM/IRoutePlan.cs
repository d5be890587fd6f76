/*
 * Edits the ordered list of stopovers, given as latitude and longitude pairs, that a route plan
 * holds; index arguments select positions within that list.
 */
using System;
using System.Runtime.InteropServices;

namespace MeldaNia.COM
{
    //
    // COM interface that provides access to RoutePlan.
    //
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("4220EBE4-77F8-445f-ADA4-FA5622E38890")]
    public interface IRoutePlan
    {
        void AddStopover(double latitude, double longitude);
        void InsertStopover(double latitude, double longitude, uint index);
        void RemoveStopover(uint index);
        void RemoveAllStopovers();
        void GetStopoverAt(uint index, out double latitude, out double longitude);
        /// <summary>
        /// The count comes back through an out parameter, not a return value.
        /// </summary>
        void StopoversCount(out uint count);
    }
}
