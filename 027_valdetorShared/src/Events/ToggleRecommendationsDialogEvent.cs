namespace valdetor.Shared.Events;

/// <summary>
/// Opens or closes the recommendations dialog of the layout.
/// </summary>
public class ToggleRecommendationsDialogEvent
{
}
