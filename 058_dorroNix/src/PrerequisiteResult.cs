using System.Collections.Generic;
using System.Linq;

namespace dorroNix
{
	/// <summary>
	/// Result of a single prerequisite check.
	/// </summary>
	public class PrerequisiteResult
	{
		/// <summary>
		/// Name of the prerequisite being checked.
		/// </summary>
		public string Name { get; set; } = string.Empty;

		/// <summary>
		/// Whether the check passed.
		/// </summary>
		public bool Passed { get; set; }

		/// <summary>
		/// Detailed message about the check result.
		/// </summary>
		public string Message { get; set; } = string.Empty;

		/// <summary>
		/// Instructions for fixing a failed prerequisite.
		/// </summary>
		public string? FixInstructions { get; set; }
	}

	/// <summary>
	/// Overall result of all prerequisite checks.
	/// </summary>
	public class PrerequisitesCheckResult
	{
		/// <summary>
		/// All individual check results.
		/// </summary>
		public List<PrerequisiteResult> Results { get; set; } = new();

		/// <summary>
		/// Whether all checks passed.
		/// </summary>
		public bool AllPassed => Results.All(r => r.Passed);

		/// <summary>
		/// List of failed check results.
		/// </summary>
		public List<PrerequisiteResult> FailedResults => Results.Where(r => !r.Passed).ToList();
	}
}
