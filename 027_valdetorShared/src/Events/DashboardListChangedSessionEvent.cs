namespace valdetor.Shared.Events;

/// <summary>
/// The dashboard list of a project changed; passed on to the session from the server event.
/// </summary>
public class DashboardListChangedSessionEvent
{
    public Guid ProjectId { get; set; }

    public Guid DashboardId { get; set; }

    public DashboardChangeAction Action { get; set; }
}
