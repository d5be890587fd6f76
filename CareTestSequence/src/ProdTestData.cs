using System.Collections.Generic;

namespace CareTestSequence
{
    /// <summary>
    /// The data of a test-sequence run.
    /// </summary>
    public static class ProdTestData
    {
        /// <summary>
        /// The results the running test page has gathered; the pages clear it for a clean start.
        /// </summary>
        public static int nTestResults;

        /// <summary>
        /// Pass or Fail for each test id that has been run.
        /// </summary>
        public static readonly Dictionary<string, string> Results = new Dictionary<string, string>();
    }
}
