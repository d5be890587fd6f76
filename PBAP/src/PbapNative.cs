using System;
using System.Runtime.InteropServices;
using SwitchUtils;

namespace PBAP
{
    /// <summary>
    /// The valueStruct structure is used within the OBEX_HEADER structure to
    /// Identify the actual value a certain OBEX header.
    /// </summary>
    // BT SIG specification : IHeaderCollection
    [StructLayout(LayoutKind.Explicit)]
    public struct valueStruct
    {
        [FieldOffset(0)] public baStruct ba;
        [FieldOffset(0)] public System.IntPtr pszData;
        [FieldOffset(0)] public uint dwData;
        [FieldOffset(0)] public byte bData;
    }

    /// <summary>
    /// The OBEX_HEADER structure is used within the IHeaderCollection interface
    /// to relate OBEX header IDs with their values.
    /// </summary>
    // BT SIG specification : IHeaderCollection
    public struct OBEX_HEADER
    {
        public byte bId;
        public valueStruct value;
    };

    /// <summary>
    /// The baStruct structure is used within the valueStruct structure to
    /// Identify the actual value of a certain binary value OBEX header.
    /// </summary>
    // BT SIG specification : IHeaderCollection
    public struct baStruct
    {
        /// <summary>
        /// dwSize is the byte count at pbaData; the pointer refers to native memory.
        /// </summary>
        public uint dwSize;
        public System.IntPtr pbaData;
    }

    /// <summary>
    /// Bit flags intended to be ORed into PBAP_PULLPHONEBOOKCFG.flags; the two format flags should
    /// not both be set.
    /// </summary>
    public enum PbapFlags
    {
        // Specifies if the client prefers vCard2.1 format of the returned vCards (this flags is mutually 
        // exclusive with PBAP_VCARD30. This is reserved for SyncML devices which intend to read from
        // the SyncML server - which has VCard2.5 support)
        PbapFlagPreferVcard2_1 = 0x01,    // SE specific: prefer vCard2.1
        // Specifies if the client prefers vCard3.0 format of the returned vCards (this flag is mutually
        // exclusive with PBAP_VCARD21; this is reserved for local syncronization providers which will
        // handle the a vCard3.0 data sets such as Outlook) 
        PbapFlagPreferVcard3_0 = 0x02,    // SE specific: prefer vCard3.0
        // Specifies if the client wants to cache all the data during the pull operation because the 
        // transfer is going to occur over an unstable connection. Cached Data is the recommended approach
        // for connecting to an AG which is PBAP 1.0 feature complete (SE can't support it)
        PbapFlagCacheAll = 0x04    // SE specific: prefer to cache all vCards in a pull operation
    }

    // Device initiator must specify indexed order if we use indexed search
    public enum PbapListingOrder
    {
        PbapListingOrderNone = -1,
        PbapListingOrderIndexed = 0,     //Normal order, indexed. Not used.
        PbapListingOrderAlphabetical = 1,     //Alphabetical order by the contact's name property
        PbapListingOrderPhonetical = 2
    }

    // Device initiator must specify the type of the search - we only search by contact's name property
    public enum PbapSearchAttribute
    {
        PbapSearchAttributeNone = -1,
        PbapSearchAttributeName = 0,        //Search is done by the contact's name property. Can be sent alone as well
        PbapSearchAttributeNumber = 1,          //Search is done by the contact's telephone number Can be sent alone as well
        PbapSearchAttributeSound = 2           //Search is done by the contact's sound (phonetic) name property
    }

    /// <summary>
    /// Field order and types must match the native configuration struct exactly, as the default
    /// sequential layout is what gets passed across. The strings are marshalled as null-terminated
    /// UTF-16.
    /// </summary>
    public struct PBAP_PULLPHONEBOOKCFG
    {
        public ushort max;
        public ushort offset;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string storeVal;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string handleVal;
        public ulong filter;
        public uint flags;
    };

    /// <summary>
    /// Tag IDs for PBAP application parameters, written as tag-length-value triplets into the
    /// buffer passed to AddAppParams.
    /// </summary>
    public enum AppParamType
    {
        AppParamOrder = 0x01,
        AppParamSearchValue = 0x02,
        AppParamSearchAttribute = 0x03,
        AppParamMaxListCount = 0x04,
        AppParamListStartOffset = 0x05,
        AppParamFilter = 0x06,
        AppParamFormat = 0x07,
        AppParamPhonebookSize = 0x08,
        AppParamNewMissedCalls = 0x09
    };

