namespace valdetor.Shared.Events;

/// <summary>
/// Asks to run these analyses (notebooks).
/// </summary>
public class AnalysisExecutionEvent
{
    public List<Guid> AnalysisIds { get; set; }
}
