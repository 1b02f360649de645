using System.Text.Json.Serialization;
using System.Collections.Generic;

namespace valdetor.Studio.Api.Dto.EventLog;

// ============================================================================
// Return types for GetDirectlyFollows
// ============================================================================

/// <summary>
/// Result of the get_directly_follows tool
/// </summary>
public record DirectlyFollowsReturn
{
    /// <summary>
    /// Total number of edges found
    /// </summary>
    [JsonPropertyName("totalEdges")]
    public int TotalEdges { get; set; }

    /// <summary>
    /// List of activity-to-activity transitions
    /// </summary>
    [JsonPropertyName("edges")]
    public List<EdgeInfo> Edges { get; set; }

    /// <summary>
    /// Default constructor
    /// </summary>
    public DirectlyFollowsReturn()
    {
        // Starts as an empty list so the JSON carries "edges": [] rather than null, and callers
        // can add to it without a null check. TotalEdges is a separate field and is never derived
        // from this list's count.
        Edges = new List<EdgeInfo>();
    }
}

/// <summary>
/// Information about an edge (transition) between activities
/// </summary>
public record EdgeInfo
{
    /// <summary>
    /// Source activity name
    /// </summary>
    [JsonPropertyName("fromActivity")]
    public string FromActivity { get; set; }

    /// <summary>
    /// Target activity name
    /// </summary>
    [JsonPropertyName("toActivity")]
    public string ToActivity { get; set; }

    /// <summary>
    /// Number of times this transition occurs
    /// </summary>
    [JsonPropertyName("count")]
    public int Count { get; set; }

    /// <summary>
    /// Percentage of occurrences from the source activity to this target
    /// </summary>
    [JsonPropertyName("percentage")]
    public double Percentage { get; set; }

    /// <summary>
    /// Average duration of this transition (if available)
    /// </summary>
    [JsonPropertyName("averageDuration")]
    public string? AverageDuration { get; set; }

    /// <summary>
    /// Median duration of this transition (if available)
    /// </summary>
    [JsonPropertyName("medianDuration")]
    public string? MedianDuration { get; set; }

    /// <summary>
    /// Default constructor
    /// </summary>
    public EdgeInfo()
    {
        // Non-nullable strings start empty so the serializer writes "" instead of null, while the
        // duration fields stay null when not set.
        FromActivity = string.Empty;
        ToActivity = string.Empty;
    }
}
