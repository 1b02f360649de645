using valdetor.Engine.Project;
using System.Collections.Generic;

namespace valdetor.SolutionIO
{
	/// <summary>
	/// Wraps the result of loading a project, including any investigations that failed to load.
	/// Callers can check FailedInvestigations to determine if the project loaded cleanly.
	/// </summary>
	public class ProjectLoadResult
	{
		/// <summary>
		/// The loaded project containing all successfully loaded investigations, dashboards, and enrichments.
		/// </summary>
		public ValdetorProject? Project { get; set; }

		/// <summary>
		/// List of investigations that could not be loaded. Empty if the full project loaded successfully.
		/// </summary>
		public List<FailedInvestigation> FailedInvestigations { get; set; } = new List<FailedInvestigation>();

		/// <summary>
		/// Indicates whether any investigations failed to load.
		/// </summary>
		public bool HasFailures => FailedInvestigations.Count > 0;
	}
}
