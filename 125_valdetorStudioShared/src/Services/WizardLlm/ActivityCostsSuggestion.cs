/*
 * Holds a list of activity cost assignments plus free-text reasoning.
 */
using System.Collections.Generic;

namespace valdetor.Studio.Shared.Services.WizardLlm
{
	public class ActivityCostsSuggestion
	{
		public List<ActivityCostAssignmentSuggestion> Assignments { get; set; } = new();

		/// <summary>
		/// Not initialized, so this stays null unless assigned.
		/// </summary>
		public string Reasoning { get; set; }
	}
}
