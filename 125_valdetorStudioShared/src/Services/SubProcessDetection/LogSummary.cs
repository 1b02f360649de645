namespace valdetor.Studio.Shared.Services.SubProcessDetection;

public record LogSummary
{
    /// <summary>
    /// The three counts must be set in every initializer; unlike the event times, they have no
    /// default.
    /// </summary>
    public required int CaseCount { get; init; }
    public required int EventCount { get; init; }
    public required int DistinctActivityCount { get; init; }
    
    /// <summary>
    /// Earliest event timestamp, or null when not available.
    /// </summary>
    public DateTimeOffset? EarliestEvent { get; init; }
    
    /// <summary>
    /// Latest event timestamp, or null when not available.
    /// </summary>
    public DateTimeOffset? LatestEvent { get; init; }
}
