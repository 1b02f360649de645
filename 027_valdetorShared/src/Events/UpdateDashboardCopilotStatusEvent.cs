using valdetor.Engine.Blocks;
using System;

namespace valdetor.Shared.Events;

/// <summary>
/// Event to update copilot dashboard status
/// </summary>
public class UpdateDashboardCopilotStatusEvent
{
    /// <summary>
    /// Copilot status to record for the given dashboard.
    /// </summary>
    public Guid DashboardId { get; set; }
    public CopilotInitialStatusEnum Status { get; set; }
}
