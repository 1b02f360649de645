/*
 * Result of the case-timeline calculator: the sorted resource list, matching display names, the
 * case count and the per-resource, per-day case timelines.
 */
using System.Collections.Generic;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Hospital.CaseTimeline
{
	public class CalculatorCaseTimelineOutput : CalculatorOutputBase
	{
		public string Title { get; set; } = "Patient Flow Timeline";
		public int TotalCases { get; set; }
		public List<string> Resources { get; set; } = new List<string>();
		/// <summary>
		/// Same order and length as Resources.
		/// </summary>
		public List<string> ResourceDisplayNames { get; set; } = new List<string>();
		/// <summary>Resource → date (yyyy-MM-dd) → cases sorted by in-room time.</summary>
		public Dictionary<string, Dictionary<string, List<TimelineCaseData>>> RoomDateCases { get; set; }
			= new Dictionary<string, Dictionary<string, List<TimelineCaseData>>>();
	}
}
