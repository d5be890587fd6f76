/*
 * Initialises the native runtime with a timer source, an application ID and an ISO locale, and
 * clears its map-model cache.
 */
using System.Runtime.InteropServices;

namespace MeldaNia.COM
{
    [ComImportAttribute()]
    [GuidAttribute("FDFD49A1-6432-496F-ADFF-B23D910FD0E0")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IRuntime
    {
        void Init(IMAFTimerSource source, string appID, string isoLocale);
        void clearMapModelCache();
    }
}
