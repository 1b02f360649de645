/*
 * Carries optional metadata keyed by ActivityName: presentation details, conformance information,
 * cost and time estimates, ordering and a derived flag. Every field except the name is nullable,
 * so an unset value can be told apart from a default.
 */
namespace valdetor.Engine.Enrichment.Operators.Activity;

public class ActivityInfoEntry
{
    public string ActivityName { get; set; } = string.Empty;
    public string? Color { get; set; }
    public string? DisplayName { get; set; }
    public string? Description { get; set; }
    public int? ConformanceIssueSeverity { get; set; }
    public int? ConformanceSource { get; set; }
    public string? ConformanceNotes { get; set; }
    public double? EstimatedCost { get; set; }
    public long? EstimatedTimeTicks { get; set; }
    public int? ExpectedOrder { get; set; }
    public bool? IsDerived { get; set; }
}
