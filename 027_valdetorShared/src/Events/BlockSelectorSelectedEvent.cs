/*
 * Event payload carrying a publish id, which stays Guid.Empty unless set.
 */
using System;

namespace valdetor.Shared.Events;

public class BlockSelectorSelectedEvent
{
    public Guid PublishId { get; set; } = Guid.Empty;
}
