namespace valdetor.Shared.Events;

/// <summary>
/// A dashboard of a project was created, updated or deleted (published on the server bus).
/// </summary>
public class DashboardChangedServerEvent
{
    public Guid TenantId { get; set; }

    public Guid ProjectId { get; set; }

    public Guid DashboardId { get; set; }

    public DashboardChangeAction Action { get; set; }
}
