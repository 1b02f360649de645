/*
 * Event payload with a dialog visibility flag, false by default, and an investigation id.
 */
using System;

namespace valdetor.Shared.Events;
public class ToggleNewAnalysisDialogEvent
{
    public bool DialogVisible { get; set; } = false;

    public Guid InvestigationId { get; set; }
}
