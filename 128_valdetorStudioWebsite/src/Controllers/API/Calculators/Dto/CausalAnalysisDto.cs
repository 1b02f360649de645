/*
 * Request settings for a causal-analysis block. It holds a required outcome column, either named
 * input columns or automatic input selection, and filter settings. It also holds numeric search
 * limits for beam width, depth, coverage, lift, false-discovery rate, result count, redundancy and
 * sampling, and each of these is range-checked except MinLift.
 */
using System.ComponentModel.DataAnnotations;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

public sealed class CausalAnalysisDto
{
    [Required]
    [StringLength(256, MinimumLength = 1)]
    public string OutcomeName { get; init; } = string.Empty;

    public string[]? InputColumnNames { get; init; }

    public bool AutoInput { get; init; }

    [Range(0, 100)]
    public int NumberOfFilters { get; init; }

    public string? FilterListSettings { get; init; }

    [Range(1, 1000)]
    public int BeamWidth { get; init; } = 50;

    [Range(1, 10)]
    public int MaxDepth { get; init; } = 3;

    /// <summary>
    /// With an upper bound of int.MaxValue, this check only rejects values below 1.
    /// </summary>
    [Range(1, int.MaxValue)]
    public int MinCoverageCases { get; init; } = 30;

    [Range(0.0, 1.0)]
    public double MinCoverageFraction { get; init; } = 0.01;

    public double MinLift { get; init; } = 1.2;

    [Range(0.0, 1.0)]
    public double FdrAlpha { get; init; } = 0.05;

    [Range(1, 1000)]
    public int MaxReturned { get; init; } = 20;

    [Range(0.0, 1.0)]
    public double RedundancyJaccard { get; init; } = 0.9;

    /// <summary>
    /// Only negative values are rejected, so 0 passes validation.
    /// </summary>
    [Range(0, int.MaxValue)]
    public int SamplingThreshold { get; init; } = 2_000_000;

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}
