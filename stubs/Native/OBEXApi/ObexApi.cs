// Stand-in for the native OBEXApi.dll: the coclasses CObex, CPropertyBag and CHeaderCollection,
// and the device and stream objects they hand out. Behind them is a phone reached over Bluetooth
// OBEX that serves its phonebook to PBAP pulls. The phone is set by the stand-in device's
// settings: ObexPhoneAddress (its address), ObexPhonebook (the vCard file it serves; a relative
// path is taken from the app's folder) and ObexPasskey (asked for when not empty). Compiled into
// PBAP, whose interfaces it implements.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

[assembly: PhoneStandIn.NativeStandIn("OBEXApi.dll")]

namespace PBAP
{
    /// <summary>
    /// HRESULTs and OBEX codes of the stand-in.
    /// </summary>
    internal static class ObexCodes
    {
        public const int S_FALSE = 1;
        public const int E_NOTIMPL = unchecked((int)0x80004001);
        public const int E_FAIL = unchecked((int)0x80004005);
        public const int E_ABORT = unchecked((int)0x80004004);
        /// <summary>
        /// A connect the phone refused for want of the right passkey: OBEX's Unauthorized, whose
        /// low byte 0x0D the client looks for.
        /// </summary>
        public const int E_UNAUTHORIZED = unchecked((int)0x8600000D);
        public const byte HeaderName = 0x01;
        public const byte HeaderType = 0x42;
        public const byte HeaderTarget = 0x46;
        public const byte HeaderAppParams = 0x4C;
        public const byte ResponseSuccess = 0xA0;
        public const byte ResponseInternalError = 0xD0;

        /// <summary>
        /// Bumped by CancelPendingSocketOperation; a transfer begun before it fails.
        /// </summary>
        public static int CancelGeneration;
    }

    /// <summary>
    /// Named properties, such as the transport, address and service of a device to bind to.
    /// </summary>
    public class CPropertyBag : IPropertyBag
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// In this stub Read always gives E_NOTIMPL, and values written with Write can't be read
        /// back, whereas a COM property bag returns the value stored under the name.
        /// </summary>
        public int Read(string pszPropName, object pVar)
        {
            return ObexCodes.E_NOTIMPL;
        }

        public int Write(string pszPropName, ref object pVar)
        {
            values[pszPropName] = pVar;
            return Native.S_OK;
        }

