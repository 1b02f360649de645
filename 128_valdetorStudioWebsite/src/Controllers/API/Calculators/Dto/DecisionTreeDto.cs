/*
 * Request settings for a decision-tree block. It holds a required outcome column, named or
 * automatic inputs, a filter count and filter settings, and thresholds for minimum share and case
 * count, likelihood gain, explained share, root-cause count and category share.
 */
using System.ComponentModel.DataAnnotations;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

public sealed class DecisionTreeDto
{
    [Required]
    [StringLength(256, MinimumLength = 1)]
    public string OutcomeName { get; init; } = string.Empty;

    public string[]? InputColumnNames { get; init; }
    public bool AutoInput { get; init; }

    [Range(0, 100)]
    public int NumberOfFilters { get; init; }

    [Range(0.0, 1.0)]
    public double MinPercent { get; init; } = 0.001;

    /// <summary>
    /// Neither MinCaseCount nor LikelihoodIncreaseThreshold has a Range check, so any double passes
    /// validation for both.
    /// </summary>
    public double MinCaseCount { get; init; } = 3;
    public double LikelihoodIncreaseThreshold { get; init; } = 1.01;

    [Range(0.0, 1.0)]
    public double PercentExplainedThreshold { get; init; } = 0.01;

    [Range(1, 1000)]
    public int MaximumRootCauses { get; init; } = 20;

    public string? FilterListSettings { get; init; }

    /// <summary>
    /// Checked against the range 0 to 100, while MinPercent is checked against 0 to 1.
    /// </summary>
    [Range(0.0, 100.0)]
    public double CategoryPercentThreshold { get; init; } = 1.0;

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}
