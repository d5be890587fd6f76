/*
 * Copies a phone's phonebook into the contacts. The connection is set up on a worker task while
 * this thread watches for a passkey pop-up and answers it from the console. The phonebook is then
 * pulled twice: first with max 0, which under PBAP asks only for the size, reported through
 * mPbapVcardCountFound, and then with a large max, collecting each vCard the parser reports. The
 * collected cards are then imported, and the program waits on an event for the import to complete
 * before it disconnects. The same BackgroundWorker goes to each call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using PBAP;
using PhoneStandIn;

namespace PBAPExample
{
    /// <summary>
    /// Plays an app that copies a phone's phonebook over PBAP into the contacts.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            new Application();
            string address = args.Length > 0 ? args[0] : "00:11:22:AA:BB:CC";
            ClientApi client = new ClientApi(false);
            BackgroundWorker worker = new BackgroundWorker { WorkerSupportsCancellation = true };
            // The || short-circuits, so SetParameters runs only after a successful Initialize, and
            // anything but S_OK ends the run.
            if (!client.Initialize() || client.SetParameters(Native.BluetoothTransport_UUID, address, Native.PhoneBookAccessProfile_UUID) != Native.S_OK)
            {
                Console.WriteLine("OBEX not available");
                return;
            }

            ErrorStatus status = ErrorStatus.Success;
            // Runs on a task so that this thread stays free to answer the pairing pop-up; status
            // is written through the captured variable.
            Task<bool> connecting = Task.Run(() => client.SetupConnection(out status, worker));
            while (!connecting.Wait(100))
            {
                // While a pop-up is open, a typed passkey goes into TextBox#1 and is confirmed
                // with Button#1, and an empty line taps Button#2 to cancel.
                if (Popup.Open.Count > 0)
                {
                    Console.Write(Screen.Describe());
                    Console.WriteLine("Passkey (empty line to cancel):");
                    string passkey = Console.ReadLine();
                    if (string.IsNullOrEmpty(passkey))
                    {
                        Screen.Tap("Button#2");
                    }
                    else
                    {
                        Screen.Type("TextBox#1", passkey);
                        Screen.Tap("Button#1");
                    }
                }
            }
            // Read only after the task has finished, so status already holds what SetupConnection
            // reported.
            if (!connecting.Result)
            {
                Console.WriteLine("Connection failed: " + status);
                return;
            }
            Console.WriteLine("Connected to " + address);

            PBAP_PULLPHONEBOOKCFG config = new PBAP_PULLPHONEBOOKCFG { storeVal = "telecom", handleVal = "pb.vcf", max = 0 };
            client.mPbapVcardCountFound += count => Console.WriteLine("Phonebook size: " + count);
            Console.WriteLine("Size pull: " + client.PullPhoneBook(config, new PbapDataParser(), worker));

            List<string> cards = new List<string>();
            PbapDataParser parser = new PbapDataParser();
            parser.VCardFound += card =>
            {
                cards.Add(card);
                // Each card is pre-parsed as it arrives, with FieldOf as the callback for its
                // fields.
                VcardPreParser preParser = new VcardPreParser(FieldOf);
                preParser.PreParseVcard(card);
            };
            // Raises the list limit from 0 (size only) to 0xFFFF so that this pull returns the
            // cards themselves.
            config.max = 0xFFFF;
            Console.WriteLine("Pull: " + client.PullPhoneBook(config, parser, worker));

            // The event carries the completion of the import to this thread; done.Wait has no
            // timeout.
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                // Made and started on the UI thread, which its progress is reported back to.
                VCardImporter importer = Screen.Run(() => new VCardImporter());
                importer.VCardImportUpdate += progress => Console.WriteLine("Imported " + progress + " of " + cards.Count);
                importer.VCardImportComplete += complete =>
                {
                    Console.WriteLine("Import complete: " + complete + ", contacts: " + ContactImporter.Contacts.Count);
                    done.Set();
                };
                Screen.Run(() => importer.StartVCardImporting(cards.ToArray()));
                done.Wait();
            }
            Console.WriteLine("Disconnect: " + client.Disconnect());
        }

        /// <summary>
        /// Prints the card's formatted name as the pre-parser passes it.
        /// </summary>
        static string FieldOf(string field, string tag)
        {
            // The field begins with its tag, so cutting tag.Length characters leaves the value;
            // for example, tag "FN:" and field "FN:Example Name" print "Example Name".
            if (tag.StartsWith("FN"))
            {
                Console.WriteLine("Card: " + field.Substring(tag.Length));
            }
            // Returns the field unchanged, so printing does not alter what the pre-parser keeps.
            return field;
        }
    }
}
