/*
 * Gives the app static logging calls that do nothing until init has run once. init builds the
 * single private instance, and its constructor creates the shared DebugContentHandler with the
 * file-logging choice. Each log call sends the level and component to the handler as plain
 * integers.
 */
namespace MeldaNia
{
    public class Debug
    {
        /// <summary>
        /// Level values 0 to 3 are cast to int in Log, and the handler casts them back. Live is the
        /// level the handler also shows as live text.
        /// </summary>
        public enum Level { Info = 0, Warning, Error , Live };
        public enum Component
        {
            /// <summary>
            /// These numeric ids are what the handler writes into each log line's tag, in place of
            /// the names.
            /// </summary>
            Positioning = 10000,
            MapControl = 10001,
            Router = 10002,
            Connection = 10003,
            VoiceList = 10004,
            Finder = 10005,
            ChinaSecurityModule = 10006
        };

        private static Debug instance;
        private static DebugContentHandler debugContentHandler;

        public static void Info(Debug.Component id, string text)
        {
            if (instance != null)
                instance.Log(Level.Info, id, text);
        }

        public static void Warning(Debug.Component id, string text)
        {
            if (instance != null)
                instance.Log(Level.Warning, id, text);
        }

        public static void Error(Debug.Component id, string text)
        {
            if (instance != null)
                instance.Log(Level.Error, id, text);
        }

        public static void Live(Debug.Component id, string text)
        {
            if (instance != null)
                instance.Log(Level.Live, id, text);
        }

        private void Log(Debug.Level level, Debug.Component id, string text)
        {
            debugContentHandler.ForwardText((int)level, (int)id, text);
        }

        /// <summary>
        /// Only the first call takes effect; a later call with a different fileLogging value is
        /// ignored.
        /// </summary>
        public static void init(bool fileLogging)
        {
            if (instance == null)
            {
                instance = new Debug(fileLogging);
            }
        }

        private Debug(bool fileLogging)
        {
            debugContentHandler = new DebugContentHandler();
            debugContentHandler.FileLoggingEnabled = fileLogging;
        }

        /// <summary>
        /// Returns null until init has been called.
        /// </summary>
        public static DebugContentHandler Handler
        {
            get
            {
                return debugContentHandler;
            }
        }
    }
}
