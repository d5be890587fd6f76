/*
 * Declares a COM interface with one method that takes start and end coordinates and hands back a
 * string result.
 */
namespace MeldaNia.COM
{
    using System.Runtime.InteropServices;

    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("808B951A-387E-4942-8ECE-F87E18C8C8A4")]
    interface IComChinaSecurityModule
    {
        void CalcRoute(double latStart, double lonStart, double latEnd, double lonEnd, out string result);
    }
}
