using System;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output;

/// <summary>
/// Output DTO for the CaseCount calculator result, carrying the
/// number of cases in the filtered dataset.
/// </summary>
public sealed class CaseCountOutputDto : CalculatorOutputResponseBase
{
    /// <summary>
    /// The number of cases in the filtered dataset at the time the calculator ran.
    /// Long because real-world datasets can exceed Int32.MaxValue cases.
    /// </summary>
    public long CaseCount { get; init; }
}
