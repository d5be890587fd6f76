/*
 * Collects the GUID strings that identify the OBEX and vCard-import COM interfaces, their
 * creatable classes and the type library. They are const strings because the Guid attributes on
 * the ComImport interfaces take only compile-time constants, and those interfaces refer to them by
 * name.
 */
namespace PBAP
{
    /// <summary>
    /// Holds no state; every member is a constant.
    /// </summary>
    internal static class ComGuids
    {
        /// <summary>
        /// Each interface identifier must match the native one exactly, or casting a COM object to
        /// the interop interface throws InvalidCastException.
        /// </summary>
        internal const string IID_IObex = "0C5A5B12-2979-42D1-9E15-A63E34383B58";
        internal const string IID_IObex2 = "8FF83D03-CD48-420a-83DD-52D39E8607E2";
        internal const string IID_IHeaderCollection = "6561D66B-8CC1-49F9-8071-632D288EDAF3";
        internal const string IID_IObexSink = "80DFC5AB-BF07-4612-BACE-AEBC0129590A";
        internal const string IID_IObexService = "9B00990A-010D-4F19-AE6C-D60DA9B3783E";
        internal const string IID_IObexServiceConnection = "CB258BBB-678B-414A-81A3-CB98B669EDD7";
        internal const string IID_IInboxSink = "5335417D-96D5-4AB4-9EF0-8F29C82232A3";
        internal const string IID_IHeaderEnum = "5507423D-0DD6-443D-A3CF-756D8E725C77";
        internal const string IID_IPropertyBagEnum = "6194770D-2B61-47DE-8628-33C42E091181";
        internal const string IID_IPropertyBag = "55272A00-42CB-11CE-8135-00AA004BB851";
        internal const string IID_IDeviceEnum = "53B5F567-DFE3-46DF-985A-BB993AE1AB00";
        internal const string IID_IObexCaps = "265CB2AB-EEDE-4f0e-A2D9-DF03C067EE56";
        /// <summary>
        /// Letter case in these strings does not matter, since GUID parsing ignores it.
        /// </summary>
        internal const string IID_IObexResponse = "dddc1a8f-1e12-46d8-856c-d238a85ad10f";
        internal const string LIBID_OBEXLib = "077b9ee1-78f0-4541-8ff4-ebbdb4c497a6";
        internal const string IID_IObexDevice = "3ED60A15-6FB0-4A81-8ED3-49097A8E292C";
        internal const string IID_IStream = "0000000c-0000-0000-C000-000000000046";

        /// <summary>
        /// These class identifiers differ only in the last digit of the first group.
        /// </summary>
        internal const string CLSID_Obex = "30a7bc00-59b6-40bb-AA2B-89EB49EF274E";
        internal const string CLSID_HeaderCollection = "30a7bc01-59b6-40bb-aa2b-89eb49ef274e";
        internal const string CLSID_PropertyBag = "30A7BC05-59B6-40BB-AA2B-89EB49EF274E";
        internal const string CLSID_IrdaTransport = "30A7BC02-59B6-40BB-AA2B-89EB49EF274E";
        internal const string CLSID_BthTransport = "30A7BC03-59B6-40BB-AA2B-89EB49EF274E";
        internal const string CLSID_IpTransport = "30A7BC04-59B6-40BB-AA2B-89EB49EF274E";

        // GUIDs for vCard importer
        internal const string IID_IImportVCard = "3D949DAD-9B48-42A7-A3F7-35801AA2AE02";
        internal const string CLSID_ContactImporter = "004233B3-E229-42A6-B9F1-1E9B1BE72445";
    };
}
