using System;

namespace valdetor.Shared.Events;

/// <summary>
/// An event to lookup a notebbook block and its entities from the search results
/// </summary>
public class SearchNotebookBlockEvent
{
    /// <summary>
    /// Nullable; subscribers must handle a search with no notebook given.
    /// </summary>
    public Guid? NotebookId { get; set; }
}
