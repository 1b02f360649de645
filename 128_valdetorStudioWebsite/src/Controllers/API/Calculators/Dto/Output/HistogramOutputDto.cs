using System;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output;

/// <summary>
/// Output DTO carrying the materialized Histogram result, the binned distribution of cases
/// (or events).
/// </summary>
public sealed class HistogramOutputDto : CalculatorOutputResponseBase
{
    /// <summary>
    /// Total count across all bins.
    /// </summary>
    public long TotalCount { get; init; }

    /// <summary>
    /// Count of matching values below the histogram's minimum bin boundary.
    /// </summary>
    public long OverflowBelow { get; init; }

    /// <summary>
    /// Count of matching values above the histogram's maximum bin boundary.
    /// </summary>
    public long OverflowAbove { get; init; }

    /// <summary>
    /// The bins.
    /// </summary>
    public HistogramBinDto[] Bins { get; init; } = Array.Empty<HistogramBinDto>();

    /// <summary>
    /// Source-block configuration snapshot for consumer convenience.
    /// </summary>
    public HistogramOutputMetadata Metadata { get; init; } = new();
}

/// <summary>
/// One bin in a <see cref="HistogramOutputDto"/>.
/// </summary>
public sealed class HistogramBinDto
{
    /// <summary>
    /// Bin lower edge.
    /// </summary>
    public double Lower { get; init; }

    /// <summary>
    /// Bin upper edge.
    /// </summary>
    public double Upper { get; init; }

    /// <summary>
    /// Raw count of Cases (or Events) in this bin.
    /// </summary>
    public long Count { get; init; }

    /// <summary>
    /// The bin's share of <see cref="HistogramOutputDto.TotalCount"/>.
    /// </summary>
    public double Fraction { get; init; }

    /// <summary>
    /// Human-readable bin label.
    /// </summary>
    public string? Label { get; init; }
}

/// <summary>
/// Source-block configuration snapshot carried alongside the bins so a consumer can render
/// axis labels.
/// </summary>
public sealed class HistogramOutputMetadata
{
    /// <summary>
    /// Duration type of the X values.
    /// </summary>
    public string? XDurationType { get; init; }

    /// <summary>
    /// Duration type of the Y values.
    /// </summary>
    public string? YDurationType { get; init; }

    /// <summary>
    /// The column the source block was configured with.
    /// </summary>
    public string Column { get; init; } = string.Empty;

    /// <summary>
    /// The histogram mode the source block was configured with.
    /// </summary>
    public string Mode { get; init; } = string.Empty;
}
