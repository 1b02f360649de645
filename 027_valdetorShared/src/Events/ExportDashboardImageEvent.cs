using valdetor.Engine.Blocks;

namespace valdetor.Shared.Events;

/// <summary>
/// Asks the layout to render a dashboard and export it as an image.
/// </summary>
public class ExportDashboardImageEvent
{
    public ExportDashboardImageEvent(ValdetorDashboard dashboard)
    {
        Dashboard = dashboard;
    }

    public ValdetorDashboard Dashboard { get; set; }
}
