/*
 * Same members and numbers as Calculators.Advanced.ThreeWayCompareEnum; an unset value reads as
 * ActivityWrong1.
 */
namespace valdetor.Engine.FilterAndCalculator.Calculators.Procurement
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
