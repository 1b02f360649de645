namespace valdetor.Shared.Events;

/// <summary>
/// When the datasets of a dashboard were last extracted.
/// </summary>
public class DashboardsLastDatasetExtractionEvent
{
    public DateTime? ExtractionDate { get; set; }

    public Guid? DashboardId { get; set; }
}
