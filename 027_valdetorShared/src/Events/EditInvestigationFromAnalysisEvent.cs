namespace valdetor.Shared.Events;

/// <summary>
/// Asks to edit the investigation of an analysis.
/// </summary>
public class EditInvestigationFromAnalysisEvent
{
    public EditInvestigationFromAnalysisEvent(Guid investigationId, bool datasetHasChanged)
    {
        InvestigationId = investigationId;
        DatasetHasChanged = datasetHasChanged;
    }

    public Guid InvestigationId { get; set; }

    public bool DatasetHasChanged { get; set; }
}
