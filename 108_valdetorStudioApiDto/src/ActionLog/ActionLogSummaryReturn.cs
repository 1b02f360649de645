using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.ActionLog
{
    /// <summary>
    /// Summary statistics for action log entries.
    /// </summary>
    /// <remarks>
    /// Created: 2026-01-15
    /// Purpose: Represents aggregate summary of action log entries for dashboard display.
    /// </remarks>
    public record ActionLogSummaryReturn
    {
        /// <summary>
        /// Total number of log entries matching the filter criteria.
        /// </summary>
        [JsonPropertyName("totalCount")]
        public int TotalCount { get; set; }

        /// <summary>
        /// Number of successful actions.
        /// </summary>
        [JsonPropertyName("successCount")]
        public int SuccessCount { get; set; }

        /// <summary>
        /// Number of failed actions.
        /// </summary>
        [JsonPropertyName("errorCount")]
        public int ErrorCount { get; set; }

        /// <summary>
        /// Number of cancelled actions.
        /// </summary>
        [JsonPropertyName("cancelledCount")]
        public int CancelledCount { get; set; }

        /// <summary>
        /// Top activities ordered by count descending.
        /// </summary>
        [JsonPropertyName("topActivities")]
        public required List<ActivityCount> TopActivities { get; set; }

        /// <summary>
        /// Count by entity type.
        /// </summary>
        [JsonPropertyName("countByEntityType")]
        public required Dictionary<string, int> CountByEntityType { get; set; }

        /// <summary>
        /// Count by source.
        /// </summary>
        [JsonPropertyName("countBySource")]
        public required Dictionary<string, int> CountBySource { get; set; }

        /// <summary>
        /// Count by application layer.
        /// </summary>
        [JsonPropertyName("countByApplicationLayer")]
        public required Dictionary<string, int> CountByApplicationLayer { get; set; }
    }

    /// <summary>
    /// Count of activities for grouping display.
    /// </summary>
    public record ActivityCount
    {
        /// <summary>
        /// Activity name.
        /// </summary>
        [JsonPropertyName("activityName")]
        public required string ActivityName { get; set; }

        /// <summary>
        /// Number of entries for this activity.
        /// </summary>
        [JsonPropertyName("count")]
        public int Count { get; set; }
    }
}
