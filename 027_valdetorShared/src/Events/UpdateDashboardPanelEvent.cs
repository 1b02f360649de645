using System;

namespace valdetor.Shared.Events;

/// <summary>
/// Event used to trigger a dialog to update the dashboard panels
/// </summary>
public class UpdateDashboardPanelEvent
{
    // This is here if someone calls the dialog from the dashboard so it can refresh it.
    public Guid? DashboardId { get; set; }

    /// <summary>
    /// Typed as object, so subscribers must cast and check the type of both fields themselves.
    /// </summary>
    public object DashboardBlock { get; set; } // Will be DashboardBlock (optional)

    public object Panel { get; set; }  // Will be DashboardPanelBlock (optional)
}
