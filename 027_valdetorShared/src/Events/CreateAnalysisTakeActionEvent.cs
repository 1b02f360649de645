namespace valdetor.Shared.Events;

/// <summary>
/// Asks to create an action from an investigation's analysis.
/// </summary>
public class CreateAnalysisTakeActionEvent
{
    public Guid InvestigationId { get; set; }
}
