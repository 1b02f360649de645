/*
 * One coloured step interval of a case, from its From activity's time to its To activity's time.
 */
using System;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Hospital.CaseTimeline
{
	public class TimelineSegment
	{
		public string StepLabel { get; set; } = string.Empty;
		public DateTime StartTime { get; set; }
		public DateTime EndTime { get; set; }
		public string Color { get; set; } = string.Empty;
	}
}
