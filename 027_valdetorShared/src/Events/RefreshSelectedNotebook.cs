/*
 * Event payload carrying one notebook id, which defaults to Guid.Empty.
 */
using System;

namespace valdetor.Shared.Events;

public class RefreshSelectedNotebook
{
    public Guid NotebookId { get; set; }
}
