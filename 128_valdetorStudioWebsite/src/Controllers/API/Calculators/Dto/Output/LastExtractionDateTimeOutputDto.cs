using System;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output;

/// <summary>
/// Output DTO for the LastExtractionDateTime block result.
/// The <see cref="LastExtractionDateTime"/> is nullable because there may be no value available.
/// </summary>
public sealed class LastExtractionDateTimeOutputDto : CalculatorOutputResponseBase
{
    /// <summary>
    /// The most recent extraction time, or <c>null</c> when none is known.
    /// </summary>
    public DateTime? LastExtractionDateTime { get; init; }
}
