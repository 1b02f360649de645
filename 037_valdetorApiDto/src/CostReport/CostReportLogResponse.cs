/*
 * Lists past weekly cost-report sends, each entry holding its week start, send time, recipients
 * and status.
 */
using System;
using System.Collections.Generic;

namespace valdetor.Api.Dto.CostReport
{
    public sealed class CostReportLogResponse
    {
        public List<CostReportLogEntry> Entries { get; set; } = new List<CostReportLogEntry>();
    }

    public sealed class CostReportLogEntry
    {
        public DateOnly WeekStart { get; set; }

        public DateTime SentAt { get; set; }

        /// <summary>
        /// A single nullable string, not a list as in the run response.
        /// </summary>
        public string? Recipients { get; set; }

        public string Status { get; set; } = string.Empty;
    }
}
