using System;

namespace valdetor.Shared.Events;

/// <summary>
/// Event to trigger the update of the the notebook chart refresh back to the web component
/// </summary>
public class TriggerThumbnailUpdateCallback
{
    /// <summary>
    /// Notebook whose thumbnail refresh is being answered.
    /// </summary>
    public Guid NotebookId { get; set; }
}
