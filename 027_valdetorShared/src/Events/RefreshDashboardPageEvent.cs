/*
 * Event payload with an optional dashboard id that stays null unless set.
 */
using System;

namespace valdetor.Shared.Events;

public class RefreshDashboardPageEvent
{
    public Guid? DashboardId { get; set; } = null;
}
