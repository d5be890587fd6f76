namespace InAppAnalytics
{

    using System.Collections.Generic;
    using System.Runtime.Serialization;

    // Wrapper for all data that will be serialized to JSON.
    [DataContract]
    public class AnalyticsData
    {
        /// <summary>
        /// Events and CustomAppParameters start as empty collections so callers can add to them
        /// without a null check after plain construction.
        /// </summary>
        public AnalyticsData()
        {
            this.SessionId          = null;
            // A bundle is posted only once this many events have been collected, so 10 events go
            // out as one request rather than ten.
            this.MinimumBundleSize  = 10;
            this.Events             = new List<string>();
            this.CustomAppParameters= new Dictionary<string, string>();
        }

        /// <summary>
        /// Stays null until a session is opened; only members marked DataMember are written to or
        /// read from JSON.
        /// </summary>
        [DataMember]
        public string SessionId { get; set; }

        [DataMember]
        public string AppKey { get; set; }

        [DataMember]
        public string AppVer { get; set; }

        [DataMember]
        public string Header { get; set; }

		[DataMember]
		public string Common { get; set; }

        /// <summary>
        /// This count is serialized separately from Events, so nothing shown keeps it equal to
        /// Events.Count.
        /// </summary>
        [DataMember]
        public int CurrentEventCount { get; set; }

        [DataMember]
        public List<string> Events { get; set; }

        // Minimum number of events to send the events in a bundle with a post request. Default is 10.
        [DataMember]
        public int MinimumBundleSize { get; set; }

        // Last screen seen by the user.
        [DataMember]
        public string LastScreen { get; set; }

        // Optional app/game specific parameters.
        [DataMember]
        public Dictionary<string, string> CustomAppParameters { get; set; }

    }
}
