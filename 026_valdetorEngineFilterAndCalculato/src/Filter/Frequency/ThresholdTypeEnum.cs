namespace valdetor.Engine.FilterAndCalculator.Filter.Frequency
{
	using System;

	/// <summary>
	/// Enum ThresholdTypeEnum
	/// </summary>
	public enum ThresholdTypeEnum
	{
		/// <summary>
		/// The count
		/// </summary>
		Count = 1,
		/// <summary>
		/// The percent
		/// </summary>
		Percent = 2
	}
}
