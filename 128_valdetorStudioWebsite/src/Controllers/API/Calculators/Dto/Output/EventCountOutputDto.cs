using System;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output;

/// <summary>
/// Output DTO for the EventCount calculator result, carrying the number of events
/// in the filtered dataset. Sibling of <see cref="CaseCountOutputDto"/>.
/// </summary>
public sealed class EventCountOutputDto : CalculatorOutputResponseBase
{
    /// <summary>
    /// The number of events in the filtered dataset at the time the calculator ran.
    /// Long because real-world datasets can exceed Int32.MaxValue events.
    /// </summary>
    public long EventCount { get; init; }
}
