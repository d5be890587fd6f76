/*
 * Emulator importer that takes 50 ms per vCard and always returns 0.
 */
using System.Threading;

namespace PBAP
{
    public class MockContactImporter : IImportVCard
    {
        public uint ImportOne(uint cbVCard, ref byte pVCard)
        {
            Thread.Sleep(50);
            return 0;
        }
    }
}
