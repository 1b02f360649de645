/*
 * Carries the outcome of creating an analysis notebook: a success flag, the notebook and its
 * dashboard, and a failure message only this assembly can set.
 */
using valdetor.Engine.Blocks;

namespace valdetor.SolutionIO.Templates
{
	public class CreateNotebookResult
	{
		private CreateNotebookResult()
		{
			Success = false;
		}

		public CreateNotebookResult(bool success)
		{
			Success = success;
		}

		public bool Success { get; set; }
		public ValdetorNotebook? Notebook { get; set; }
		public ValdetorDashboard? Dashboard { get; set; }
		public string? Message { get; internal set; }
	}
}
