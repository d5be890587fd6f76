/*
 * Drives a phonebook pull over OBEX through native COM classes that Native.Init registers from
 * OBEXApi.dll. The steps run in order: the constructor registers the classes unless running in the
 * emulator, and Initialize creates the OBEX object and property bag. SetParameters fills the bag,
 * and SetupConnection binds and connects, asking for a PIN after an authentication failure.
 * PullPhoneBook sends a Get and streams the reply to a PbapDataParser or reports a vCard count,
 * and Disconnect ends the session. In emulator mode most steps report success without touching
 * native code.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.Phone;
using Microsoft.Phone.InteropServices;
using System.Threading;
using System.ComponentModel;

namespace PBAP
{ 
    #region Native Types

    public static class Native
    {
        public const int S_OK = 0;
        public const int E_UNEXPECTED = 65535;
        public const int E_INVALIDARG = 458839;
        public const int E_NOTIMPL = 16385;
        public const int E_OUTOFMEMORY = 458766;
        public const int E_NOINTERFACE = 16386;
        public const int E_POINTER = 16387;
        public const int E_HANDLE = 458758;
        public const int E_ABORT = 16388;
        public const int E_FAIL = 16389;

        /// <summary>
        /// OBEX header identifiers; CheckObexResponse compares each header's bId with
        /// OBEX_HEADER_APP_PARAMS.
        /// </summary>
        public const int OBEX_HEADER_STREAM = 0x40;	
        public const int OBEX_HEADER_APP_PARAMS = 0x4c;
        public const string PhoneBookAccessProfile_UUID = "{0000112f-0000-1000-8000-00805f9b34fb}";
        public const string BluetoothTransport_UUID = "{30a7bc03-59b6-40bb-aa2b-89eb49ef274e}";
        

        public const string OBEXFileTransferServiceClass_UUID = "00001106-0000-1000-8000-00805f9b34fb";
        /// <summary>
        /// Property names that SetParameters writes into the property bag, which SetupConnection
        /// then passes to BindToDevice.
        /// </summary>
        public const string szTransport = "Transport";
        public const string szAddress = "Address";
        public const string szRequestedServiceUUID = "RequestedServiceUUID";

        /// <summary>
        /// Set to true only by a successful Init or through the IsInitialized setter. Nothing in
        /// Native clears it, so a later failed Init leaves an earlier true in place.
        /// </summary>
        static bool mbNativeInitialized = false;

        public static bool IsInitialized
        {
            get { return mbNativeInitialized; }
            set { mbNativeInitialized = value; }
        }

        /// <summary>
        /// Registers each class GUID from OBEXApi.dll but returns only the last registration's
        /// result, so an earlier failure does not stop Init from setting the flag.
        /// </summary>
        static uint RegisterClasses()
        {
            uint hresult = 0;
            string[] szUUID = new string[4]{"30a7bc00-59b6-40bb-AA2B-89EB49EF274E", 
                "30A7BC05-59B6-40BB-AA2B-89EB49EF274E",
                "30a7bc01-59b6-40bb-aa2b-89eb49ef274e",
                "30A7BC03-59B6-40BB-AA2B-89EB49EF274E"};
            for (int i = 0; i < szUUID.Length; i++)
            {
                Guid guid = new Guid(szUUID[i]);
                hresult = ComBridge.RegisterComDll("OBEXApi.dll", guid);
            }
            return hresult;
        }

        public static void Init()
        {
            uint hresult = RegisterClasses();
            if (hresult == S_OK)
            {
                mbNativeInitialized = true;
            }
        }
    };

    #endregion
    public class ClientApi
    {

        const int kObexAuthenticationError = 0x0D;
        const int kObexErrorBitmask = 0xFF;
        const int kPinCodeQuerySleepTime = 500;

        const string kMimeType = "x-bt/phonebook";
        public const int kCopyBufferSize = 4096;
        /// <summary>
        /// Static, so a passcode entered through one ClientApi is seen by every instance.
        /// </summary>
        static string obexPasscode = null;
        static object myLockObject = new object();

        IObexDevice mDevice;
        IObex mObex;
        IPropertyBag mPropBag;
        bool mIsConnected;
        public event CountFound mPbapVcardCountFound;

        /// <summary>
        /// SetupConnection clears it before showing the PIN dialog, and either dialog handler sets
        /// it again. The connecting thread polls it.
        /// </summary>
        bool queryDialogDone = true;
        public bool mEmulator;
        PbapDataParser mParser;

        /// <summary>
        /// With emulator true the native classes are not registered, and methods that need them
        /// take their emulator branches instead.
        /// </summary>
        public ClientApi(bool emulator)
        {
            mEmulator = emulator;
            if (!mEmulator)
            {
                Native.Init();
            }
        }

        public string ObexPasscode
        {
            get { return obexPasscode; }
            set { obexPasscode = value; }
        }

        /// <summary>
        /// Returns false when the classes are not registered and this is not the emulator, or when
        /// the native Initialize returns nonzero. In the emulator no objects are created, so mObex
        /// and mPropBag stay null.
        /// </summary>
        public bool Initialize()
        {
            bool bResult = false;

            if (Native.IsInitialized)
            {
                mObex = (IObex)new CObex(); 
                if (mObex == null)
                {
                    return bResult;
                }

                mPropBag = (IPropertyBag)new CPropertyBag();
                if (mPropBag == null)
                {
                    return bResult;
                }

                if (mObex.Initialize() != 0)
                {
                    return bResult;
                }

                bResult = true;
            }
            else
            {
                if (mEmulator)
                {
                    bResult = true;
                }
            }
            return bResult;
        }

        /// <summary>
        /// Each property is written only if the previous write returned S_OK. The first failing
        /// HRESULT is returned and later properties are left unset. Must follow Initialize, which
        /// creates mPropBag.
        /// </summary>
        public int SetParameters(string transport, string btAddress, string requestedService)
        {
            int hr = Native.E_FAIL;

            if (Native.IsInitialized)
            {
                object config = transport;
                hr = mPropBag.Write(Native.szTransport, ref config);
                if (hr == Native.S_OK)
                {
                    config = btAddress;
                    hr = mPropBag.Write(Native.szAddress, ref config);
                }

                if (hr == Native.S_OK)
                {
                    config = requestedService;
                    hr = mPropBag.Write(Native.szRequestedServiceUUID, ref config);
                }
            }
            else
            {
                if (mEmulator)
                {
                    hr = Native.S_OK;
                }
            }

            return hr;
        }
        /// <summary>
        /// Runs Native.Init and uses a new CObex rather than mObex, so it does not depend on mObex
        /// having been created by Initialize.
        /// </summary>
        public int CancelPendingPbapSocketOperation()
        {
            Native.Init();
            int hr = Native.E_FAIL;
            IObex cancelObex = (IObex)new CObex();
            hr = cancelObex.CancelPendingSocketOperation();

            return hr;
        }

        /// <summary>
        /// Runs on the UI thread through the dispatcher. Either handler below ends the wait in
        /// SetupConnection.
        /// </summary>
        void ShowPinCodeQuery()
        {
            SwitchUtils.PinCodeQuery query = new SwitchUtils.PinCodeQuery();
            query.PasscodeUpdate += new RoutedEventHandler(Query_PasscodeUpdated);
            query.PasscodeCancel += new RoutedEventHandler(Query_PasscodeCancelled);
            query.Show();
        }

        void Query_PasscodeUpdated(Object source, RoutedEventArgs args)
        {
            ObexPasscode = (source as SwitchUtils.PinCodeQuery).Passcode;
            queryDialogDone = true;
        }

        void Query_PasscodeCancelled(Object source, RoutedEventArgs args)
        {
            ObexPasscode = null;
            queryDialogDone = true;           
        }

        /// <summary>
        /// Returns true only when connected. A false return with errorStatus still Success means
        /// the worker was cancelled or the header collection was not created. Outside both native
        /// and emulator mode it returns the current mIsConnected unchanged.
        /// </summary>
        public bool SetupConnection(out ErrorStatus errorStatus, BackgroundWorker worker)
        {
            errorStatus = ErrorStatus.Success;
            int hr = Native.E_FAIL;
            if (Native.IsInitialized)
            {
                hr = mObex.BindToDevice(mPropBag, out mDevice); 
                if (hr != Native.S_OK || mDevice == null)
                {
                    errorStatus = ErrorStatus.ObexBindError;
                    return false;
                }

                if (worker != null && worker.CancellationPending)
                {
                    return false;
                }

                IHeaderCollection pHeaders = (IHeaderCollection)new CHeaderCollection();
                if (pHeaders == null)
                {
                    return false;
                }

                // Sent as the OBEX Target header, so the connection is opened to the service these
                // bytes identify.
                byte[] bgUuid = {0x79, 0x61, 0x35, 0xF0, 0xf0, 0xc5, 0x11, 0xd8, 0x09, 0x66, 0x08, 0x00, 0x20, 0x0c, 0x9a, 0x66};
                pHeaders.AddTarget((uint)bgUuid.Length, bgUuid);

                hr = mDevice.Connect(null, 0x0, pHeaders);
                if (hr != Native.S_OK)
                {
                    // Only the low byte of hr decides the path: a low byte of 0x0D leads to the
                    // PIN prompt, and any other failure gives ObexConnectError.
                    if ((hr & kObexErrorBitmask) == kObexAuthenticationError)
                    {
                        queryDialogDone = false;
                        ObexPasscode = null;

                        // The dialog is queued to the UI thread while this thread sleeps below, so
                        // SetupConnection must run off the UI thread. On the UI thread the dialog
                        // could never open and the loop would not end.
                        Deployment.Current.Dispatcher.BeginInvoke(
                            () =>
                            {
                                ShowPinCodeQuery();
                            }
                        );

                        // Polls every 500 ms, with no time limit, until a dialog handler sets
                        // queryDialogDone.
                        do
                        {
                            Thread.Sleep(kPinCodeQuerySleepTime);
                        }
                        while (!queryDialogDone);

                        // A cancelled dialog leaves the passcode null, so the connect is retried
                        // once without a password. A failed retry gives ObexAuthenticationError.
                        if (ObexPasscode != null)
                        {
                            mDevice.SetPassword(ObexPasscode);
                        }

                        hr = mDevice.Connect(null, 0x0, pHeaders);
                        if (hr == Native.S_OK)
                        {
                            mIsConnected = true;
                            return mIsConnected;
                        }
                        else
                        {
                            errorStatus = ErrorStatus.ObexAuthenticationError;
                        }                           
                    }
                    else
                    {
                        errorStatus = ErrorStatus.ObexConnectError;
                    }

                    return false;
                }

                mIsConnected = true;
            }
            else
            {
                if (mEmulator)
                {
                    mIsConnected = true;
                }
            }

            return mIsConnected;
        }

        /// <summary>
        /// The abort result is ignored, so Disconnect is still attempted after a failed abort; the
        /// returned HRESULT is the one from Disconnect. In the emulator there is no device, and
        /// the disconnect succeeds.
        /// </summary>
        public int Disconnect()
        {
            int hr = Native.E_FAIL;
            IHeaderCollection headerCollection = null;
            if (mEmulator)
            {
                mIsConnected = false;
                return Native.S_OK;
            }

            // Outside the emulator, mDevice must already have been bound by SetupConnection. The
            // same collection carries the Abort and, once emptied, the Disconnect request.
            headerCollection = (IHeaderCollection)new CHeaderCollection();
            hr = mDevice.Abort(headerCollection);
            FAILED(hr);
            headerCollection.RemoveAll();

            hr = mDevice.Disconnect(headerCollection);
            mIsConnected = false;

            return hr;
        }

        #region Pull Phonebook

        /// <summary>
        /// A config.max of 0 turns the call into a count query: the count is reported through
        /// mPbapVcardCountFound and no vCards are parsed. worker must not be null, since its
        /// CancellationPending is read directly.
        /// </summary>
        public ErrorStatus PullPhoneBook(PBAP_PULLPHONEBOOKCFG config, PbapDataParser pParser, BackgroundWorker worker)
        {
            IHeaderCollection pHeaders = null;
            ErrorStatus errorStatus = PrepareObexGetHeaders(config, out pHeaders);
            if (errorStatus != ErrorStatus.Success)
            {
                return errorStatus;
            }
            if (worker.CancellationPending)
            {
                return ErrorStatus.Cancelled;
            }

            // Stored for GetVCards, which hands each chunk it reads to this parser.
            mParser = pParser;
            
            errorStatus = GetVCards(pHeaders, config.max == 0, worker);

            return errorStatus;
        }

        /// <summary>
        /// Builds the Get request: a Name header from NormalizeConfigStrings, a Type header holding
        /// the null-terminated MIME text, and one application-parameter block. In the emulator the
        /// mock collection accepts every header.
        /// </summary>
        ErrorStatus PrepareObexGetHeaders(PBAP_PULLPHONEBOOKCFG config, out IHeaderCollection pHeaders)
        {
            pHeaders = null;
            if (!mEmulator)
            {
                pHeaders = (IHeaderCollection)new CHeaderCollection();
            }
            else
            {
                pHeaders = new MockHeaderCollection();
            }

            if (pHeaders == null)
            {
                return ErrorStatus.OutOfMemory;
            }

            int hr = Native.S_OK;
            string target = "";
            // A rejected handle string fails the request.
            hr = (int)NormalizeConfigStrings(config, ref target);
            if (FAILED(hr))
            {
                return ErrorStatus.GeneralFailure;
            }

            hr = pHeaders.AddName(target);
            if (FAILED(hr))
            {
                return ErrorStatus.GeneralFailure;
            }

            // The encoded text carries its terminating null, which the length counts.
            byte[] typeName = Encoding.UTF8.GetBytes(kMimeType + "\0");
            hr = pHeaders.AddType((uint)typeName.Length, typeName);
            if (FAILED(hr))
            {
                return ErrorStatus.GeneralFailure;
            }
            
            AppParam AppParams = new AppParam();
            // Filter and offset are sent only when nonzero. The Add overload chosen by each
            // field's type sets the encoded value length.
            if (config.filter != 0)
            {
                hr = AppParams.Add(AppParamType.AppParamFilter, config.filter);
                if (FAILED(hr))
                {
                    return ErrorStatus.GeneralFailure;
                }
            }

            // The low two flag bits decide the format parameter: flags 0 sends none, flags 1 sends
            // 0, and flags 2 or 3 send 1.
            uint maskedFlags = (config.flags & 3u);

            if (maskedFlags != 0)
            {
                maskedFlags = config.flags & 2u;
                byte format = (maskedFlags == 0) ? (byte)0 : (byte)1;
                hr = AppParams.Add(AppParamType.AppParamFormat, format);
                if (FAILED(hr))
                {
                    return ErrorStatus.GeneralFailure;
                }            
            }

            // Sent even when 0, which is the value PullPhoneBook treats as a count-only request.
            ushort maximumList = config.max;
            hr = AppParams.Add(AppParamType.AppParamMaxListCount, maximumList);
            if (FAILED(hr))
            {
                return ErrorStatus.GeneralFailure;
            }

            if (config.offset != 0)
            {
                hr = AppParams.Add(AppParamType.AppParamListStartOffset, config.offset);
                if (FAILED(hr))
                {
                    return ErrorStatus.GeneralFailure;
                }
            }

            byte[] appParamBytes = AppParams.buffer();
            // size() limits the block to the bytes actually added to the 200-byte buffer.
            hr = pHeaders.AddAppParams(AppParams.size(), appParamBytes);
            if (FAILED(hr))
            {
                return ErrorStatus.GeneralFailure;
            }

            return ErrorStatus.Success;

        }

        /// <summary>
        /// Reads the reply in chunks of kCopyBufferSize until a Read fails, a Read returns no
        /// bytes, or the worker is cancelled. A failed Read ends the transfer, and only that path
        /// returns Success or GetNoData. Stopping on cancellation or on a zero-byte read returns
        /// GeneralFailure.
        /// </summary>
        ErrorStatus GetVCards(IHeaderCollection headers, bool extractingCount, BackgroundWorker worker)
        {
            ErrorStatus result = ErrorStatus.GeneralFailure;

            IStream readStream = null;
            // A failed Get leaves hr failed, so the loop below never runs and GeneralFailure is
            // returned. The emulator has no device to get from, which fails the same way.
            int hr = Native.E_FAIL;
            if (!mEmulator)
            {
                hr = mDevice.Get(headers, out readStream);
            }
            if (FAILED(hr))
            {
                result = ErrorStatus.GeneralFailure;
            }       

            byte[] CopyBuffer = new byte[kCopyBufferSize + 1];
            if (CopyBuffer == null)
            {
                return ErrorStatus.OutOfMemory;
            }   
            CopyBuffer[kCopyBufferSize] = 0; // terminate the buffer, in case it's bare string

            uint dwVcardsProcessed = 0;			
            uint dwActualBytesRead = 0;
            uint dwActualBytesProcessed = 0;
            uint dwBytesProcessed = 0;

            while ( SUCCEEDED(hr) && !worker.CancellationPending )
            {
                dwActualBytesRead = 0;
                hr = readStream.Read(CopyBuffer, kCopyBufferSize, out dwActualBytesRead);

                if (worker.CancellationPending)
                {
                    break;
                }

                if (FAILED(hr))
                {
                    // VcardCount stays -1 unless the reply holds an application-parameter header
                    // with a phonebook-size value.
                    int VcardCount;
                    hr = CheckObexResponse(readStream, out VcardCount);
                    dwBytesProcessed += dwActualBytesRead;                

                    // for count extract
                    if (extractingCount)
                    {
                        // A count of 0 is still reported; only -1 gives GetNoData.
                        if (VcardCount != -1)
                        {
                            result = ErrorStatus.Success;
                            mPbapVcardCountFound(VcardCount);
                        }
                        else
                        {
                            result = ErrorStatus.GetNoData;
                        }
                        
                        break;
                    }
                    // for contact extract

                    if (dwVcardsProcessed > 0)
                    {
                        // dwVcardsProcessed sums the characters the parser removed, which happens
                        // only when it splits out a card. Success therefore means at least one
                        // complete vCard was found before the reply ended.
                        result = ErrorStatus.Success;
                        break;
                    }
                    else
                    {
                        result = ErrorStatus.GetNoData;
                    }
                    
                    break;
                }

                // In count mode the data is read but never parsed.
                if (dwActualBytesRead > 0 && !extractingCount)
                {
                   dwActualBytesProcessed = mParser.ParseOutVcards(CopyBuffer, (int) dwActualBytesRead, worker);
                   dwBytesProcessed += dwActualBytesRead;
                }

                if (dwActualBytesRead == 0)
                {
                    break;
                }

                // dwActualBytesProcessed keeps its last value between passes, and in count mode it
                // stays 0.
                dwVcardsProcessed += dwActualBytesProcessed;
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Only an exact S_OK counts as success; any other value, positive ones included, is a
        /// failure.
        /// </summary>
        private bool FAILED(int hr)
        {
            return !(hr == Native.S_OK);
        }

        private bool SUCCEEDED(int hr)
        {
            return (hr == Native.S_OK);
        }

        /// <summary>
        /// Builds the Name header from storeVal and handleVal. Example: storeVal "telecom\pb" with
        /// handleVal "0.vcf" gives "telecom/pb/0.vcf", and with an empty handleVal the added slash
        /// is trimmed, giving "telecom/pb". storeVal must be non-empty, because its last character
        /// is read without a length check.
        /// </summary>
        uint NormalizeConfigStrings(PBAP_PULLPHONEBOOKCFG config, ref string target) {

            uint hr = (uint)Native.S_OK;
            
            target = config.storeVal;
            target = target.Replace("\\", "/");

            if (target[target.Length-1] != '/')
            {
                target += "/";
            }

            string handleVal = config.handleVal;
            // Rejects a handle that contains a backslash directly followed by a slash. Other
            // slashes in the handle pass through unchanged.
            if (handleVal.IndexOf("\\/") != -1)
            {
                hr = (uint)Native.E_INVALIDARG;
                return hr;
            }


            target += handleVal;

            char[] charsToTrim = { '/' , '\\'};
            // Trims slashes and backslashes from both ends only, so separators inside the path
            // stay.
            target = target.Trim(charsToTrim);
            
            return hr;
        }


        /// <summary>
        /// Returns the HRESULT of GetLastResponseCode; the response code itself is not used.
        /// Headers are read one at a time until Next fails, and when several application-parameter
        /// headers are present the count from the last one is kept.
        /// </summary>
        int CheckObexResponse(IStream readStream, out int VcardCount)
        {
            int hr = Native.S_OK;
            VcardCount = -1;

            IHeaderEnum pHeaderEnum;

            byte bRespCode = 0;
            // Casting the COM stream object to IObexResponse and later to IHeaderEnum queries that
            // same object for each interface.
            IObexResponse pResponse = (IObexResponse)readStream;
            hr = pResponse.GetLastResponseCode(out bRespCode);
            FAILED(hr);

            pHeaderEnum = (IHeaderEnum)readStream;
            pHeaderEnum.Reset();

            IntPtr pHeader;
            int cEntries = 0;
            while (SUCCEEDED(pHeaderEnum.Next(1, out pHeader, out cEntries)))
            {               
                OBEX_HEADER OH = new OBEX_HEADER();
                // pHeader points at a native OBEX_HEADER. The application-parameter bytes are
                // copied out of pbaData before AppParam parses them.
                OH = (OBEX_HEADER)Marshal.PtrToStructure(pHeader, OH.GetType());
                if (cEntries == 1 && OH.bId == Native.OBEX_HEADER_APP_PARAMS)
                {
                    uint dwLength = OH.value.ba.dwSize;
                    byte[] pAppParams = new byte[dwLength];
                    Marshal.Copy(OH.value.ba.pbaData,pAppParams,0,(int)dwLength);
                    // dwLength is cast to ushort, and AppParam parses no more than that many
                    // bytes.
                    AppParam AppParams = new AppParam(pAppParams, (ushort)dwLength);
                    VcardCount = AppParams.getCount();
                }
            }

            return hr;
        }
    }
}
