namespace InAppAnalytics
{
    using System.Collections.Generic;
    using System.Net;

    /**
     * Class representing an http request with all metadata needed to process it later
     * when the running request has finished.
     */
    internal class AnalyticsRequest
    {
        /// <summary>
        /// Both arguments are stored as given, so the caller keeps sharing the same list and
        /// request; eventDataFiles may be null for requests that are not queued event posts.
        /// </summary>
        public AnalyticsRequest(List<string> eventDataFiles, HttpWebRequest request)
        {
            this.EventDataFiles = eventDataFiles;
            this.Request = request;
        }

        // The http request to process.
        public HttpWebRequest Request { get; set; }

        // List of files contributing to the post. Only set for queued event data post requests.
        public List<string> EventDataFiles { get; set; }
    }
}
