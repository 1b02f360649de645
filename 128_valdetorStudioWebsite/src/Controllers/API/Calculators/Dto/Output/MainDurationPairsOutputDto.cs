using System;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output;

/// <summary>
/// Output DTO carrying the result rows of the MainDurationPairs calculator.
/// One row per (from, to) activity pair.
/// </summary>
public sealed class MainDurationPairsOutputDto : CalculatorOutputResponseBase
{
    /// <summary>
    /// One element per transition row.
    /// </summary>
    public MainDurationPairRowDto[] Pairs { get; init; } = Array.Empty<MainDurationPairRowDto>();
}
