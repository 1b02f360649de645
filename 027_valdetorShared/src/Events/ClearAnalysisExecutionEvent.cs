namespace valdetor.Shared.Events;

/// <summary>
/// Asks to clear the results of these analyses (notebooks).
/// </summary>
public class ClearAnalysisExecutionEvent
{
    public List<Guid> AnalysisIds { get; set; }
}
