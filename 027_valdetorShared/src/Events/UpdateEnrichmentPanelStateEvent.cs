using System;

namespace valdetor.Shared.Events;

/// <summary>
/// Event to update the CollapsePanel state by the Id given. 
/// </summary>
public class UpdateEnrichmentPanelStateEvent
{
    /// <summary>
    /// Subscribers match EventId to pick which panel to change.
    /// </summary>
    public bool PanelCollapseState { get; set; }
    public Guid EventId { get; set; }
}
