using System;

namespace valdetor.Shared.Events;

/// <summary>
/// Event to request the collapsed/expanded state of
/// the panel. State is returned as a callback parameter
/// </summary>
public class GetEnrichmentPanelStateEvent
{
    /// <summary>
    /// Panel whose state is requested.
    /// </summary>
    public Guid EventId { get; set; }
}
