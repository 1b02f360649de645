namespace valdetor.Studio.Shared.Services.SubProcessDetection;

/// <summary>What a finding suggests: the kind of split, the axis it splits on and the cohorts it would give.</summary>
public record SuggestedAction
{
    public required SuggestedActionKind Kind { get; init; }

    public string Axis { get; init; }

    public IReadOnlyList<CohortPreview> Cohorts { get; init; } = Array.Empty<CohortPreview>();
}

/// <summary>One cohort of a suggested split, with the filter that selects its cases.</summary>
public record CohortPreview
{
    public required string Name { get; init; }

    public int CaseCount { get; init; }

    /// <summary>The cohort's share of the cases as a fraction (0..1).</summary>
    public double CaseSharePercent { get; init; }

    public double? MedianDurationSeconds { get; init; }

    public IReadOnlyList<string> TopActivities { get; init; } = Array.Empty<string>();

    public string FilterOperatorName { get; init; }

    public string FilterConfiguration { get; init; }
}
