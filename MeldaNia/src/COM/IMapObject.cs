/*
 * Base interface for objects placed on a map, covering identity, type, z-order and visibility.
 * Visibility is carried as Int32 rather than bool.
 */
namespace MeldaNia.COM
{
    using System;
    using System.Runtime.InteropServices;

    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("19A6F1D4-BBC3-451d-B252-05D7903B4B2D")]
    public interface IMapObject
    {
        UInt32 getId();
        Int32 getType();
        UInt32 getZIndex();
        void setZIndex(UInt32 zIndex);
        Int32 isVisible();
        void setVisible(Int32 visible);
    }
}
