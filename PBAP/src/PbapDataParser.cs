/*
 * Splits decoded UTF-8 text into complete vCards, each running from "BEGIN:VCARD\r\n" through
 * "END:VCARD\r\n", and raises VCardFound for each. The decoder and the carried remainder keep
 * state between calls, so one card may span several chunks. For that, ParseOutVcards must be fed
 * the chunks of a single stream in order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;

namespace PBAP
{
    public class PbapDataParser
    {
        public delegate void VCardFoundHandler(String vCard);
        public event VCardFoundHandler VCardFound;

        uint mVcardCount;
        public uint Count { get { return mVcardCount; } }
        
        /// <summary>
        /// Text after the last complete card, put in front of the next chunk's text.
        /// </summary>
        string mpRemainder = "";
        Decoder mDecoder = Encoding.UTF8.GetDecoder();
        string kmpStartVcard = "BEGIN:VCARD\r\n";
        string kmpEndVcard = "END:VCARD\r\n";

        public uint ParseOutVcards(byte[] pData, int dwDataLength, BackgroundWorker worker)
        {
            // The decoder keeps the bytes of a multibyte character cut at a chunk boundary and
            // completes it with the next chunk.
            char[] chars = new char[mDecoder.GetCharCount(pData, 0, dwDataLength)];
            string s = new string(chars, 0, mDecoder.GetChars(pData, 0, dwDataLength, chars, 0));
            if (mpRemainder.Length > 0)
            {
                s = s.Insert(0, mpRemainder);
                mpRemainder = "";
            }

            // max includes the carried remainder, so the return value counts characters removed
            // from both the remainder and the new text.
            int max = s.Length;

            while (s.Length > 0)
            {
                int endVcardIndex = -1;
                int startVcardIndex = s.IndexOf(kmpStartVcard);
                if (startVcardIndex == -1) break;

                // Find the next END:VCARD (but search after the first BEGIN:VCARD)
                endVcardIndex = s.IndexOf(kmpEndVcard, startVcardIndex + kmpStartVcard.Length);
                if (endVcardIndex == -1) break;
            
                // Text before BEGIN is dropped by the Remove. Example: with s =
                // "xBEGIN:VCARD\r\nN:A\r\nEND:VCARD\r\nBEG", the card starts at index 1 and s
                // becomes "BEG".
                string vcard = s.Substring(startVcardIndex, endVcardIndex - startVcardIndex + kmpEndVcard.Length);
                s = s.Remove(0, endVcardIndex + kmpEndVcard.Length);
                
                // The card is counted and raised only when there is a subscriber; without one it
                // is still removed from s.
                if (VCardFound != null)
                {
                    mVcardCount++;
                    VCardFound(vcard);
                }

                if (worker.CancellationPending)
                {
                    // On cancellation the text not yet split is dropped rather than saved in
                    // mpRemainder.
                    return (uint)(max - s.Length);
                }
            }

            // Whatever follows the last complete card is kept, even text with no BEGIN line, and
            // is put in front of the text on the next call.
            if (s.Length > 0)
            {
                mpRemainder = s;
            }

            return (uint)(max-s.Length);
        }
    }
}
