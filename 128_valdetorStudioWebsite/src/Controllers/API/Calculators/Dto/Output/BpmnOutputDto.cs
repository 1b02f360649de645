namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output;

/// <summary>
/// Output DTO carrying the BPMN 2.0 XML text produced by the Bpmn calculator.
/// </summary>
public sealed class BpmnOutputDto : CalculatorOutputResponseBase
{
    /// <summary>
    /// The BPMN 2.0 XML document produced by the calculator.
    /// </summary>
    public string? BpmnXml { get; init; }

    /// <summary>
    /// The discovery algorithm used, serialized as the enum name on the wire.
    /// </summary>
    public string DiscoveryAlgorithm { get; init; } = string.Empty;
}
