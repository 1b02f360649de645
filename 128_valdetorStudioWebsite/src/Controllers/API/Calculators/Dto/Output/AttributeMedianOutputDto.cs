namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output;

/// <summary>
/// Output DTO for the AttributeMedian block result.
/// The <see cref="Value"/> is nullable because an empty aggregate produces no value.
/// </summary>
public sealed class AttributeMedianOutputDto : CalculatorOutputResponseBase
{
    /// <summary>
    /// The configured attribute column name (echoed back for display).
    /// </summary>
    public string AttributeColumnName { get; init; } = string.Empty;

    /// <summary>
    /// The median of the column values, or <c>null</c> when no rows were aggregated.
    /// </summary>
    public double? Value { get; init; }
}
