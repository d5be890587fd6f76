/*
 * Creates native COM objects from a COMFactory.ComClassIds value and returns them as object, so
 * callers cast the result to the interface they need.
 */
namespace MeldaNia.COM
{
    using System;
    using System.Runtime.InteropServices;

    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("BE7CE6CE-B992-41FB-BE42-38AE24C025D1")]
    public interface IFactory
    {
        object CreateInstance(COMFactory.ComClassIds classId);
    }
}
