namespace InAppAnalytics
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class PersistentAnalyticsData
    {

        /// <summary>
        /// These defaults apply only when the object is built through this constructor;
        /// DataContract deserialization does not run constructors, so loaded values come from the
        /// stored data alone.
        /// </summary>
        public PersistentAnalyticsData()
        {
            this.FilesInCache           = 0;
            this.LoggingEnabled         = true;
            this.MaxBundlesInCache      = 20;
            // Starts false so the first session of a fresh install is still allowed its one CDB
            // request.
            this.CDBRequestMade         = false;
            // Null means no backend has been set yet, so anything building request addresses has
            // to handle a missing value.
            this.BackendUri             = null;
            // An empty string rather than null, so the language can be sent without a null check.
            this.AppLang                = "";
            // Both shutdown flags start off, so tracking stays active until one of them is set and
            // saved.
            this.CloseSessionWithOptOut = false;
            this.IsKillSwitchOn         = false;
        }

        // Language to pass with each event as c_lang. The ISO639-1 two letter code of the language.
        [DataMember]
        public string AppLang { get; set; }

        // Version of the application.
        [DataMember]
        public string AssemblyVersion { get; set; }

        /*
         * Device identification
         */
        [DataMember]
        public string DeviceModel { get; set; }

        [DataMember]
        public string DeviceId { get; set; }

        /**
         * Platform specific stuff that will also be passed along in upload data.
         */
        [DataMember]
        public string PlatformVersion { get; set; }

        [DataMember]
        public string PlatformName { get; set; }

        /**
         * Backend to connect to.
         */
        [DataMember]
        public Uri BackendUri { get; set; }

        /**
         * Specifies when the last request has been made to fetch the current CDB.
         */
        [DataMember]
        public DateTime LastCDBRequestTime { get; set; }

        /**
         * Expiration of the cached CDB.
         */
        [DataMember]
        public DateTime CDBExprirationTime { get; set; }

        /*
         * If true, logging is enabled otherwise disabled. True by default.
         */
        [DataMember]
        public bool LoggingEnabled { get; set; }

        /**
         * Number of files in cache.
         */
        [DataMember]
        public int FilesInCache { get; set; }

        /**
        * Maximum number of data bundles to store in cache. Default is 20.
        */
        [DataMember]
        public int MaxBundlesInCache { get; set; }

        /**
        * Internal flag to ensure, that only one cdb file per session is requested.
        */
        [DataMember]
        public bool CDBRequestMade { get; set; }

        /**
         * Flag for when the session should be terminated with an opt-out event.
         */
        [DataMember]
        public bool CloseSessionWithOptOut { get; set; }

        /**
         * Internal flag to globally disable the analytics SDK.
         */
        [DataMember]
        public bool IsKillSwitchOn { get; set; }
    }
}