    /// <summary>
    /// Values written under the AppParamFormat tag.
    /// </summary>
    public enum AppParamFormatValues
    {
        AppParamFormatVcard21 = 0x00,   //Return the vCards using the vCard 2.1 format
        AppParamFormatVcard30 = 0x01    //Return the vCards using the vCard 3.0 format
    };

    // OBEX version 1.2

    [ComImport, Guid(ComGuids.IID_IObex), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    //The IObex interface is the "entry point" for an OBEX application.  It allows
    //for access to all other exposed objects within OBEXServices.
    public interface IObex
    {
        /// <summary>
        /// With PreserveSig the HRESULT is returned as int instead of being thrown, so callers must
        /// test for negative values themselves.
        /// </summary>
        [PreserveSig]
        int Initialize();

        [PreserveSig]
        int Shutdown();

        [PreserveSig]
        int EnumDevices(
            out IDeviceEnum ppDeviceEnum, ref Guid uuidTransport);

        [PreserveSig]
        int EnumTransports(out IPropertyBagEnum ppTransportEnum);

        [PreserveSig]
        int RegisterService(IPropertyBag pPropertyBag, out IObexService ppService);

        [PreserveSig]
        int BindToDevice(IPropertyBag pPropertyBag, out IObexDevice ppDevice);

        [PreserveSig]
        int StartDeviceEnum();

        [PreserveSig]
        int StopDeviceEnum();

        [PreserveSig]
        int CancelPendingSocketOperation();
    };
    
    //This interface is for the OBEX session.  It includes methods for connecting,
    //disconnecting, and communicating with a remote device.
    [ComImport, Guid(ComGuids.IID_IObexDevice), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IObexDevice
    {
        /// <summary>
        /// With PreserveSig, failures such as refused authentication come back as HRESULTs, not
        /// exceptions.
        /// </summary>
        [PreserveSig]
        int Connect(string pszPassword,
                    uint dwCapability,
                    IHeaderCollection headerCollection);

        [PreserveSig]
        int Disconnect(IHeaderCollection pHeaders);

        [PreserveSig]
        int Get(IHeaderCollection pHeaders, out IStream ppStream);

        [PreserveSig]
        int Put(IHeaderCollection pHeaders, IStream ppStream);

        [PreserveSig]
        int Abort(IHeaderCollection pHeaders);

        [PreserveSig]
        int SetPath(string pszName,
                    uint dwFlags, IHeaderCollection pHeaders);

        [PreserveSig]
        int EnumProperties(Guid riid, ref System.IntPtr ppv);

        [PreserveSig]
        int SetPassword(string pszPassword);

        [PreserveSig]
        int BindToStorage(uint dwCapability, ref System.IntPtr ppStorage);
    };

    /// <summary>
    /// The IObexResponse interface holds the last response code of the last operation.
    /// </summary>
    // BT SIG specification : IObexResponse
    [ComImport, Guid(ComGuids.IID_IObexResponse), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IObexResponse
    {
        /// <summary>
        /// Unlike its neighbours this method has no PreserveSig, so a failing HRESULT is raised as
        /// an exception and the int return is not the HRESULT.
        /// </summary>
        int GetLastResponseCode(out byte responseCode);
    };

    /// <summary>
    /// The IHeaderCollection interface handles the collection of OBEX headers.
    /// </summary>
    // BT SIG specification : IHeaderCollection
    [ComImport, Guid(ComGuids.IID_IHeaderCollection), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IHeaderCollection
    {
        /// <summary>
        /// Array lengths come from SizeParamIndex = 0, which points at the ulSize argument, so
        /// ulSize must equal the array length.
        /// </summary>
        [PreserveSig] int AddByteArray(byte Id, uint ulSize, byte pData);
        [PreserveSig] int AddLong(byte Id, uint ulData);
        [PreserveSig] int AddByte(byte Id, byte pData);
        [PreserveSig] int AddUnicodeString(byte Id,
                                            string pszData);
        [PreserveSig] int Remove(byte Id);
        [PreserveSig] int RemoveAll();
        [PreserveSig] int AddCount(uint ulCount);
        [PreserveSig] int AddName(
                       string pszName);
        [PreserveSig] int AddType(uint ulSize,
                        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] byte[] pData);
        [PreserveSig] int AddLength(uint ulLength);
        [PreserveSig] int AddTimeOld(uint ulTime);
        [PreserveSig] int AddTime(FILETIME pFiletime);
        [PreserveSig] int AddDescription(
                        string pszDescription);
        [PreserveSig] int AddTarget(uint ulSize,
                          [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] byte[] pData);
        [PreserveSig] int AddHTTP(uint ulSize, byte pData);
        [PreserveSig] int AddBody(uint ulSize, byte pData);
        [PreserveSig] int AddEndOfBody(uint ulSize, byte pData);
        [PreserveSig] int AddWho(uint ulSize, byte pData);
        [PreserveSig] int AddConnectionId(uint ulConnectionId);
        [PreserveSig] int AddAppParams(uint ulSize,
                         [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] byte[] pData);
        [PreserveSig] int AddObjectClass(uint ulSize, byte pData);
        [PreserveSig] int EnumHeaders(IHeaderEnum pHeaderEnum);
        [PreserveSig] int InsertHeader(OBEX_HEADER pHeader);
        [PreserveSig] int InsertHeaderEnd(OBEX_HEADER pHeader);
    };

    /// <summary>
    /// The IPropertyBag interface exposes read and write operations on a property bag.
    /// </summary>
    // BT SIG specification : IPropertyBag
    [ComImport, Guid(ComGuids.IID_IPropertyBag), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
    ]
    public interface IPropertyBag
    {
        [PreserveSig] int Read(string pszPropName, object pVar);
        [PreserveSig] int Write(string pszPropName, ref object pVar);
    }

    /// <summary>
    /// Enumerates property bags, such as the available transports.
    /// </summary>
    [ComImport, Guid(ComGuids.IID_IPropertyBagEnum), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPropertyBagEnum
    {
    }

    /// <summary>
    /// A service registered with the OBEX layer.
    /// </summary>
    [ComImport, Guid(ComGuids.IID_IObexService), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IObexService
    {
    }

    [ComImport, Guid(ComGuids.IID_IImportVCard), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IImportVCard 
    {
        /// <summary>
        /// Without PreserveSig, failure is thrown as an exception. pVCard is passed by reference as
        /// the first byte of a buffer of cbVCard bytes.
        /// </summary>
        uint ImportOne(uint cbVCard, ref byte pVCard);
    };

    [ComImport, Guid(ComGuids.IID_IDeviceEnum), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDeviceEnum
    {
        [PreserveSig] int Clone(out IDeviceEnum ppenum);
        [PreserveSig] int Next(uint celt, ref nint rgelt,ref uint pceltFetched);
        [PreserveSig] int Reset();
        [PreserveSig] int Skip(uint celt);
    };

    //This interface allows for iteration through headers in an IHeaderCollection.
    [ComImport, Guid(ComGuids.IID_IHeaderEnum), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IHeaderEnum
    {
        [PreserveSig]
        int Next(uint celt,
                 out System.IntPtr rgelt,
                 out int pceltFetched);
        [PreserveSig]
        int Skip(int celt);
        /// <summary>
        /// Declared void despite PreserveSig, so any HRESULT from Reset is discarded.
        /// </summary>
        [PreserveSig]
        void Reset();
        [PreserveSig]
        int Clone(out IHeaderEnum ppenum);
    };

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid(ComGuids.IID_IStream)]
    public interface IStream
    {
        /// <summary>
        /// SizeParamIndex = 1 points at cb, so the marshaller sizes pv by it.
        /// </summary>
        [PreserveSig] int Read([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] pv, int cb, out uint pcbRead);
        [PreserveSig] int Write(System.IntPtr pv, uint cb, out uint pcbWritten);
        [PreserveSig] int WriteAll(char cOpCode, System.IntPtr pv, uint cb, out uint pcbWritten);
        [PreserveSig] int Seek(ulong dlibMove,int dwOrigin,out ulong plibNewPosition);
        [PreserveSig] int SetSize(ulong libNewSize);
        [PreserveSig] int CopyTo(
            IStream pstm, ulong cb, out ulong pcbRead, out ulong pcbWritten);
        [PreserveSig] int Commit(int grfCommitFlags);
        [PreserveSig] int Revert();
        [PreserveSig] int LockRegion(ulong libOffset, ulong cb, int dwLockType);
        [PreserveSig] int UnlockRegion(ulong libOffset, ulong cb, int dwLockType);
        [PreserveSig] int Stat(nint pstatstg, int grfStatFlag);
        [PreserveSig] int Clone(out IStream ppstm);
    };

    public delegate void CountFound(int vcardCount);
    public delegate void VcardFound(string vcard);

    /// <summary>
    /// Status codes for a phonebook transfer; Success must stay 0 and the others rely on implicit
    /// sequential numbering, so inserting a member renumbers every one after it.
    /// </summary>
    public enum ErrorStatus
    {
        Success = 0,
        Cancelled,
        GeneralFailure,
        ObexBindError,
        ObexConnectError,      
        COMError,
        OutOfMemory,
        GetNoData,
        ObexAuthenticationError,
        ExceptionInTransfer,
        NotAllDataImported,
        NotAllDataReceived,
        EmptyVCardSkipped
    }
}
