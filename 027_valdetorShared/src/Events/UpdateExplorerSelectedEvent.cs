/*
 * Event payload with a nullable Selected id, which is null when nothing is set.
 */
using System;

namespace valdetor.Shared.Events;

public class UpdateExplorerSelectedEvent
{
    public Guid? Selected { get; set; }
}
