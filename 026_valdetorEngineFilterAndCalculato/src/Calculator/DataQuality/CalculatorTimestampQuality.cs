using System;
using System.Collections.Generic;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculator.DataQuality
{
	public record TimestampIssue(
		string CaseId,
		string Activity,
		DateTime Timestamp,
		string IssueType
	);

	public record SameTimestampGroup(
		string CaseId,
		DateTime Timestamp,
		int EventCount,
		string Activities
	);

	public class CalculatorTimestampQualityOutput : CalculatorOutputBase
	{
		public int TotalEventCount { get; set; }
		public List<TimestampIssue> FutureTimestamps { get; set; } = new List<TimestampIssue>();
		public List<TimestampIssue> DefaultTimestamps { get; set; } = new List<TimestampIssue>();
		public List<SameTimestampGroup> SameTimestampCases { get; set; } = new List<SameTimestampGroup>();
		public int FutureTimestampCount { get; set; }
		public int DefaultTimestampCount { get; set; }
		public int SameTimestampCaseCount { get; set; }
		public int UniqueTimestampCount { get; set; }

		public double TimestampUniquenessRatio
		{
			get
			{
				// With no events the ratio is 100 rather than a division by zero.
				if (TotalEventCount <= 0) return 100;
				// Percentage of events with a distinct timestamp. For example, 50 unique of 200
				// events gives 25.
				return (double)UniqueTimestampCount / TotalEventCount * 100;
			}
		}
	}
}
