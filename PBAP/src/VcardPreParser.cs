using System;

namespace PBAP
{
    /// <summary>
    /// Rewrites one vCard line by line, passing each "TAG:value" line through the
    /// VcardPreParseField handlers; per-card state is reset on every PreParseVcard call, so one
    /// instance should handle one card at a time.
    /// </summary>
    public class VcardPreParser
    {
        public delegate string VcardPreParseFieldFunc(string vCardField, string vCardFieldTag);
        public event VcardPreParseFieldFunc VcardPreParseField;

        private const string kMobileString = ";CELL";
        private const string kMobileString2 = ";TYPE=CELL";
        private const string kTelString = "TEL";

        private const string charSetString = ";CHARSET=UTF-8";
        private const string anyCharSetString = ";CHARSET";

        // Samsung B5310 sends the vcard below when claiming/returning all its vcards, which prevents the auto-download feature
        private const string emptyMyCardString = "BEGIN:VCARD\r\nVERSION:2.1\r\nN:\r\nTEL:\r\nEND:VCARD"; 

        /// <summary>
        /// The default constructor installs only the duplicate-mobile cleanup handler; the other
        /// constructor installs only the handler it is given.
        /// </summary>
        public VcardPreParser()
        {
            VcardPreParseField += CheckForMultipleMobileAttributesInPhone;
        }

        public VcardPreParser(VcardPreParseFieldFunc ParseFieldFunc)
        {
            VcardPreParseField += ParseFieldFunc;
        }

        public string PreParseAndDumpVcardToDebugOutput(string vcard)
        {
            return PreParseVcard(vcard);
        }

        public void PrintVcardToDebugOutput(string vcard)
        {
        }

        public void PrintVcardParsingSummaryToDebugOutput()
        {
        }

        /// <summary>
        /// Splits only on CRLF, so a lone LF stays inside a line. Every line, including the last
        /// one, gets CRLF appended, so "A\r\nB" comes back as "A\r\nB\r\n".
        /// </summary>
        public string PreParseVcard(string input)
        {
            string[] lineSeparators = new string[] { "\r\n" };
            string[] vcardTags = input.Split(lineSeparators, StringSplitOptions.None);

            char[] trimnewlines = new char[] { '\n', ' ', '\r', '\t' };

            string vCardString = "";
            // Counts calls over the instance's lifetime; IsEmptyMyCard relies on this being 1 for
            // the first card.
            vcardCount++;

            // Both flags are per card: without this reset a mobile marking seen in an earlier card
            // would strip the first mobile marking of the next one.
            mIsModified = false;
            mMobileInVcard = false; //reset the vcard mobile flag

            foreach (string line in vcardTags)
            {
                // Leading whitespace is trimmed only to find the tag; a line without ':' is copied
                // untrimmed so folded continuation lines keep their indentation.
                string trimmedLine = line.TrimStart(trimnewlines);

                int vCardValueIndex = trimmedLine.IndexOf(':');    //Use the first : as delimiter between tags and field
                
                //handle encoding folded lines
                if (vCardValueIndex == -1) // multiline value
                {
                    vCardString = vCardString + line + lineSeparators[0];
                    continue;
                }

                // The tag includes the ':' itself, so "TEL;CELL:123" gives "TEL;CELL:" and an
                // empty tag like "TEL:" still starts with "TEL".
                string vCardFieldTag = trimmedLine.Substring(0, vCardValueIndex + 1);

                // With several handlers attached, the multicast delegate returns only the last
                // handler's result; each handler receives the trimmed line, not the previous
                // handler's output. Throws if no handler is attached.
                string vCardFieldString = this.VcardPreParseField(trimmedLine, vCardFieldTag);

                vCardString += vCardFieldString;
                vCardString += lineSeparators[0];
            }

            return vCardString;
        }

        /// <summary>
        /// Matches only while exactly one card has been parsed, so the empty own-card is recognised
        /// only as the first card from the device.
        /// </summary>
        public bool IsEmptyMyCard(string vCard)
        {
            if (vcardCount == 1 && vCard.Contains(emptyMyCardString))
            {
                return true;
            }
            return false;
        }

        public bool isModified()
        {
            return mIsModified;
        }

        // Some phones (SE) could have included the mobile attribute twice, to ensure that the mobile indicator remained in some funny test tool.
        // The BT standard specification is ambiguous about this so we delete the second mobile attribute in the tel record.
        public string CheckForMultipleMobileAttributesInPhone(string vCardField, string vCardFieldTag)
        {
            string vCardString = vCardField;

            if (vCardFieldTag.StartsWith(kTelString))
            {
                // Case-insensitive, so ";cell" and ";Cell" count as mobile markings too.
                int mobIndex = vCardFieldTag.IndexOf(kMobileString, StringComparison.CurrentCultureIgnoreCase);
                int kMobileStrLen = kMobileString.Length;

                if (mobIndex == -1)
                {
                    mobIndex = vCardFieldTag.IndexOf(kMobileString2, StringComparison.CurrentCultureIgnoreCase);
                    kMobileStrLen = kMobileString2.Length;
                }

                if (mobIndex != -1)
                {
                    // Only the first mobile-marked TEL line keeps its marking; every later one in
                    // the same card loses one marking, e.g. "TEL;CELL:456" becomes "TEL:456".
                    if (mMobileInVcard == true) // 2 phone marked mobile - remove the second mobile marking
                    {
                        vCardString = vCardString.Remove(mobIndex, kMobileStrLen);
                        mIsModified = true;
                    }
                    else // first mobile phone marking in the vcard - do nothing
                    {
                        mMobileInVcard = true;
                    }
                }
            }

            return vCardString;
        }

        // currently unused function
        public string AddEncodingAttributeToVcardTags(string vCardField, string vCardFieldTag)
        {
            string vCardString = vCardField;

            // For EMAIL, N, FN, ADR, TITLE, AGENT, ORG, and NICKNAME properties, the parsers append the value of CHARSET=UTF-8
            string[] vcardTags = {"N", "EMAIL", "FN", "ADR", "TITLE", "AGENT", "ORG", "NICKNAME"};

            // Order matters: "N" is tested first, so a tag like "NICKNAME" matches "N", fails the
            // ':'/';' check on 'I' and breaks out without being changed.
            foreach (string tag in vcardTags)
            {
                if (vCardFieldTag.StartsWith(tag))
                {
                    // check if we need to take action appending charset attribute
                    if (vCardFieldTag.Length <= tag.Length ||
                        (vCardFieldTag[tag.Length] != ':' && vCardFieldTag[tag.Length] != ';') ||
                        vCardFieldTag.IndexOf(anyCharSetString) != -1)
                    {
                        // this tag has a higher precedence - no need to go through rest of the tags
                        break;
                    }
                    
                    // at this point we know has:
                    // a) tag:value
                    // or
                    // b) tag;attribute:value
                    int index = tag.Length;

                    // 1 adding charset attribute
                    vCardString = vCardString.Insert(index, charSetString);
                    index += charSetString.Length;

                    // there was a match - no need to go through rest of the tags
                    break;
                }
            }

            return vCardString;
        }

        private int vcardCount = 0;
        
        private bool mMobileInVcard = false;
        private bool mIsModified = false;

        private string outputSeparator = "------------------------------------------------------------------------------------------";
    }
}
