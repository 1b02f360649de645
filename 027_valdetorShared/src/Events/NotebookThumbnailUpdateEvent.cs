namespace valdetor.Shared.Events;

/// <summary>
/// The thumbnail of a notebook was generated (or failed).
/// </summary>
public class NotebookThumbnailUpdateEvent
{
    public Guid NotebookId { get; set; }

    public bool Success { get; set; }

    public string ErrorMessage { get; set; }

    public string ThumbnailUrl { get; set; }
}
