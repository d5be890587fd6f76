/*
 * Mirrors a 64-bit time value as two 32-bit halves for interop.
 */
using System.Runtime.InteropServices;

namespace PBAP
{
    [StructLayout(LayoutKind.Sequential)]
    public struct FILETIME
    {
        public uint dwLowDateTime;
        public uint dwHighDateTime;
    };
}
