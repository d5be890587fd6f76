/*
 * Extends IMapObject with icon data given as a raw pointer and size, a category, a geographic
 * location, an anchor point and a display size.
 */
namespace MeldaNia.COM
{
    using System;
    using System.Runtime.InteropServices;

    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("2E47C76B-BC88-484a-9097-D3C82B4F1104")]
    public interface IMapIcon : IMapObject
    {
        /// <summary>
        /// The pointer and size must describe the same memory block.
        /// </summary>
        void setData(IntPtr data, UInt32 size);
        void setCategory(UInt32 category);
        void setLocation(double latitude, double longitude);
        void getLocation(out double latitude, out double longitude);
        void setAnchorPoint(Int32 x, Int32 y);
        void setSize(UInt32 width, UInt32 height);
    }
}
