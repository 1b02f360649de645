using System;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output;

/// <summary>
/// Base class for every Calculator output DTO. Carries the block identifier,
/// execution timestamp, and error flags that every calculator emits.
/// Type-specific output DTOs subclass this and add their own fields.
/// </summary>
public abstract class CalculatorOutputResponseBase
{
    /// <summary>
    /// The identifier of the calculator block that produced this output.
    /// </summary>
    public Guid BlockId { get; init; }

    /// <summary>
    /// The dashboard calculator type name (e.g. <c>"CaseCount"</c>, <c>"AttributeAverage"</c>).
    /// </summary>
    public string CalculatorType { get; init; } = string.Empty;

    /// <summary>
    /// The UTC timestamp when the result was produced.
    /// </summary>
    public DateTime ExecutedUtc { get; init; }

    /// <summary>
    /// True when calculator execution produced an error. When set, <see cref="ErrorMessage"/>
    /// carries an explanation.
    /// </summary>
    public bool HasError { get; init; }

    /// <summary>
    /// Error message, populated only when <see cref="HasError"/> is true.
    /// </summary>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// True when the block succeeded but there is something the consumer should surface.
    /// Distinct from <see cref="HasError"/>, which means the block failed outright.
    /// </summary>
    public bool HasWarning { get; init; }

    /// <summary>
    /// Warning message, populated only when <see cref="HasWarning"/> is true.
    /// </summary>
    public string? WarningMessage { get; init; }
}
