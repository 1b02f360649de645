/*
 * Holds a list of activity color assignments plus free-text reasoning.
 */
using System.Collections.Generic;

namespace valdetor.Studio.Shared.Services.WizardLlm
{
	public class ActivityColorsSuggestion
	{
		public List<ActivityColorAssignmentSuggestion> Assignments { get; set; } = new();

		/// <summary>
		/// Not initialized, so this stays null unless assigned.
		/// </summary>
		public string Reasoning { get; set; }
	}
}
