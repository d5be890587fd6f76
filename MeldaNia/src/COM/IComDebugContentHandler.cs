namespace MeldaNia.COM
{
    using System.Runtime.InteropServices;

    ////
    //// The handler that will be called for any debugging text
    //// Installed handler should be registered through IComDebug ROI with appropriate UID
    //// to avoid being overwritting by other handlers.
    ////
    //// The handler is used for redirecting all debugging text to some text panel/log/whatever
    //// for the purpose of some debugging expert equipment examining
    ////
    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("0CE2A455-2439-4146-818F-8345135CF584")]
    interface IComDebugContentHandler
    {
        ////
        //// Methods that takes all debugging text
        ////
        int ForwardText(int debugLevel, int componentId, string text);
    }
}
