using valdetor.Engine.Blocks;

namespace valdetor.Studio.Shared.Components.Dashboard;

/// <summary>
/// Strongly-typed selection item that identifies which content to display.
/// </summary>
public record DashboardSelectionItem
{
	/// <summary>
	/// Gets or sets the Dashboard to display.
	/// </summary>
	public ValdetorDashboard Dashboard { get; set; }

	/// <summary>
	/// Gets or sets the Notebook to display.
	/// </summary>
	public ValdetorNotebook Notebook { get; set; }

	/// <summary>
	/// Gets or sets the Investigation to display.
	/// </summary>
	public ValdetorInvestigation Investigation { get; set; }
}
