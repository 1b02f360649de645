using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.SuperMath
{
	/// <summary>
	/// Descriptive statistics over numbers and durations. Over numbers an empty input gives NaN (no
	/// value), over durations it gives TimeSpan.Zero. The standard deviation is the sample (n - 1)
	/// one; durations are computed on their ticks.
	/// </summary>
	public static class SuperStatistics
	{
		#region double

		public static double Sum(IEnumerable<double> values)
		{
			double result = 0;
			foreach (var value in values)
			{
				result += value;
			}
			return result;
		}

		public static double Mean(this IEnumerable<double> values)
		{
			var array = values as double[] ?? values.ToArray();
			if (array.Length == 0)
			{
				return double.NaN;
			}
			return Sum(array) / array.Length;
		}

		public static double Mean(this IEnumerable<int> values)
		{
			return Mean(values.Select(v => (double)v));
		}

		public static double Median(this IEnumerable<double> values)
		{
			return Percentile(values, 0.5);
		}

		public static double Min(IEnumerable<double> values)
		{
			var array = values as double[] ?? values.ToArray();
			return array.Length == 0 ? double.NaN : array.Min();
		}

		public static double Max(IEnumerable<double> values)
		{
			var array = values as double[] ?? values.ToArray();
			return array.Length == 0 ? double.NaN : array.Max();
		}

		public static double StandardDeviation(IEnumerable<double> values)
		{
			var array = values as double[] ?? values.ToArray();
			return StandardDeviation(array, Mean(array));
		}

		/// <summary>
		/// The sample standard deviation around a mean the caller already has. Fewer than two values
		/// do not spread, so they give 0.
		/// </summary>
		public static double StandardDeviation(IEnumerable<double> values, double mean)
		{
			var array = values as double[] ?? values.ToArray();
			if (array.Length < 2)
			{
				return 0;
			}

			double sumOfSquares = 0;
			foreach (var value in array)
			{
				sumOfSquares += (value - mean) * (value - mean);
			}
			return Math.Sqrt(sumOfSquares / (array.Length - 1));
		}

		public static double StandardDeviation(this IEnumerable<int> values, double mean)
		{
			return StandardDeviation(values.Select(v => (double)v), mean);
		}

		/// <summary>
		/// The adjusted Fisher-Pearson sample skewness: above 0 when the long tail is on the high side.
		/// Fewer than three values, or values that do not spread, give 0.
		/// </summary>
		public static double Skewness(IEnumerable<double> values)
		{
			var array = values as double[] ?? values.ToArray();
			var n = array.Length;
			if (n < 3)
			{
				return 0;
			}

			var mean = Mean(array);
			var stdDev = StandardDeviation(array, mean);
			if (stdDev == 0)
			{
				return 0;
			}

			double sumOfCubes = 0;
			foreach (var value in array)
			{
				var z = (value - mean) / stdDev;
				sumOfCubes += z * z * z;
			}
			return sumOfCubes * n / ((n - 1d) * (n - 2d));
		}

		/// <summary>
		/// The median absolute deviation: the median of the distances to the median.
		/// </summary>
		public static double MAD(IEnumerable<double> values)
		{
			var array = values as double[] ?? values.ToArray();
			if (array.Length == 0)
			{
				return double.NaN;
			}
			var median = Median(array);
			return Median(array.Select(v => Math.Abs(v - median)).ToArray());
		}

		/// <summary>
		/// The value below which the given share (0 to 1) of the values lies, interpolated linearly
		/// between the two nearest values (0.5 gives the median).
		/// </summary>
		public static double Percentile(IEnumerable<double> values, double percentile)
		{
			if (percentile < 0 || percentile > 1)
			{
				throw new ArgumentOutOfRangeException(nameof(percentile), percentile, "The percentile must lie between 0 and 1");
			}

			var sorted = values.OrderBy(v => v).ToArray();
			if (sorted.Length == 0)
			{
				return double.NaN;
			}

			var rank = percentile * (sorted.Length - 1);
			var lower = (int)Math.Floor(rank);
			var upper = (int)Math.Ceiling(rank);
			return sorted[lower] + ((rank - lower) * (sorted[upper] - sorted[lower]));
		}

		#endregion

		#region TimeSpan

		private static double[] Ticks(IEnumerable<TimeSpan> values)
		{
			return values.Select(v => (double)v.Ticks).ToArray();
		}

		private static TimeSpan FromTicks(double ticks)
		{
			if (double.IsNaN(ticks))
			{
				return TimeSpan.Zero;
			}
			if (ticks >= long.MaxValue || ticks <= long.MinValue)
			{
				throw new OverflowException("The duration is too long for a TimeSpan");
			}
			return TimeSpan.FromTicks((long)Math.Round(ticks));
		}

		/// <summary>
		/// The total duration; it throws OverflowException when the total is too long for a TimeSpan.
		/// </summary>
		public static TimeSpan Sum(IEnumerable<TimeSpan> values)
		{
			var result = TimeSpan.Zero;
			foreach (var value in values)
			{
				result += value;
			}
			return result;
		}

		public static TimeSpan Mean(this IEnumerable<TimeSpan> values)
		{
			return FromTicks(Mean(Ticks(values)));
		}

		public static TimeSpan Median(this IEnumerable<TimeSpan> values)
		{
			return FromTicks(Median(Ticks(values)));
		}

		public static TimeSpan Min(IEnumerable<TimeSpan> values)
		{
			var array = values as TimeSpan[] ?? values.ToArray();
			return array.Length == 0 ? TimeSpan.Zero : array.Min();
		}

		public static TimeSpan Max(IEnumerable<TimeSpan> values)
		{
			var array = values as TimeSpan[] ?? values.ToArray();
			return array.Length == 0 ? TimeSpan.Zero : array.Max();
		}

		public static TimeSpan StandardDeviation(IEnumerable<TimeSpan> values)
		{
			return FromTicks(StandardDeviation(Ticks(values)));
		}

		public static TimeSpan MAD(IEnumerable<TimeSpan> values)
		{
			return FromTicks(MAD(Ticks(values)));
		}

		public static TimeSpan Percentile(IEnumerable<TimeSpan> values, double percentile)
		{
			return FromTicks(Percentile(Ticks(values), percentile));
		}

		/// <summary>
		/// Aggregates numbers with a function: the counts give how many values there are, the others
		/// their sum, mean, median, min, max or standard deviation (NaN when there are no values).
		/// </summary>
		public static double Aggregate(IEnumerable<double> values, EnumAggregateFunction aggregateFunction)
		{
			var array = values?.ToArray() ?? Array.Empty<double>();

			switch (aggregateFunction)
			{
				case EnumAggregateFunction.Count:
				case EnumAggregateFunction.CaseCount:
				case EnumAggregateFunction.EventCount:
					return array.Length;
				case EnumAggregateFunction.Sum:
					return Sum(array);
				case EnumAggregateFunction.Average:
					return Mean(array);
				case EnumAggregateFunction.Median:
					return array.Length == 0 ? double.NaN : Median(array);
				case EnumAggregateFunction.Min:
					return Min(array);
				case EnumAggregateFunction.Max:
					return Max(array);
				case EnumAggregateFunction.StandardDeviation:
					return StandardDeviation(array);
				default:
					throw new ArgumentException($"aggregateFunction: {aggregateFunction} doesn't aggregate numbers");
			}
		}

		/// <summary>
		/// Aggregates durations with a function that yields a duration (sum, mean, median, min, max,
		/// standard deviation). No values, or a function that yields no duration (a count), give null.
		/// </summary>
		public static TimeSpan? Aggregate(IEnumerable<TimeSpan> values, EnumAggregateFunction aggregateFunction)
		{
			var array = values?.ToArray();
			if (array == null || array.Length == 0)
			{
				return null;
			}

			switch (aggregateFunction)
			{
				case EnumAggregateFunction.Sum:
					return Sum(array);
				case EnumAggregateFunction.Average:
					return Mean(array);
				case EnumAggregateFunction.Median:
					return Median(array);
				case EnumAggregateFunction.Min:
					return Min(array);
				case EnumAggregateFunction.Max:
					return Max(array);
				case EnumAggregateFunction.StandardDeviation:
					return StandardDeviation(array);
				default:
					return null;
			}
		}

		#endregion
	}
}
