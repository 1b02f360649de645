using System;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output;

/// <summary>
/// Output DTO for the DecisionTree calculator result, carrying the root causes for an
/// outcome, the settings used, and the ranked rows of probable causes.
/// </summary>
public sealed class DecisionTreeOutputDto : CalculatorOutputResponseBase
{
    /// <summary>
    /// The configured outcome attribute name the analysis explained.
    /// </summary>
    public string? Outcome { get; init; }

    /// <summary>
    /// The settings the analysis ran with, echoed back for display.
    /// </summary>
    public DecisionTreeThresholds Thresholds { get; init; } = new();

    /// <summary>
    /// The ranked root causes.
    /// </summary>
    public DecisionTreeRowDto[] RootCauses { get; init; } = Array.Empty<DecisionTreeRowDto>();
}

/// <summary>
/// The settings the analysis ran with, echoed back for display.
/// </summary>
public sealed class DecisionTreeThresholds
{
    /// <summary>
    /// Minimum matching cases a driver must cover.
    /// </summary>
    public double MinCaseCount { get; init; }

    /// <summary>
    /// Minimum risk ratio a driver must show.
    /// </summary>
    public double LikelihoodIncreaseThreshold { get; init; }

    /// <summary>
    /// The analysis stops once this share of outcome cases is explained.
    /// </summary>
    public double PercentExplainedThreshold { get; init; }

    /// <summary>
    /// Maximum number of root causes returned.
    /// </summary>
    public int MaximumRootCauses { get; init; }

    /// <summary>
    /// Weakest agreement with the outcome a bucket needs to count as its dominant group.
    /// </summary>
    public double CategoryPercentThreshold { get; init; }
}

/// <summary>
/// One row of the Root Cause table — a probable cause with its priority, risk ratio,
/// fraction explained, and a plain-English sentence.
/// </summary>
public sealed class DecisionTreeRowDto
{
    /// <summary>
    /// Name of the attribute being split on.
    /// </summary>
    public string ColumnName { get; init; } = string.Empty;

    /// <summary>
    /// Display-name of the attribute, or activity name, for this row.
    /// </summary>
    public string? ColumnDisplayName { get; init; }

    /// <summary>
    /// The attribute value or activity name that defines this slice.
    /// </summary>
    public string? ColumnValue { get; init; }

    /// <summary>
    /// Cases in this slice.
    /// </summary>
    public long CaseCountCategory { get; init; }

    /// <summary>
    /// Outcome cases in this slice.
    /// </summary>
    public long CaseCountCategoryWithOutcome { get; init; }

    /// <summary>
    /// Cases in the whole dataset.
    /// </summary>
    public long CaseCountAllData { get; init; }

    /// <summary>
    /// Outcome cases in the whole dataset.
    /// </summary>
    public long CaseCountAllDataWithOutcome { get; init; }

    /// <summary>
    /// Risk among cases with this value.
    /// </summary>
    public double Likelihood { get; init; }

    /// <summary>
    /// How much riskier this slice is than the rest of the data. 2 means twice as risky.
    /// </summary>
    public double RiskRatio { get; init; }

    /// <summary>
    /// Share of all outcome cases explained by this row.
    /// </summary>
    public double FractionExplained { get; init; }

    /// <summary>
    /// Which tier this row landed in.
    /// </summary>
    public string? Priority { get; init; }

    /// <summary>
    /// The human-readable sentence shown in the Root Cause table.
    /// </summary>
    public string? Sentence { get; init; }
}
