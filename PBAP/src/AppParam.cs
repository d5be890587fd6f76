/*
 * Builds and parses OBEX application-parameter blocks, written as a run of tag, length and value
 * triples with big-endian values. The no-argument constructor starts an empty block. The Add
 * overloads append to it, and buffer() and size() then give the bytes to send. The two-argument
 * constructor walks a received block and keeps only the phonebook-size value, which getCount()
 * returns. mSize is the write position when building and the input length when parsing.
 */
namespace PBAP
{
    public class AppParam
    {
        const uint kAppParamBufferSize = 200u;
        const int KAppParamCount = 10;

        ushort mSize;
        byte[] mBuffer = new byte[kAppParamBufferSize];
        /// <summary>
        /// Expected value length for each tag, indexed by the tag's numeric value. readParam
        /// rejects any parameter whose length byte differs from its entry.
        /// </summary>
        public byte[] krgAppParamLength = new byte[KAppParamCount];
        /// <summary>
        /// Stays -1 until a phonebook-size parameter is parsed, and callers treat -1 as no count
        /// found.
        /// </summary>
        int mVcardCount = -1;

        public AppParam()
        {
            initSizes();
            mSize = 0;
        }

        /// <summary>
        /// Parsing stops at the first tag that is out of range, has the wrong length or runs past
        /// size, so parameters after it are ignored.
        /// </summary>
        public AppParam(byte[] data, ushort size)
        {
            initSizes();
            int index = 0;
            mSize = size;
            do
            {
                index = readParam(data, index);
            }
            while (index != -1 && index < mSize);
        }

        public void initSizes()
        {
            krgAppParamLength[0] = 0;
            krgAppParamLength[1] = 1;
            krgAppParamLength[2] = 255;
            krgAppParamLength[3] = 1;
            krgAppParamLength[4] = 2;
            krgAppParamLength[5] = 2;
            krgAppParamLength[6] = 8;
            krgAppParamLength[7] = 1;
            krgAppParamLength[8] = 2;
            krgAppParamLength[9] = 1;
        }

        public int getCount()
        {
            return mVcardCount;
        }

        int readParam(byte[] data, int index)
        {
            AppParamType tag = (AppParamType)data[index];
            if ((int)tag > 0 && (int)tag < KAppParamCount)
            {
                byte length = krgAppParamLength[(int)tag];
                // Example: at index 4, a tag with table length 2 needs bytes 4 to 7, so size must
                // be at least 8.
                if (index + length + 2 > mSize)
                {
                    return -1;
                }

                if (length != data[index + 1])
                {
                    return -1;
                }

                if (tag == AppParamType.AppParamPhonebookSize)
                {
                    // Big-endian 16-bit count: value bytes 0x01, 0x2C give 300.
                    mVcardCount = (data[index + 2] << 8) + data[index + 3];
                }

                return index + length + 2;
            }

            return -1;
        }

        public int Add(AppParamType tag, byte value)
        {
            // Each Add returns 0, so the FAILED checks that callers place around it never fire.
            mBuffer[mSize++] = (byte)tag;
            mBuffer[mSize++] = 1;
            mBuffer[mSize++] = value;
            return 0;
        }

        public int Add(AppParamType tag, ushort value)
        {
            // Example: the value 0x1234 is written as tag, 2, 0x12, 0x34.
            mBuffer[mSize++] = (byte)tag;
            mBuffer[mSize++] = 2;
            mBuffer[mSize++] = (byte)((value & 0xFF00) >> 8);
            mBuffer[mSize++] = (byte)(value & 0xFF);
            return 0;
        }

        public int Add(AppParamType tag, ulong value)
        {
            mBuffer[mSize++] = (byte)tag;
            mBuffer[mSize++] = 8;
            mBuffer[mSize++] = (byte)((value & 0xFF00000000000000UL) >> 56);
            mBuffer[mSize++] = (byte)((value & 0x00FF000000000000UL) >> 48);
            mBuffer[mSize++] = (byte)((value & 0x0000FF0000000000UL) >> 40);
            mBuffer[mSize++] = (byte)((value & 0x000000FF00000000UL) >> 32);
            mBuffer[mSize++] = (byte)((value & 0x00000000FF000000UL) >> 24);
            mBuffer[mSize++] = (byte)((value & 0x0000000000FF0000UL) >> 16);
            mBuffer[mSize++] = (byte)((value & 0x000000000000FF00UL) >> 8);
            mBuffer[mSize++] = (byte)(value & 0x00000000000000FFUL);
            return 0;
        }

        /// <summary>
        /// Returns the whole fixed 200-byte array, of which only the first size() bytes are the
        /// block.
        /// </summary>
        public byte[] buffer()
        {
            return mBuffer;
        }

        public uint size()
        {
            return mSize;
        }
    }
}
