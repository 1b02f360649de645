namespace valdetor.Shared.Events;

/// <summary>
/// Asks for the thumbnail of a notebook.
/// </summary>
public class GenerateThumbnailEvent
{
    public Guid NotebookId { get; set; }

    public bool IsForTemplate { get; set; }
}
