/*
 * Plain per-variant record holding the variant text, case and event counts, a percent, and median
 * and mean durations.
 */
using System;

namespace valdetor.Engine.FilterAndCalculator.Calculators
{
	public class VariantCaseInfo
	{
		public string Variant { get; set; }
		public int CaseCount { get; set; }
		public double Percent { get; set; }
		public int EventCount { get; set; }
		public TimeSpan MedianDuration { get; set; }
		public TimeSpan MeanDuration { get; set; }
	}
}
