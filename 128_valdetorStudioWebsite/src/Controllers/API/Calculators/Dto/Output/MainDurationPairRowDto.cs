namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output;

/// <summary>
/// One (from, to) activity-transition row in <see cref="MainDurationPairsOutputDto"/>.
/// Duration fields carry display strings.
/// </summary>
public sealed class MainDurationPairRowDto
{
    /// <summary>
    /// Number of cases that traversed this specific (from, to) activity transition.
    /// </summary>
    public long CaseCount { get; init; }

    /// <summary>
    /// Display string for the mean transition duration.
    /// </summary>
    public string? MeanDuration { get; init; }

    /// <summary>
    /// Display string for the median transition duration.
    /// </summary>
    public string? MedianDuration { get; init; }

    /// <summary>
    /// Display string for the 95th-percentile transition duration.
    /// </summary>
    public string? P95Duration { get; init; }

    /// <summary>
    /// Source activity on the transition.
    /// </summary>
    public string ActivityFrom { get; init; } = string.Empty;

    /// <summary>
    /// Destination activity on the transition.
    /// </summary>
    public string ActivityTo { get; init; } = string.Empty;
}
