using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.EventLog;

/// <summary>
/// The activities of an event log with their frequencies.
/// </summary>
public record ActivityListReturn
{
    [JsonPropertyName("totalActivities")]
    public int TotalActivities { get; set; }

    [JsonPropertyName("activities")]
    public List<ActivityInfo> Activities { get; set; } = new();
}

/// <summary>
/// One activity: its events' count and share, and the settings kept for it (cost, time, colour, expected order).
/// </summary>
public record ActivityInfo
{
    [JsonPropertyName("activityName")]
    public string ActivityName { get; set; } = string.Empty;

    [JsonPropertyName("displayName")]
    public string? DisplayName { get; set; }

    [JsonPropertyName("frequency")]
    public int Frequency { get; set; }

    [JsonPropertyName("frequencyPercentage")]
    public double FrequencyPercentage { get; set; }

    [JsonPropertyName("casesWithActivity")]
    public int CasesWithActivity { get; set; }

    [JsonPropertyName("casesWithActivityPercentage")]
    public double CasesWithActivityPercentage { get; set; }

    [JsonPropertyName("estimatedCost")]
    public double? EstimatedCost { get; set; }

    [JsonPropertyName("estimatedTime")]
    public string? EstimatedTime { get; set; }

    [JsonPropertyName("color")]
    public string? Color { get; set; }

    [JsonPropertyName("expectedOrder")]
    public int? ExpectedOrder { get; set; }

    [JsonPropertyName("isDerived")]
    public bool IsDerived { get; set; }

    [JsonPropertyName("conformanceIssueSeverity")]
    public string? ConformanceIssueSeverity { get; set; }
}
