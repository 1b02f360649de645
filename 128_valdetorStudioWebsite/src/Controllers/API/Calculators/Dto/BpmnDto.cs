/*
 * Request settings for a BPMN discovery block: two tuning values limited to the range 0 to 1, the
 * diagram orientation, a border label and the discovery algorithm. It also carries the shared
 * optional title, description and insert position.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using valdetor.Engine.FilterAndCalculator.Calculator.BPMN;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

public sealed class BpmnDto
{
    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }

    /// <summary>
    /// This value and Eta are validated only against the range 0.0 to 1.0 inclusive. A body that
    /// omits either one keeps the default shown.
    /// </summary>
    [Range(0.0, 1.0)]
    public double Ebsilon { get; init; } = 0.1;

    [Range(0.0, 1.0)]
    public double Eta { get; init; } = 0.4;

    public bool IsDiagramHorizontal { get; init; } = true;

    [StringLength(255)]
    public string BorderLabel { get; init; } = string.Empty;

    /// <summary>
    /// Bound from the enum name. Omitting it selects InductiveMinerV2, the calculator's own default.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public DiscoveryAlgorithmEnum DiscoveryAlgorithm { get; init; } = DiscoveryAlgorithmEnum.InductiveMinerV2;
}
