using valdetor.Engine.Helpers;
using System.Linq;

namespace valdetor.Engine.TranformData
{
    /// <summary>
    /// All members are plain strings with no validation. ActivityTime and StartTime are kept as
    /// text here.
    /// </summary>
    public class EventLogInfo
    {
        public string CaseId { get; set; }

        public string ActivityName { get; set; }

        public string ActivityTime { get; set; }

        public string Resource { get; set; }

        public string StartTime { get; set; }

        /// <summary>
        /// Set the culture info to use for converting data
        /// when geting Values from a column
        /// </summary>
        public string CurlureInfo { get; set; }
    }

}
