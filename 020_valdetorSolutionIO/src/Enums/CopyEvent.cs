/*
 * Enumerates the kinds of item a copy event can refer to, from investigation down to a single
 * block.
 */
namespace valdetor.SolutionIO.Enums
{
	public enum CopyEvent
	{
		Investigation,
		Notebook,
		NotebookDashboard,
		NotebookDashboardPanel,
		Dashboard,
		DashboardPanel,
		Block
	}
}
