/*
 * Five three-way compare outcomes numbered from 0, so an unset value reads as ActivityWrong1.
 */
namespace valdetor.Engine.FilterAndCalculator.Calculators.Advanced
{
	using System;

	/// <summary>
	/// Enum ThreeWayCompareEnum
	/// </summary>
	public enum ThreeWayCompareEnum
	{
		ActivityWrong1 = 0,
		ActivityWrong2 = 1,
		ActivityWrong3 = 2,
		AllWrong = 3,
		Same = 4
	}
}
