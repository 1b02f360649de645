/*
 * Event payload carrying the id of one notebook, Guid.Empty when unset.
 */
using System;

namespace valdetor.Shared.Events;

public class SaveNotebookEvent
{
    public Guid NotebookId { get; set; }
}
