/*
 * Imports vCard strings into the phone's contacts on a BackgroundWorker, handing each card as
 * UTF-8 bytes to an IImportVCard. That is the registered native importer on a device and
 * MockContactImporter in the emulator. StartVCardImporting starts a run, or queues the cards while
 * one is running. Each card raises VCardImportUpdate with a running count, and the end of a run
 * raises VCardImportComplete before queued cards start. ImportVCard pre-parses each card and falls
 * back to the unmodified text when pre-parsing, or importing the modified text, throws.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Microsoft.Phone.InteropServices;
using Microsoft.Phone.Info;
using System.Linq;
using Microsoft.Phone.Controls;


namespace PBAP
{
    public class VCardImporter
    {
        public delegate void VcardImportProgressHandler(double progress);
        
        public event VcardImportProgressHandler VCardImportUpdate;
        
        public delegate void VcardImportCompleteHandler(Boolean complete);
       
        public event VcardImportCompleteHandler VCardImportComplete;

        BackgroundWorker vCardImportWorker;

        string[] vCards;
        /// <summary>
        /// Cards received while a run is busy, joined in arrival order and started as one run when
        /// the current run completes.
        /// </summary>
        string[] waitingVCards;
        /// <summary>
        /// Set when any card in the run fails; skipped cards do not set it.
        /// </summary>
        bool importFailed;
        /// <summary>
        /// Count of cards reported so far in the current run, not a fraction. It is reset when a
        /// run starts.
        /// </summary>
        double progress;
        IImportVCard importVCard;
        bool mRegistered;
        public enum ImportStatus { ok, fail, skipped };

        VcardPreParser parser = new VcardPreParser();

        public VCardImporter()
        {
            vCardImportWorker = new BackgroundWorker();
            vCardImportWorker.WorkerReportsProgress = true;
            vCardImportWorker.DoWork += new DoWorkEventHandler(doVCardImports);
            vCardImportWorker.ProgressChanged += new ProgressChangedEventHandler(doVCardImportsProgressChanged);
            vCardImportWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(doVCardImportsCompleted);

            // The emulator uses the mock importer, so no COM registration is attempted there.
            if (Microsoft.Devices.Environment.DeviceType == Microsoft.Devices.DeviceType.Emulator)
            {
                importVCard = new MockContactImporter();
            }
            else
            {
                RegisterComDll();
                importVCard = (IImportVCard)new ContactImporter();
            }
        }

        public void StartVCardImporting(string[] receivedVCards)
        {
            // A call made while an import is running waits, with any other such call, until that
            // run completes, and is imported in a run of its own.
            if (vCardImportWorker.IsBusy != true) {   
                progress = 0;
                importFailed = false;
                vCards = receivedVCards;
                vCardImportWorker.RunWorkerAsync(); 
            }
            else
            {
                waitingVCards = waitingVCards == null ? receivedVCards : waitingVCards.Concat(receivedVCards).ToArray();
            }
        }

        /// <summary>
        /// Registers once per instance. mRegistered is set whatever HRESULT comes back, so a failed
        /// registration is not retried.
        /// </summary>
        public void RegisterComDll()
        {
            if (!mRegistered)
            {
                Guid guid = new Guid("004233B3-E229-42A6-B9F1-1E9B1BE72445");
                uint hresult = ComBridge.RegisterComDll("importvcardobj.dll", guid);
                mRegistered = true;
            }
        }

        /// <summary>
        /// Runs on the worker thread. Cancellation is checked only before the first card. Once the
        /// loop starts every card is attempted, and a failure marks the run without stopping it.
        /// </summary>
        void doVCardImports(object sender, DoWorkEventArgs e)
        {
                BackgroundWorker worker = sender as BackgroundWorker;
                
                RegisterComDll();

                if (worker.CancellationPending == true)
                {
                    e.Cancel = true;
                    return;
                }

                for (int i = 0; i < vCards.Count(); i++)
                {
                    if (ImportVCard(vCards[i]) == ImportStatus.fail)
                    {
                        importFailed = true;
                    }
                    // The index is passed as the percentage argument, but the progress handler
                    // ignores it and counts calls instead.
                    worker.ReportProgress(i);
                }
        }
        
        void doVCardImportsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (VCardImportComplete != null)
            {
                // True only when the run was not cancelled and no card returned fail.
                VCardImportComplete(e.Cancelled == false && !importFailed);
            }
            if (waitingVCards != null)
            {
                string[] waiting = waitingVCards;
                waitingVCards = null;
                // waitingVCards is cleared before the restart, so cards that arrive during the new
                // run queue afresh.
                StartVCardImporting(waiting);
            }
        }

        void doVCardImportsProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progress += 1;
            // After n reported cards the value passed is n.
            VCardImportUpdate(progress);
        }

        public ImportStatus ImportVCard(string vCardString) 
        {
            ImportStatus status = ImportStatus.fail;
            
            System.Text.Encoder enc = System.Text.Encoding.UTF8.GetEncoder();
            // Four bytes per UTF-16 character of the input string is enough for its UTF-8 form.
            int bufferSize = vCardString.Length * 4;
            byte[] bufferData = new byte[bufferSize];

            string originalString = vCardString;
            try
            {
                // The pre-parser may rewrite the card; if it throws, the original text is imported
                // instead.
                vCardString = parser.PreParseAndDumpVcardToDebugOutput(vCardString);
            }
            catch (Exception e)
            {
                vCardString = originalString;
            }
            

            // The number of bytes written is the length handed to the importer.
            uint cchEncoded = (uint)enc.GetBytes(vCardString.ToArray(), 0, vCardString.Length, bufferData, 0, false);
            if (cchEncoded != 0 && cchEncoded <= bufferSize)
            {
                try
                {
                    // A card that IsEmptyMyCard accepts is not imported and returns skipped, which
                    // does not mark the run failed.
                    bool isEmpty = parser.IsEmptyMyCard(vCardString);
                    if (!isEmpty)
                    {
                        // Passing the first element by ref gives the native importer the start of
                        // the byte buffer, and cchEncoded says how many bytes are valid.
                        importVCard.ImportOne(cchEncoded, ref bufferData[0]);
                        status = ImportStatus.ok;
                    }
                    else
                    {
                        status = ImportStatus.skipped;
                    }
                }
                catch (Exception e)
                {
                    // The retry with the original text happens only when the pre-parser reports it
                    // changed the card. Otherwise, or if the retry also throws, the status stays
                    // fail. The buffer is reused, and cchEncoded bounds the bytes read from it.
                    if (parser.isModified())
                    {
                        cchEncoded = (uint)enc.GetBytes(originalString.ToArray(), 0, originalString.Length, bufferData, 0, false);
                        try
                        {
                            importVCard.ImportOne(cchEncoded, ref bufferData[0]);
                            
                            status = ImportStatus.ok;
                        }
                        catch (Exception e1)
                        {
                            
                        }
                    }
                }
            }
            
            return status;
        }
    }
}
