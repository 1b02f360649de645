using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.SuperMath;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Durations
{
	/// <summary>
	/// Statistics over a set of durations (mean, median, standard deviation, maximum, sum, median
	/// absolute deviation, count), with the cases that the duration calculators list.
	/// </summary>
	public class DurationStats : CalculatorOutputBase
	{
		public TimeSpan Mean { get; set; }

		public TimeSpan Median { get; set; }

		public TimeSpan Stdev { get; set; }

		public TimeSpan Max { get; set; }

		public TimeSpan Sum { get; set; }

		public TimeSpan MAD { get; set; }

		/// <summary>The number of durations the statistics were calculated from.</summary>
		public int SamleCount { get; set; }

		/// <summary>The listed cases with the events their duration runs between.</summary>
		public EventsDuration[] Durations { get; set; }

		/// <summary>
		/// Calculates the statistics from the given durations; no durations leave them at zero.
		/// </summary>
		public void CalculateStats(IEnumerable<TimeSpan> values)
		{
			var array = values?.ToArray() ?? Array.Empty<TimeSpan>();
			SamleCount = array.Length;
			if (array.Length == 0)
			{
				Mean = Median = Stdev = Max = Sum = MAD = TimeSpan.Zero;
				return;
			}

			Mean = SuperStatistics.Mean(array);
			Median = SuperStatistics.Median(array);
			Stdev = SuperStatistics.StandardDeviation(array);
			Max = SuperStatistics.Max(array);
			Sum = SuperStatistics.Sum(array);
			MAD = SuperStatistics.MAD(array);
		}
	}
}
