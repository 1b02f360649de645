namespace valdetor.Engine.SuperMath
{
	/// <summary>
	/// Which statistic of a set of values (for example the durations of a follow pair) is wanted.
	/// Spellings that callers use for the same statistic are the same value.
	/// </summary>
	public enum StatisticsCalculationType
	{
		None = 0,

		Sum = 1,

		Mean = 2,
		Average = Mean,
		MeanValue = Mean,

		Median = 3,
		MedianValue = Median,

		Min = 4,
		MinValue = Min,

		Max = 5,
		MaxValue = Max,

		/// <summary>The sample (n - 1) standard deviation.</summary>
		StdDev = 6,
		Stdev = StdDev,
		SampleCorrectedStandardDeviation = StdDev,

		/// <summary>The median absolute deviation.</summary>
		MAD = 7,
		Mad = MAD,
		MedianAbsoluteDeviation = MAD,

		Error = 8,
	}
}
