/*
 * Five statistics values numbered from 1; an unset value of 0 matches none of them.
 */
namespace valdetor.Engine.FilterAndCalculator.Calculator.Variants
{
	using System;

	/// <summary>
	/// Enum StatisticsValuesEnum
	/// </summary>
	public enum StatisticsValuesEnum
	{
		CaseCount = 1,
		MeanDuration = 2,
		MedianDuration = 3,
		MaximumDuration = 4,
		TotalDuration = 5
	}
}