        internal string Text(string name)
        {
            object value;
            return values.TryGetValue(name, out value) ? Convert.ToString(value) : null;
        }
    }

    /// <summary>
    /// The headers of one OBEX request.
    /// </summary>
    public class CHeaderCollection : IHeaderCollection
    {
        internal readonly Dictionary<byte, byte[]> Headers = new Dictionary<byte, byte[]>();

        int Add(byte id, uint size, byte[] data)
        {
            byte[] value = new byte[Math.Min(size, (uint)data.Length)];
            Array.Copy(data, value, value.Length);
            Headers[id] = value;
            return Native.S_OK;
        }

        internal string Text(byte id)
        {
            byte[] value;
            return Headers.TryGetValue(id, out value) ? Encoding.UTF8.GetString(value).TrimEnd('\0') : null;
        }

        public int AddName(string pszName)
        {
            return Add(ObexCodes.HeaderName, uint.MaxValue, Encoding.UTF8.GetBytes(pszName ?? ""));
        }

        public int AddType(uint ulSize, byte[] pData)
        {
            return Add(ObexCodes.HeaderType, ulSize, pData);
        }

        public int AddTarget(uint ulSize, byte[] pData)
        {
            return Add(ObexCodes.HeaderTarget, ulSize, pData);
        }

        public int AddAppParams(uint ulSize, byte[] pData)
        {
            return Add(ObexCodes.HeaderAppParams, ulSize, pData);
        }

        public int RemoveAll()
        {
            Headers.Clear();
            return Native.S_OK;
        }

        /// <summary>
        /// In this stub each member from here to the class end gives E_NOTIMPL and leaves Headers
        /// untouched, whereas the OBEX API's header collection adds, removes and enumerates these
        /// headers.
        /// </summary>
        public int AddByteArray(byte Id, uint ulSize, byte pData) { return ObexCodes.E_NOTIMPL; }
        public int AddLong(byte Id, uint ulData) { return ObexCodes.E_NOTIMPL; }
        public int AddByte(byte Id, byte pData) { return ObexCodes.E_NOTIMPL; }
        public int AddUnicodeString(byte Id, string pszData) { return ObexCodes.E_NOTIMPL; }
        public int Remove(byte Id) { return ObexCodes.E_NOTIMPL; }
        public int AddCount(uint ulCount) { return ObexCodes.E_NOTIMPL; }
        public int AddLength(uint ulLength) { return ObexCodes.E_NOTIMPL; }
        public int AddTimeOld(uint ulTime) { return ObexCodes.E_NOTIMPL; }
        public int AddTime(FILETIME pFiletime) { return ObexCodes.E_NOTIMPL; }
        public int AddDescription(string pszDescription) { return ObexCodes.E_NOTIMPL; }
        public int AddHTTP(uint ulSize, byte pData) { return ObexCodes.E_NOTIMPL; }
        public int AddBody(uint ulSize, byte pData) { return ObexCodes.E_NOTIMPL; }
        public int AddEndOfBody(uint ulSize, byte pData) { return ObexCodes.E_NOTIMPL; }
        public int AddWho(uint ulSize, byte pData) { return ObexCodes.E_NOTIMPL; }
        public int AddConnectionId(uint ulConnectionId) { return ObexCodes.E_NOTIMPL; }
        public int AddObjectClass(uint ulSize, byte pData) { return ObexCodes.E_NOTIMPL; }
        public int EnumHeaders(IHeaderEnum pHeaderEnum) { return ObexCodes.E_NOTIMPL; }
        public int InsertHeader(OBEX_HEADER pHeader) { return ObexCodes.E_NOTIMPL; }
        public int InsertHeaderEnd(OBEX_HEADER pHeader) { return ObexCodes.E_NOTIMPL; }
    }

    /// <summary>
    /// The OBEX layer: binds to the phone that the property bag names.
    /// </summary>
    public class CObex : IObex
    {
        public int Initialize()
        {
            return Native.S_OK;
        }

        public int Shutdown()
        {
            return Native.S_OK;
        }

        /// <summary>
        /// Binds over the Bluetooth transport to the phone at the bag's address, for PBAP only.
        /// </summary>
        public int BindToDevice(IPropertyBag pPropertyBag, out IObexDevice ppDevice)
        {
            ppDevice = null;
            CPropertyBag bag = pPropertyBag as CPropertyBag;
            // In this stub binding succeeds only for the Bluetooth transport, the PBAP service and
            // the configured phone address, compared without case; anything else gives E_FAIL,
            // whereas the OBEX API binds to the device and service the bag names.
            if (bag == null ||
                !SameGuid(bag.Text(Native.szTransport), Native.BluetoothTransport_UUID) ||
                !SameGuid(bag.Text(Native.szRequestedServiceUUID), Native.PhoneBookAccessProfile_UUID) ||
                !string.Equals(bag.Text(Native.szAddress), PhoneStandIn.Device.Get("ObexPhoneAddress"), StringComparison.OrdinalIgnoreCase))
            {
                return ObexCodes.E_FAIL;
            }
            ppDevice = new ObexPhone();
            return Native.S_OK;
        }

        static bool SameGuid(string a, string b)
        {
            Guid ga, gb;
            return Guid.TryParse(a, out ga) && Guid.TryParse(b, out gb) && ga == gb;
        }

        /// <summary>
        /// Fails every transfer that is under way.
        /// </summary>
        public int CancelPendingSocketOperation()
        {
            Interlocked.Increment(ref ObexCodes.CancelGeneration);
            return Native.S_OK;
        }

        /// <summary>
        /// In this stub EnumDevices, EnumTransports, RegisterService, StartDeviceEnum and
        /// StopDeviceEnum give E_NOTIMPL, whereas the OBEX API enumerates devices and transports
        /// and registers services; here a phone is reached only through BindToDevice with a known
        /// address.
        /// </summary>
        public int EnumDevices(out IDeviceEnum ppDeviceEnum, ref Guid uuidTransport)
        {
            ppDeviceEnum = null;
            return ObexCodes.E_NOTIMPL;
        }

        public int EnumTransports(out IPropertyBagEnum ppTransportEnum)
        {
            ppTransportEnum = null;
            return ObexCodes.E_NOTIMPL;
        }

        public int RegisterService(IPropertyBag pPropertyBag, out IObexService ppService)
        {
            ppService = null;
            return ObexCodes.E_NOTIMPL;
        }

        public int StartDeviceEnum() { return ObexCodes.E_NOTIMPL; }
        public int StopDeviceEnum() { return ObexCodes.E_NOTIMPL; }
    }

    /// <summary>
    /// The phone at the other end: connects to the PBAP target, asks for its passkey, and serves
    /// telecom/pb.vcf from its phonebook file.
    /// </summary>
    internal class ObexPhone : IObexDevice
    {
        static readonly byte[] PbapTarget = { 0x79, 0x61, 0x35, 0xF0, 0xf0, 0xc5, 0x11, 0xd8, 0x09, 0x66, 0x08, 0x00, 0x20, 0x0c, 0x9a, 0x66 };
        string password;
        bool connected;

        public int Connect(string pszPassword, uint dwCapability, IHeaderCollection headerCollection)
        {
            CHeaderCollection headers = headerCollection as CHeaderCollection;
            byte[] target;
            if (headers == null || !headers.Headers.TryGetValue(ObexCodes.HeaderTarget, out target) || Convert.ToBase64String(target) != Convert.ToBase64String(PbapTarget))
            {
                return ObexCodes.E_FAIL;
            }
            string passkey = PhoneStandIn.Device.Get("ObexPasskey");
            if (!string.IsNullOrEmpty(passkey) && (pszPassword ?? password) != passkey)
            {
                return ObexCodes.E_UNAUTHORIZED;
            }
            connected = true;
            return Native.S_OK;
        }

        public int SetPassword(string pszPassword)
        {
            password = pszPassword;
            return Native.S_OK;
        }

        public int Disconnect(IHeaderCollection pHeaders)
        {
            connected = false;
            return Native.S_OK;
        }

        public int Abort(IHeaderCollection pHeaders)
        {
            return Native.S_OK;
        }

        /// <summary>
        /// A pull of telecom/pb.vcf: the cards from ListStartOffset, at most MaxListCount of
        /// them; with MaxListCount 0 no cards, only the PhonebookSize parameter.
        /// </summary>
        public int Get(IHeaderCollection pHeaders, out IStream ppStream)
        {
            ppStream = null;
            CHeaderCollection headers = pHeaders as CHeaderCollection;
            if (!connected || headers == null || headers.Text(ObexCodes.HeaderName) != "telecom/pb.vcf" || headers.Text(ObexCodes.HeaderType) != "x-bt/phonebook")
            {
                return ObexCodes.E_FAIL;
            }
            int max = 0xFFFF, offset = 0;
            byte[] parameters;
            // In this stub only MaxListCount and ListStartOffset are read, and one whose length
            // isn't 2 sets -1; Format, Filter and the other parameters are ignored, so cards are
            // served exactly as the file holds them, whereas a PBAP server applies the requested
            // filter and vCard format.
            if (headers.Headers.TryGetValue(ObexCodes.HeaderAppParams, out parameters))
            {
                for (int i = 0; i + 1 < parameters.Length; i += 2 + parameters[i + 1])
                {
                    int value = parameters[i + 1] == 2 ? (parameters[i + 2] << 8) + parameters[i + 3] : -1;
                    if (parameters[i] == (byte)AppParamType.AppParamMaxListCount)
                    {
                        max = value;
                    }
                    else if (parameters[i] == (byte)AppParamType.AppParamListStartOffset)
                    {
                        offset = value;
                    }
                }
            }
            List<string> cards = Phonebook();
            if (max == 0)
            {
                byte[] size = { (byte)AppParamType.AppParamPhonebookSize, 2, (byte)(cards.Count >> 8), (byte)cards.Count };
                ppStream = new ObexStream(new byte[0], size);
            }
            else
            {
                StringBuilder body = new StringBuilder();
                for (int i = offset; i < cards.Count && i < offset + max; i++)
                {
                    body.Append(cards[i]);
                }
                ppStream = new ObexStream(Encoding.UTF8.GetBytes(body.ToString()), null);
            }
            return Native.S_OK;
        }

        /// <summary>
        /// The cards of the phonebook file, each from BEGIN:VCARD to END:VCARD with its CRLF.
        /// </summary>
        static List<string> Phonebook()
        {
            List<string> cards = new List<string>();
            string file = PhoneStandIn.Device.Get("ObexPhonebook");
            if (string.IsNullOrEmpty(file))
            {
                return cards;
            }
            string text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, file), Encoding.UTF8);
            const string end = "END:VCARD\r\n";
            for (int start = text.IndexOf("BEGIN:VCARD"); start >= 0; start = text.IndexOf("BEGIN:VCARD", start))
            {
                int stop = text.IndexOf(end, start);
                if (stop < 0)
                {
                    break;
                }
                cards.Add(text.Substring(start, stop + end.Length - start));
                start = stop + end.Length;
            }
            return cards;
        }

        /// <summary>
        /// In this stub Put, SetPath, EnumProperties and BindToStorage give E_NOTIMPL, whereas the
        /// OBEX API carries these operations to the device.
        /// </summary>
        public int Put(IHeaderCollection pHeaders, IStream ppStream) { return ObexCodes.E_NOTIMPL; }
        public int SetPath(string pszName, uint dwFlags, IHeaderCollection pHeaders) { return ObexCodes.E_NOTIMPL; }
        public int EnumProperties(Guid riid, ref IntPtr ppv) { return ObexCodes.E_NOTIMPL; }
        public int BindToStorage(uint dwCapability, ref IntPtr ppStorage) { return ObexCodes.E_NOTIMPL; }
    }

    /// <summary>
    /// The response to a Get: its body, read in chunks, then its final headers.
    /// </summary>
    internal class ObexStream : IStream, IObexResponse, IHeaderEnum
    {
        readonly byte[] body;
        readonly int generation = ObexCodes.CancelGeneration;
        readonly List<IntPtr> allocated = new List<IntPtr>();
        readonly List<IntPtr> headers = new List<IntPtr>();
        int position;
        int nextHeader;

        internal ObexStream(byte[] body, byte[] appParams)
        {
            this.body = body;
            if (appParams != null)
            {
                IntPtr data = Allocate(appParams.Length);
                System.Runtime.InteropServices.Marshal.Copy(appParams, 0, data, appParams.Length);
                OBEX_HEADER header = new OBEX_HEADER { bId = ObexCodes.HeaderAppParams };
                header.value.ba.dwSize = (uint)appParams.Length;
                header.value.ba.pbaData = data;
                IntPtr pointer = Allocate(System.Runtime.InteropServices.Marshal.SizeOf(typeof(OBEX_HEADER)));
                System.Runtime.InteropServices.Marshal.StructureToPtr(header, pointer, false);
                headers.Add(pointer);
            }
        }

        ~ObexStream()
        {
            allocated.ForEach(System.Runtime.InteropServices.Marshal.FreeHGlobal);
        }

        IntPtr Allocate(int size)
        {
            IntPtr pointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
            allocated.Add(pointer);
            return pointer;
        }

        bool Cancelled
        {
            get { return generation != ObexCodes.CancelGeneration; }
        }

        /// <summary>
        /// S_OK with the next bytes of the body; S_FALSE with none once it has all been read;
        /// E_ABORT once the transfer was cancelled.
        /// </summary>
        public int Read(byte[] pv, int cb, out uint pcbRead)
        {
            pcbRead = 0;
            if (Cancelled)
            {
                return ObexCodes.E_ABORT;
            }
            int count = Math.Min(cb, body.Length - position);
            if (count <= 0)
            {
                return ObexCodes.S_FALSE;
            }
            Array.Copy(body, position, pv, 0, count);
            position += count;
            pcbRead = (uint)count;
            return Native.S_OK;
        }

        public int GetLastResponseCode(out byte responseCode)
        {
            responseCode = Cancelled ? ObexCodes.ResponseInternalError : ObexCodes.ResponseSuccess;
            return Native.S_OK;
        }

        public int Next(uint celt, out IntPtr rgelt, out int pceltFetched)
        {
            rgelt = IntPtr.Zero;
            pceltFetched = 0;
            if (Cancelled || nextHeader >= headers.Count)
            {
                return ObexCodes.S_FALSE;
            }
            rgelt = headers[nextHeader++];
            pceltFetched = 1;
            return Native.S_OK;
        }

        public void Reset()
        {
            nextHeader = 0;
        }

        public int Skip(int celt) { return ObexCodes.E_NOTIMPL; }
        public int Clone(out IHeaderEnum ppenum) { ppenum = null; return ObexCodes.E_NOTIMPL; }
        public int Write(IntPtr pv, uint cb, out uint pcbWritten) { pcbWritten = 0; return ObexCodes.E_NOTIMPL; }
        public int WriteAll(char cOpCode, IntPtr pv, uint cb, out uint pcbWritten) { pcbWritten = 0; return ObexCodes.E_NOTIMPL; }
        public int Seek(ulong dlibMove, int dwOrigin, out ulong plibNewPosition) { plibNewPosition = 0; return ObexCodes.E_NOTIMPL; }
        public int SetSize(ulong libNewSize) { return ObexCodes.E_NOTIMPL; }
        public int CopyTo(IStream pstm, ulong cb, out ulong pcbRead, out ulong pcbWritten) { pcbRead = pcbWritten = 0; return ObexCodes.E_NOTIMPL; }
        public int Commit(int grfCommitFlags) { return ObexCodes.E_NOTIMPL; }
        public int Revert() { return ObexCodes.E_NOTIMPL; }
        public int LockRegion(ulong libOffset, ulong cb, int dwLockType) { return ObexCodes.E_NOTIMPL; }
        public int UnlockRegion(ulong libOffset, ulong cb, int dwLockType) { return ObexCodes.E_NOTIMPL; }
        public int Stat(nint pstatstg, int grfStatFlag) { return ObexCodes.E_NOTIMPL; }
        public int Clone(out IStream ppstm) { ppstm = null; return ObexCodes.E_NOTIMPL; }
    }
}
