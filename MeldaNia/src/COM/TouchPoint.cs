/*
 * Holds one touch sample for native code: identifier, action, position and touch-area size.
 */
using System.Runtime.InteropServices;

namespace MeldaNia.COM
{
    public struct TouchPoint
    {
        /// <summary>
        /// Each field is marshaled as a 32-bit signed integer, so the struct is laid out as six
        /// consecutive four-byte values.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public int id;
        [MarshalAs(UnmanagedType.I4)]
        public int action;
        [MarshalAs(UnmanagedType.I4)]
        public int posX;
        [MarshalAs(UnmanagedType.I4)]
        public int posY;
        [MarshalAs(UnmanagedType.I4)]
        public int touchRectWidth; // Width of a touch area
        [MarshalAs(UnmanagedType.I4)]
        public int touchRectHeight; // Height of a touch area
    }
}
