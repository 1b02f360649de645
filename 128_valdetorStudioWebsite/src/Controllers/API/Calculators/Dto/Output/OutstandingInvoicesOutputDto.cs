namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output;

/// <summary>
/// Output DTO for the OutstandingInvoices calculator result.
/// </summary>
public sealed class OutstandingInvoicesOutputDto : CalculatorOutputResponseBase
{
    /// <summary>
    /// The outstanding amount; nullable so an empty filter is distinguishable from a zero sum.
    /// </summary>
    public double? OutstandingValue { get; init; }
}
