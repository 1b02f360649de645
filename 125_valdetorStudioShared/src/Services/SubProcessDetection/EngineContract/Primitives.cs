namespace valdetor.Studio.Shared.Services.SubProcessDetection.EngineContract;

/// <summary>Counts and time span of the whole log.</summary>
public record PrimitiveLogSummary
{
    public int CaseCount { get; init; }
    public int EventCount { get; init; }
    public int DistinctActivityCount { get; init; }
    public DateTimeOffset? EarliestEvent { get; init; }
    public DateTimeOffset? LatestEvent { get; init; }
}

/// <summary>One weakly-connected component of the directly-follows graph and the cases in it.</summary>
public record PrimitiveComponentInfo
{
    public int ComponentId { get; init; }
    public int CaseCount { get; init; }
    public double CaseShare { get; init; }
    public IReadOnlyList<string> Activities { get; init; } = Array.Empty<string>();
}

/// <summary>How many cases start with an activity, and their share (0..1).</summary>
public record PrimitiveStartActivityRow
{
    public string Activity { get; init; }
    public int CaseCount { get; init; }
    public double CaseShare { get; init; }
}

/// <summary>Activity-set overlap (Jaccard, 0..1) between the cases of two source systems.</summary>
public record PrimitiveJaccardRow
{
    public string SystemA { get; init; }
    public string SystemB { get; init; }
    public double CaseShareA { get; init; }
    public double CaseShareB { get; init; }
    public double Jaccard { get; init; }
}

/// <summary>Case duration percentiles in seconds.</summary>
public record PrimitiveDurationDistribution
{
    public int CaseCount { get; init; }
    public double P10 { get; init; }
    public double Median { get; init; }
    public double P90 { get; init; }
}

/// <summary>How much knowing a case attribute reduces the variant entropy (0..1).</summary>
public record PrimitiveAttributeScoreRow
{
    public string Attribute { get; init; }
    public int DistinctValues { get; init; }
    public double VariantEntropyReduction { get; init; }
}
