/*
 * Records the date range, server name, optional variant and file counts of a generated error log,
 * with per-source counts kept in a dictionary.
 */
using System;
using System.Collections.Generic;

namespace valdetor.Studio.Api.Dto.ErrorLogs
{
    /// <summary>
    /// Metadata stored in the staging folder for caching
    /// </summary>
    public class ErrorLogMetadata
    {
        public DateTime GeneratedAt { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public string ServerName { get; set; }
        public string? Variant { get; set; }
        public int FileLogCount { get; set; }
        /// <summary>
        /// Starts as an empty dictionary rather than null, so callers can add counts without
        /// creating it first.
        /// </summary>
        public Dictionary<string, int> FileCountsBySource { get; set; } = new Dictionary<string, int>();
    }
}
