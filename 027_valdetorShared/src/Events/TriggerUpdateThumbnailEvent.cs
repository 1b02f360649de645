using System;

namespace valdetor.Shared.Events;

/// <summary>
/// Event to trigger the rebuild of a notebook thumbnail from the notebook
/// </summary>
public class TriggerUpdateThumbnailEvent
{
    /// <summary>
    /// Notebook whose thumbnail should be rebuilt.
    /// </summary>
    public Guid NotebookId { get; set; }
}
