using valdetor.Shared.Enums;

namespace valdetor.Shared.Events;

/// <summary>
/// Asks a notebook to run a recommendation command.
/// </summary>
public class AddRecommendationPanelEvent
{
    public Guid NotebookId { get; set; }

    public EBlockCommand Command { get; set; }
}
