/*
 * Implements IHeaderCollection for emulator runs, with every method doing nothing and returning 0.
 * PrepareObexGetHeaders uses it when mEmulator is set. Every FAILED check there then passes, so
 * the request is built and Success returned without a device. Nothing added is stored, and
 * EnumHeaders leaves the enumerator it is given untouched, so no header data exists to read back.
 */
namespace PBAP
{
    public class MockHeaderCollection : IHeaderCollection
    {
        public int AddByteArray(byte Id, uint ulSize, byte pData) { return 0; }
        public int AddLong(byte Id, uint ulData) { return 0; }
        public int AddByte(byte Id, byte pData) { return 0; }
        public int AddUnicodeString(byte Id, string pszData) { return 0; }
        public int Remove(byte Id) { return 0; }
        public int RemoveAll() { return 0; }
        public int AddCount(uint ulCount) { return 0; }
        public int AddName(string pszName) { return 0; }
        public int AddType(uint ulSize, byte[] pData) { return 0; }
        public int AddLength(uint ulLength) { return 0; }
        public int AddTimeOld(uint ulTime) { return 0; }
        public int AddTime(FILETIME pFiletime) { return 0; }
        public int AddDescription(string pszDescription) { return 0; }
        public int AddTarget(uint ulSize, byte[] pData) { return 0; }
        public int AddHTTP(uint ulSize, byte pData) { return 0; }
        public int AddBody(uint ulSize, byte pData) { return 0; }
        public int AddEndOfBody(uint ulSize, byte pData) { return 0; }
        public int AddWho(uint ulSize, byte pData) { return 0; }
        public int AddConnectionId(uint ulConnectionId) { return 0; }
        public int AddAppParams(uint ulSize, byte[] pData) { return 0; }
        public int AddObjectClass(uint ulSize, byte pData) { return 0; }
        public int EnumHeaders(IHeaderEnum pHeaderEnum) { return 0; }
        public int InsertHeader(OBEX_HEADER pHeader) { return 0; }
        public int InsertHeaderEnd(OBEX_HEADER pHeader) { return 0; }
    }
}
