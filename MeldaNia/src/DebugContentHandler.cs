using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;

namespace MeldaNia
{
    /// <summary>Provides debug logging to a file on the devie and debug text forwarding to a debug console.</summary>
    public class DebugContentHandler : COM.IComDebugContentHandler
    {
        /// <summary>Event on live debug text change.</summary>
        public event EventHandler LiveDebugTextChanged;
        /// <summary>The live debug text.</summary>
        private string liveDebugText;
        /// <summary>Reference to COM debug entity.</summary>
        private COM.IComDebug comDebug;
        /// <summary>The logfile stream writer.</summary>
        StreamWriter logfileStreamWriter = null;
        /// <summary>Stream to logfile.</summary>
        IsolatedStorageFileStream logfileStream = null;
        /// <summary>The current logfile name with date and time prefix.</summary>
        private string logfilename;
        /// <summary>The isolated logfile storage.</summary>
        IsolatedStorageFile logfile = null;

        /// <summary>Gets or sets a value indicating whether file logging is enabled.</summary>
        public bool FileLoggingEnabled { get; set; }
        /// <summary>Gets or sets the live debug text.</summary>
        /// <value>The live debug text.</value>
        public string LiveDebugText
        {
            get
            {
                return liveDebugText;
            }
            set
            {
                liveDebugText = value;
                OnLiveDebugTextChanged();
            }
        }

        /// <summary>Default constructor.</summary>
        public DebugContentHandler()
        {
            // Setup forwarding of debug text.
            if (!System.ComponentModel.DesignerProperties.IsInDesignTool)
            {
            // Once registered, native messages also reach this object through ForwardText.
            this.comDebug = (COM.IComDebug)COMFactory.CreateInstance(COMFactory.ComClassIds.ComDebug);
            comDebug.RegisterComDebugContentHandler(this);
            }

            // Setup log file
            try
            {
                logfile = IsolatedStorageFile.GetUserStoreForApplication();
                // Each handler writes a new file named by local creation time to the second.
                logfilename = DateTime.Now.ToString("yyyy-MM-dd-HHmmss") + "_nma.log";
                logfileStream = logfile.CreateFile(logfilename);
                logfileStreamWriter = new StreamWriter(logfileStream);
                // Each line reaches storage at once, so nothing is lost if the writer is never
                // closed.
                logfileStreamWriter.AutoFlush = true;
            }
            catch (IsolatedStorageException)
            {
                LiveDebugText = "log init error";
                // With the stream left null, LogToFile skips every later write, so file logging
                // stays off for this handler.
                if (logfileStream != null)
                {
                    logfileStream.Close();
                    logfileStream.Dispose();
                    logfileStream = null;
                }
                if (logfileStreamWriter != null)
                {
                    logfileStreamWriter.Close();
                    logfileStreamWriter.Dispose();
                    logfileStreamWriter = null;
                }
            }
        }
        
        /// <summary>Forwards debug text for logging/displaying.</summary>
        /// <param name="debugLevel">Level of message.</param>
        /// <param name="componentId">Component the message is issued by.</param>
        /// <param name="text">The message text.</param>
        /// <returns>Always 0.</returns>
        public int ForwardText(int debugLevel, int componentId, string text)
        {
            // Live text is shown and also written to the file below; exceptions from
            // LiveDebugTextChanged handlers are swallowed.
            if ((Debug.Level)debugLevel == Debug.Level.Live)
            {
                try
                {
                    LiveDebugText = text;
                }
                catch (Exception)
                {
                }
            }

            LogToFile((Debug.Level)debugLevel, componentId, text);

            // The COM interface expects an int result.
            return 0;
        }

        /// <summary>Log to log file.</summary>
        /// <param name="debugLevel">The debug level.</param>
        /// <param name="componentId">The component id.</param>
        /// <param name="text">The text.</param>
        private void LogToFile(Debug.Level debugLevel, int componentId, string text)
        {
            string timestamp;
            DateTime curTime = DateTime.Now;
            // A resulting tag looks like "[14:03:07.1234 Warning 10003] " with four fractional
            // second digits.
            timestamp = curTime.ToString("HH:mm:ss.ffff");
            
            string level = debugLevel.ToString();
            string tag = "[" + timestamp + " " + level + " " + componentId + "] ";
            string text2log = tag + text;

            // FileLoggingEnabled is checked on every call, so logging can be toggled at runtime
            // while the file stays open.
            if (logfileStream != null && logfileStream.CanWrite == true)
            {
                if (FileLoggingEnabled)
                {
                    try
                    {
                        logfileStreamWriter.WriteLine(text2log);
                    }
                    catch (IsolatedStorageException)
                    {
                        LiveDebugText = "error writing to log";
                        if (logfileStreamWriter != null)
                        {
                            logfileStreamWriter.Close();
                            logfileStreamWriter.Dispose();
                            logfileStreamWriter = null;
                        }
                        // After a failed write the stream is nulled, and the check above skips all
                        // later lines.
                        logfileStream.Close();
                        logfileStream.Dispose();
                        logfileStream = null;
                    }
                }
            }
        }

        /// <summary>Raises the <see cref="LiveDebugTextChanged"/> event.</summary>
        private void OnLiveDebugTextChanged()
        {
            if (LiveDebugTextChanged != null)
            {
                LiveDebugTextChanged(this, new EventArgs());
            }
        }
    }
}
