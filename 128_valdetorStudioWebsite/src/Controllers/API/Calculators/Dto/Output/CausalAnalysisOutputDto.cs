using System;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output;

/// <summary>
/// Output DTO for the CausalAnalysis calculator: the causal drivers found for an outcome.
/// Read off <see cref="Drivers"/> and <see cref="Narratives"/>.
/// </summary>
public sealed class CausalAnalysisOutputDto : CalculatorOutputResponseBase
{
    /// <summary>Case-level outcome name the analysis explained.</summary>
    public string? Outcome { get; init; }

    /// <summary>Cases in the analyzed (possibly sampled) dataset.</summary>
    public long TotalCaseCount { get; init; }

    /// <summary>Analyzed cases that bear the outcome.</summary>
    public long OutcomeCaseCount { get; init; }

    /// <summary>
    /// The case count of the full, unsampled dataset the analysis drew from.
    /// </summary>
    public long OriginalCaseCount { get; init; }

    /// <summary>
    /// Outcome-bearing cases in the full, unsampled dataset.
    /// </summary>
    public long OriginalOutcomeCaseCount { get; init; }

    /// <summary>Outcome rate across all analyzed cases.</summary>
    public double BaselineRate { get; init; }

    /// <summary>The ranked discovered drivers.</summary>
    public CausalDriverDto[] Drivers { get; init; } = Array.Empty<CausalDriverDto>();

    /// <summary>Plain-English findings.</summary>
    public string[] Narratives { get; init; } = Array.Empty<string>();

    /// <summary>True when the evidence was sampled instead of the full dataset.</summary>
    public bool WasSampled { get; init; }

    /// <summary>The number of cases actually analyzed.</summary>
    public long SampleSize { get; init; }
}

/// <summary>One discovered causal driver (a rule), with its per-rule stats and the English sentence that describes it.</summary>
public sealed class CausalDriverDto
{
    /// <summary>The plain-English sentence that explains the driver.</summary>
    public string Description { get; init; } = string.Empty;

    /// <summary>Rule length in terms.</summary>
    public int Depth { get; init; }

    /// <summary>Cases matching the rule.</summary>
    public long CaseCount { get; init; }

    /// <summary>Outcome-bearing cases among those matching the rule.</summary>
    public long OutcomeCount { get; init; }

    /// <summary>Outcome rate among cases matching the rule.</summary>
    public double RateInRule { get; init; }

    /// <summary>Rate inside the rule over the baseline rate.</summary>
    public double Lift { get; init; }

    /// <summary>Expected number of avoidable outcome cases if the driver did not occur.</summary>
    public double AvoidableCases { get; init; }

    /// <summary>Weighted relative accuracy.</summary>
    public double WRAcc { get; init; }

    /// <summary>Fraction of the outcome cases that the rule covers.</summary>
    public double CoverageOfOutcome { get; init; }

    /// <summary>Lower confidence bound of the rate.</summary>
    public double CiLower { get; init; }

    /// <summary>Upper confidence bound of the rate.</summary>
    public double CiUpper { get; init; }

    /// <summary>Bonferroni-adjusted significance.</summary>
    public double PValueAdjusted { get; init; }

    /// <summary>True when the rule looks structural.</summary>
    public bool StructuralSignal { get; init; }

    /// <summary>Effect estimate after removing confounders.</summary>
    public double AdjustedEffect { get; init; }

    /// <summary>
    /// The effect-size confidence badge, serialized as a string.
    /// </summary>
    public string CausalBadge { get; init; } = string.Empty;
}
