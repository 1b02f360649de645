namespace valdetor.Engine.FilterAndCalculator.Calculator.Compare
{
	using System;

	/// <summary>
	/// Enum TrendTypeEnum
	/// </summary>
	public enum TrendTypeEnum
	{
		/// <summary>
		/// Starts at 1, so a default value of 0 is no trend type.
		/// </summary>
		SingleValue = 1,
		MultipleValues = 2
	}
}
