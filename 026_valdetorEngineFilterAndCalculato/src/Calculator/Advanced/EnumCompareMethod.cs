/*
 * Three compare methods numbered from 1, so a default 0 matches none of them.
 */
namespace valdetor.Engine.FilterAndCalculator.Calculator.Advanced
{
	using System;

	/// <summary>
	/// Enum EnumCompareMethod
	/// </summary>
	public enum EnumCompareMethod
	{
		AutoSimilarity = 1,
		LevenshteinSimilarity = 2,
		BinaryCompare = 3
	}
}
