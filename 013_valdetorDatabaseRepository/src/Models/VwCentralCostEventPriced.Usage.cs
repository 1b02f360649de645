namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// The view's columns that tell whether a cost event is billed as usage.
/// </summary>
public partial class VwCentralCostEventPriced
{
    /// <summary>True once the event's token counts were reported.</summary>
    public bool? TokensReported { get; set; }

    /// <summary>True when the event is charged to the tenant's usage account.</summary>
    public bool MetersUsage { get; set; }

    public DateTime? RunStartedAt { get; set; }

    public Guid? UserId { get; set; }

    public string? FeatureKind { get; set; }
}
