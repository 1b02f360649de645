using System;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output;

/// <summary>
/// Output DTO for the Breakdown calculator result, carrying the distinct categories found on the
/// configured attribute, the case count in each, and its fraction of the total case count.
/// </summary>
public sealed class BreakdownOutputDto : CalculatorOutputResponseBase
{
    /// <summary>
    /// One row per distinct category, with its case count and fraction of the total.
    /// </summary>
    public BreakdownRowDto[] Rows { get; init; } = Array.Empty<BreakdownRowDto>();

    /// <summary>
    /// The total number of cases in the filtered dataset.
    /// </summary>
    public long TotalCaseCount { get; init; }
}

/// <summary>
/// One category row of a <see cref="BreakdownOutputDto"/>.
/// </summary>
public sealed class BreakdownRowDto
{
    /// <summary>
    /// The category value.
    /// </summary>
    public string? Category { get; init; }

    /// <summary>
    /// Number of cases in this category.
    /// </summary>
    public long CaseCount { get; init; }

    /// <summary>
    /// Fraction of the total case count in this category.
    /// </summary>
    public double Fraction { get; init; }
}
