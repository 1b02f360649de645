namespace valdetor.Engine.SuperMath
{
	/// <summary>
	/// How a histogram's range and bins are worked out.
	/// </summary>
	public enum CalculationModeEnum
	{
		/// <summary>The range is derived from the values, outliers left out.</summary>
		Auto = 0,
		Automatic = Auto,

		/// <summary>The range is the one given by the caller.</summary>
		Manual = 1,

		/// <summary>The range runs from the lowest to the highest value.</summary>
		FullRange = 2,

		FixedIntervals = 3,
		BinSize = 4,
		NumberOfBins = 5,
		Mean = 6,
		Hyper = 7,
		TimespanOnly = 8,
	}
}
