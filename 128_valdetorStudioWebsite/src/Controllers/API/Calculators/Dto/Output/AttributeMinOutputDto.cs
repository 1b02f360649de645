using System;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output;

/// <summary>
/// Output DTO for the AttributeMin block result.
/// Both <see cref="Value"/> (numeric) and <see cref="DateTimeValue"/> (DateTime) are nullable
/// because the minimum is only meaningful when the underlying column is the corresponding type.
/// </summary>
public sealed class AttributeMinOutputDto : CalculatorOutputResponseBase
{
    /// <summary>
    /// The configured attribute column name (echoed back for display).
    /// </summary>
    public string AttributeColumnName { get; init; } = string.Empty;

    /// <summary>
    /// The numeric minimum of the column values, or <c>null</c> when the column is not
    /// numeric or when no rows were aggregated.
    /// </summary>
    public double? Value { get; init; }

    /// <summary>
    /// The chronological minimum of the column values, or <c>null</c> when no rows were
    /// aggregated or the column is not <see cref="System.DateTime"/>-typed.
    /// </summary>
    public DateTime? DateTimeValue { get; init; }
}
