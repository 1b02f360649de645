namespace valdetor.Shared.Events;

/// <summary>
/// An analysis (notebook) was selected; null when none is.
/// </summary>
public class AnalysisSelectedEvent
{
    public AnalysisSelectedEvent(Guid? analysisId)
    {
        AnalysisID = analysisId;
    }

    public Guid? AnalysisID { get; set; }
}
