using System;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.EventLog;

// ============================================================================
// Return types for GetEventLogSummary
// ============================================================================

/// <summary>
/// Result of the get_event_log_summary tool
/// </summary>
public record EventLogSummaryReturn
{
    /// <summary>
    /// The name of the process/event log
    /// </summary>
    [JsonPropertyName("processName")]
    public string? ProcessName { get; set; }

    /// <summary>
    /// The display name of the process/event log
    /// </summary>
    [JsonPropertyName("processDisplayName")]
    public string? ProcessDisplayName { get; set; }

    /// <summary>
    /// Total number of cases in the event log
    /// </summary>
    [JsonPropertyName("caseCount")]
    public int CaseCount { get; set; }

    /// <summary>
    /// Total number of events in the event log
    /// </summary>
    [JsonPropertyName("eventCount")]
    public int EventCount { get; set; }

    /// <summary>
    /// Number of unique activities in the event log
    /// </summary>
    [JsonPropertyName("activityCount")]
    public int ActivityCount { get; set; }

    /// <summary>
    /// Number of unique variants (distinct process paths)
    /// </summary>
    [JsonPropertyName("variantCount")]
    public int VariantCount { get; set; }

    /// <summary>
    /// Mean case duration across all cases
    /// </summary>
    [JsonPropertyName("caseDurationMean")]
    public string? CaseDurationMean { get; set; }

    /// <summary>
    /// Standard deviation of case duration
    /// </summary>
    [JsonPropertyName("caseDurationStdev")]
    public string? CaseDurationStdev { get; set; }

    /// <summary>
    /// Maximum case duration
    /// </summary>
    [JsonPropertyName("caseDurationMax")]
    public string? CaseDurationMax { get; set; }

    /// <summary>
    /// Time range of events in the log
    /// </summary>
    [JsonPropertyName("timeRange")]
    public TimeRangeInfo? TimeRange { get; set; }

    /// <summary>
    /// Timezone setting for event timestamps
    /// </summary>
    [JsonPropertyName("timezone")]
    public string? Timezone { get; set; }

    /// <summary>
    /// The base currency of the event log
    /// </summary>
    [JsonPropertyName("baseCurrency")]
    public string? BaseCurrency { get; set; }

    /// <summary>
    /// The time of the last successful data extraction
    /// </summary>
    [JsonPropertyName("dataExtractionLastSuccess")]
    public DateTime? DataExtractionLastSuccess { get; set; }

}

/// <summary>
/// Time range information for events
/// </summary>
public record TimeRangeInfo
{
    /// <summary>
    /// Earliest event timestamp
    /// </summary>
    [JsonPropertyName("start")]
    public DateTime? Start { get; set; }

    /// <summary>
    /// Latest event timestamp
    /// </summary>
    [JsonPropertyName("end")]
    public DateTime? End { get; set; }
}
