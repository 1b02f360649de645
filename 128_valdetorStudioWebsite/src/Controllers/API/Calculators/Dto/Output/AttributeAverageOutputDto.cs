namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output;

/// <summary>
/// Output DTO for the AttributeAverage block result.
/// The <see cref="Value"/> is nullable because an empty aggregate produces no value.
/// </summary>
public sealed class AttributeAverageOutputDto : CalculatorOutputResponseBase
{
    /// <summary>
    /// The configured attribute column name (echoed back for display).
    /// </summary>
    public string AttributeColumnName { get; init; } = string.Empty;

    /// <summary>
    /// The arithmetic mean of the column values, or <c>null</c> when no rows were aggregated.
    /// </summary>
    public double? Value { get; init; }
}
