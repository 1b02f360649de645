namespace valdetor.Shared.Events;

/// <summary>
/// Opens the case view dialog for a case of an investigation.
/// </summary>
public class OpenCaseViewDialogEvent
{
    public string CaseId { get; set; }

    public Guid? InvestigationId { get; set; }

    public bool FromSharedLink { get; set; }
}
