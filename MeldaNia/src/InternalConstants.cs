/*
 * Holds two DLL file names as internal string constants.
 */
using System;

namespace MeldaNia
{
    class InternalConstants
    {
        internal const String ComAssemblyName = "MOSESWP7COM.dll";
        internal const String SecurityModuleComAssemblyName = "securerouter.dll";
    }
}
