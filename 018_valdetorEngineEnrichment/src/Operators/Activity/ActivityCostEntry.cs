/*
 * Holds an activity's estimated cost and its estimated duration stored as a tick count.
 */
namespace valdetor.Engine.Enrichment.Operators.Activity;

public class ActivityCostEntry
{
    public string ActivityName { get; set; } = string.Empty;
    public double? EstimatedCost { get; set; }
    public long? EstimatedTimeTicks { get; set; }
}
