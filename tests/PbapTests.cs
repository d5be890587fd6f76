/*
 * Tests the PBAP phonebook client against the device configured through Device.Set. ClientApi
 * connects, answering any passkey pop-up through Screen, and pulls vCards that PbapDataParser
 * splits into cards, VcardPreParser rewrites and VCardImporter stores in ContactImporter.Contacts.
 * The constructor points the device at data/phonebook.vcf with an empty passkey, and Dispose sets
 * phonebook.vcf and an empty passkey again, so per-fact changes end with the fact. The last facts
 * check app parameter encoding and the parsers on their own, without a connection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls.Primitives;
using PBAP;
using PhoneStandIn;
using Xunit;

namespace Tests
{
    public class PbapTests : PhoneTest, IDisposable
    {
        const string Address = "00:11:22:AA:BB:CC";
        /// <summary>
        /// One worker per test class instance, with cancellation enabled, is handed to every
        /// PullPhoneBook and ParseOutVcards call.
        /// </summary>
        readonly BackgroundWorker worker = new BackgroundWorker { WorkerSupportsCancellation = true };

        public PbapTests()
        {
            // Each fact starts with the phonebook file under data and no passkey. The passkey
            // facts set their own passkey before connecting.
            Device.Set("ObexPhonebook", Path.Combine("data", "phonebook.vcf"));
            Device.Set("ObexPasskey", "");
        }

        public void Dispose()
        {
            Device.Set("ObexPhonebook", "phonebook.vcf");
            Device.Set("ObexPasskey", "");
        }

        /// <summary>
        /// Connects; where the pop-up asks for a passkey, the user types this one (null cancels).
        /// </summary>
        static ErrorStatus Connect(ClientApi client, string typed, string address = Address)
        {
            // Initialize must succeed, and the Bluetooth transport and PBAP profile UUIDs are set
            // for the address before connecting.
            Assert.True(client.Initialize());
            Assert.Equal(Native.S_OK, client.SetParameters(Native.BluetoothTransport_UUID, address, Native.PhoneBookAccessProfile_UUID));
            ErrorStatus status = ErrorStatus.GeneralFailure;
            // SetupConnection runs on a task because it can block on the passkey pop-up. This
            // thread polls every 50 ms and answers any open pop-up, either tapping Cancel or
            // typing into TextBox#1 and tapping Continue.
            Task<bool> connecting = Task.Run(() => client.SetupConnection(out status, null));
            while (!connecting.Wait(50))
            {
                if (Popup.Open.Count > 0)
                {
                    if (typed == null)
                    {
                        Screen.Tap("Cancel");
                    }
                    else
                    {
                        Screen.Type("TextBox#1", typed);
                        Screen.Tap("Continue");
                    }
                }
            }
            // The returned bool must agree with status: true exactly when status is Success.
            Assert.Equal(connecting.Result, status == ErrorStatus.Success);
            return status;
        }

        /// <summary>
        /// Targets telecom\ and pb.vcf. The count fact uses max 0 and reads the size through
        /// mPbapVcardCountFound, while full pulls use 0xFFFF (65535).
        /// </summary>
        static PBAP_PULLPHONEBOOKCFG Config(ushort max)
        {
            return new PBAP_PULLPHONEBOOKCFG { storeVal = "telecom\\", handleVal = "pb.vcf", max = max };
        }

        List<string> PullCards(ClientApi client, out ErrorStatus status)
        {
            List<string> cards = new List<string>();
            PbapDataParser parser = new PbapDataParser();
            // Each complete card the parser finds is appended in order; status comes from the pull
            // itself.
            parser.VCardFound += cards.Add;
            status = client.PullPhoneBook(Config(0xFFFF), parser, worker);
            return cards;
        }

        [Fact]
        public void ConnectAsksForPasskeyThroughPinCodeQuery()
        {
            // The device requires 4321 and the user types the same, so the connection succeeds and
            // the client keeps the passcode in ObexPasscode.
            Device.Set("ObexPasskey", "4321");
            ClientApi client = new ClientApi(false);
            Assert.Equal(ErrorStatus.Success, Connect(client, "4321"));
            Assert.Equal("4321", client.ObexPasscode);
        }

        [Fact]
        public void CountPullGivesPhonebookSize()
        {
            ClientApi client = new ClientApi(false);
            // No passkey is configured here, so null for typed would only matter if a pop-up
            // appeared.
            Connect(client, null);
            int count = -1;
            client.mPbapVcardCountFound += n => count = n;
            Assert.Equal(ErrorStatus.Success, client.PullPhoneBook(Config(0), new PbapDataParser(), worker));
            Assert.Equal(3, count);
        }

        [Fact]
        public void PullSplitsCardsAndPreParsesThem()
        {
            ClientApi client = new ClientApi(false);
            Connect(client, null);
            ErrorStatus status;
            List<string> cards = PullCards(client, out status);
            Assert.Equal(ErrorStatus.Success, status);
            Assert.Equal(3, cards.Count);
            // Every card keeps its BEGIN line with CRLF, and the non-ASCII characters in the
            // second card survive the pull.
            Assert.All(cards, c => Assert.StartsWith("BEGIN:VCARD\r\n", c));
            Assert.Contains("Jörg Mäkelä", cards[1]);

            // Pre-parsing the second card keeps its mobile number marked TEL;CELL and leaves
            // another number as plain TEL.
            string parsed = new VcardPreParser().PreParseVcard(cards[1]);
            Assert.Contains("TEL;CELL:+358409876543\r\n", parsed);
            Assert.Contains("TEL:+358501112222\r\n", parsed);
        }

        [Fact]
        public void ImportedCardsReachContacts()
        {
            ClientApi client = new ClientApi(false);
            Connect(client, null);
            ErrorStatus status;
            string[] cards = PullCards(client, out status).ToArray();
            int before = ContactImporter.Contacts.Count;
            List<double> progress = new List<double>();
            bool completed = false;
            // Completion is awaited through a reset event with a 10 s limit; the handler records
            // the result before setting it.
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                VCardImporter importer = Screen.Run(() => new VCardImporter());
                importer.VCardImportUpdate += progress.Add;
                importer.VCardImportComplete += complete =>
                {
                    completed = complete;
                    done.Set();
                };
                Screen.Run(() => importer.StartVCardImporting(cards));
                Assert.True(done.Wait(10000));
            }
            Assert.True(completed);
            // Progress reports the running count of imported cards, 1.0 to 3.0. Contacts grow by
            // three, and the first new contact comes from the first card.
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, progress);
            Assert.Equal(3, ContactImporter.Contacts.Count - before);
            Assert.Contains("FN:Aino Virtanen", ContactImporter.Contacts[before]);
        }

        [Fact]
        public void ImportStartedDuringAnotherFollowsIt()
        {
            // Three minimal vCard 2.1 cards named One, Two and Three.
            string[] cards = new[] { "One", "Two", "Three" }.Select(n => "BEGIN:VCARD\r\nVERSION:2.1\r\nFN:" + n + "\r\nEND:VCARD\r\n").ToArray();
            int before = ContactImporter.Contacts.Count;
            List<double> progress = new List<double>();
            using (CountdownEvent done = new CountdownEvent(2))
            {
                VCardImporter importer = Screen.Run(() => new VCardImporter());
                importer.VCardImportUpdate += progress.Add;
                importer.VCardImportComplete += complete => done.Signal();
                // The second import starts in the same UI callback while the first is running and
                // follows it. Progress counts 1 and 2 for the first batch, then restarts at 1, and
                // contacts appear in call order.
                Screen.Run(() =>
                {
                    importer.StartVCardImporting(cards.Take(2).ToArray());
                    importer.StartVCardImporting(cards.Skip(2).ToArray());
                });
                Assert.True(done.Wait(10000));
            }
            Assert.Equal(new[] { 1.0, 2.0, 1.0 }, progress);
            // Splitting on CRLF puts the FN line at index 2, and Substring(3) drops the FN:
            // prefix.
            Assert.Equal(new[] { "One", "Two", "Three" }, ContactImporter.Contacts.Skip(before).Select(c => c.Split("\r\n")[2].Substring(3)));
        }

        [Fact]
        public void EmulatorConnectsAndPullsNoData()
        {
            // The Native flag is reset before building the client with true. It connects and
            // disconnects with S_OK, but a pull yields no cards and GeneralFailure.
            Native.IsInitialized = false;
            ClientApi client = new ClientApi(true);
            ErrorStatus status;
            Assert.True(client.Initialize());
            Assert.True(client.SetupConnection(out status, null));
            Assert.Empty(PullCards(client, out status));
            Assert.Equal(ErrorStatus.GeneralFailure, status);
            Assert.Equal(Native.S_OK, client.Disconnect());
        }

        [Fact]
        public void DisconnectEndsTheSession()
        {
            ClientApi client = new ClientApi(false);
            Connect(client, null);
            // After Disconnect a pull finds no session, giving no cards and GeneralFailure.
            Assert.Equal(Native.S_OK, client.Disconnect());
            ErrorStatus status;
            Assert.Empty(PullCards(client, out status));
            Assert.Equal(ErrorStatus.GeneralFailure, status);
        }

        [Fact]
        public void CancelStopsTheTransfer()
        {
            StringBuilder book = new StringBuilder();
            // 200 cards, each with a seven-digit zero-padded number, so the transfer spans many
            // cards.
            for (int i = 0; i < 200; i++)
            {
                book.Append("BEGIN:VCARD\r\nVERSION:2.1\r\nFN:Contact " + i + "\r\nTEL;CELL:+35840" + i.ToString("D7") + "\r\nEND:VCARD\r\n");
            }
            string file = Path.Combine(Path.GetTempPath(), "big-phonebook.vcf");
            File.WriteAllText(file, book.ToString());
            Device.Set("ObexPhonebook", file);

            ClientApi client = new ClientApi(false);
            Connect(client, null);
            List<string> cards = new List<string>();
            PbapDataParser parser = new PbapDataParser();
            parser.VCardFound += card =>
            {
                if (cards.Count == 0)
                {
                    // On the first card a separate ClientApi cancels the pending socket operation.
                    // The pull is expected to stop after at least one card and before all 200.
                    Assert.Equal(Native.S_OK, new ClientApi(false).CancelPendingPbapSocketOperation());
                }
                cards.Add(card);
            };
            client.PullPhoneBook(Config(0xFFFF), parser, worker);
            Assert.InRange(cards.Count, 1, 199);
        }

        [Fact]
        public void UnknownAddressIsRefused()
        {
            // An address the device does not know fails at binding with ObexBindError.
            Assert.Equal(ErrorStatus.ObexBindError, Connect(new ClientApi(false), null, "00:00:00:00:00:01"));
        }

        [Fact]
        public void WrongOrCancelledPasskeyFailsAuthentication()
        {
            Device.Set("ObexPasskey", "4321");
            // A wrong passkey and a cancelled pop-up both give ObexAuthenticationError.
            Assert.Equal(ErrorStatus.ObexAuthenticationError, Connect(new ClientApi(false), "1111"));
            Assert.Equal(ErrorStatus.ObexAuthenticationError, Connect(new ClientApi(false), null));
        }

        [Fact]
        public void AppParamsAreBuiltAndParsedAsTagLengthValue()
        {
            // Each entry is tag, length, then a big-endian value. Format is 7,1,1; max list count
            // is 4,2 with 300 as 0x01 0x2C; filter is 6,8 with bytes 1 to 8. That makes 3 + 4 + 10
            // = 17 bytes.
            AppParam built = new AppParam();
            built.Add(AppParamType.AppParamFormat, (byte)1);
            built.Add(AppParamType.AppParamMaxListCount, (ushort)300);
            built.Add(AppParamType.AppParamFilter, 0x0102030405060708UL);
            Assert.Equal(17u, built.size());
            Assert.Equal(new byte[] { 7, 1, 1, 4, 2, 0x01, 0x2C, 6, 8, 1, 2, 3, 4, 5, 6, 7, 8 }, built.buffer().Take(17));

            // After a format entry, tag 8 with two bytes 0x012C yields 300 from getCount.
            Assert.Equal(300, new AppParam(new byte[] { 7, 1, 0, 8, 2, 0x01, 0x2C }, 7).getCount());
            // Parsing stops at a length that does not fit its tag, and at an unknown tag.
            Assert.Equal(-1, new AppParam(new byte[] { 7, 2, 0, 8, 2, 0x01, 0x2C }, 7).getCount());
            Assert.Equal(-1, new AppParam(new byte[] { 0x20, 1, 0, 8, 2, 0x01, 0x2C }, 7).getCount());
        }

        [Fact]
        public void ParserJoinsCardsAndCharactersSplitAcrossChunks()
        {
            byte[] data = Encoding.UTF8.GetBytes("BEGIN:VCARD\r\nFN:Mäkelä\r\nEND:VCARD\r\nBEGIN:VCARD\r\nFN:Ö\r\nEND:VCARD\r\n");
            List<string> cards = new List<string>();
            PbapDataParser parser = new PbapDataParser();
            parser.VCardFound += cards.Add;
            // The split falls right after the first 0xC3 lead byte, so the first chunk ends
            // mid-character and yields no card. The parser carries the pending bytes into the next
            // call.
            int split = Array.IndexOf(data, (byte)0xC3) + 1;
            parser.ParseOutVcards(data.Take(split).ToArray(), split, worker);
            Assert.Empty(cards);
            parser.ParseOutVcards(data.Skip(split).ToArray(), data.Length - split, worker);
            Assert.Equal(new[] { "BEGIN:VCARD\r\nFN:Mäkelä\r\nEND:VCARD\r\n", "BEGIN:VCARD\r\nFN:Ö\r\nEND:VCARD\r\n" }, cards);
            // Count totals the cards found across both calls.
            Assert.Equal(2u, parser.Count);
        }

        [Fact]
        public void PreParserKeepsOneMobileMarkingAndAddsCharset()
        {
            VcardPreParser parser = new VcardPreParser();
            string card = "BEGIN:VCARD\r\nTEL;TYPE=CELL:1\r\nTEL;cell:2\r\nEND:VCARD";
            // Of the two mobile markings, the first TYPE=CELL is kept and the lowercase cell is
            // stripped, making the second line plain TEL. Every line ends with CRLF, and
            // isModified is true.
            Assert.Equal("BEGIN:VCARD\r\nTEL;TYPE=CELL:1\r\nTEL:2\r\nEND:VCARD\r\n", parser.PreParseVcard(card));
            Assert.True(parser.isModified());
            // A single TEL;CELL stays as it is, gaining only a final CRLF, and isModified is
            // false, so adding that CRLF does not count as a change.
            Assert.Equal("BEGIN:VCARD\r\nTEL;CELL:3\r\n", parser.PreParseVcard("BEGIN:VCARD\r\nTEL;CELL:3"));
            Assert.False(parser.isModified());

            // Another instance's AddEncodingAttributeToVcardTags is passed in as the rewrite step.
            // It adds CHARSET=UTF-8 to N and FN but not to NICKNAME, and an existing CHARSET is
            // not doubled.
            VcardPreParser charset = new VcardPreParser(new VcardPreParser().AddEncodingAttributeToVcardTags);
            Assert.Equal("N;CHARSET=UTF-8:Mäkelä\r\nNICKNAME:x\r\nFN;CHARSET=UTF-8:y\r\n", charset.PreParseVcard("N:Mäkelä\r\nNICKNAME:x\r\nFN;CHARSET=UTF-8:y"));
        }

        [Fact]
        public void EmptyOrBrokenCardsAreNotImported()
        {
            VCardImporter importer = new VCardImporter();
            // A card whose name and number are both empty is reported as skipped, not imported.
            Assert.Equal(VCardImporter.ImportStatus.skipped, importer.ImportVCard("BEGIN:VCARD\r\nVERSION:2.1\r\nN:\r\nTEL:\r\nEND:VCARD"));
        }
    }
}
