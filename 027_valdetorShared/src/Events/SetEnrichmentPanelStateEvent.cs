using System;

namespace valdetor.Shared.Events;

/// <summary>
/// Event to update the CollapsePanel state by the Id given. 
/// Data contract is the same as UpdateEnrichmentPanelStateEvent
/// </summary>
public class SetEnrichmentPanelStateEvent
{
    /// <summary>
    /// Same fields as UpdateEnrichmentPanelStateEvent, but a separate type, so subscribers of one
    /// never receive the other.
    /// </summary>
    public bool PanelCollapseState { get; set; }
    public Guid EventId { get; set; }
}
