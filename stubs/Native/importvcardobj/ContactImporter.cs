// Stand-in for the native importvcardobj.dll: the coclass ContactImporter, a contact store that
// keeps each vCard imported into it. Compiled into PBAP, whose interface it implements.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

[assembly: PhoneStandIn.NativeStandIn("importvcardobj.dll")]

namespace PBAP
{
    /// <summary>
    /// Imports UTF-8 vCards into the phone's contacts.
    /// </summary>
    public class ContactImporter : IImportVCard
    {
        /// <summary>
        /// The phone's contacts: every card imported, in order.
        /// </summary>
        public static readonly List<string> Contacts = new List<string>();

        /// <summary>
        /// Keeps one card; anything that is not a whole vCard is refused with E_INVALIDARG.
        /// </summary>
        public uint ImportOne(uint cbVCard, ref byte pVCard)
        {
            string card = Encoding.UTF8.GetString(MemoryMarshal.CreateReadOnlySpan(ref pVCard, (int)cbVCard));
            if (!card.StartsWith("BEGIN:VCARD") || !card.TrimEnd().EndsWith("END:VCARD"))
            {
                throw new COMException("Not a vCard", unchecked((int)0x80070057));
            }
            lock (Contacts)
            {
                Contacts.Add(card);
            }
            return 0;
        }
    }
}
