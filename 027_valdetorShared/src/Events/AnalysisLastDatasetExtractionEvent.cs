namespace valdetor.Shared.Events;

/// <summary>
/// When the datasets of an analysis (notebook) were last extracted.
/// </summary>
public class AnalysisLastDatasetExtractionEvent
{
    public DateTime? ExtractionDate { get; set; }

    public Guid? NotebookId { get; set; }
}
