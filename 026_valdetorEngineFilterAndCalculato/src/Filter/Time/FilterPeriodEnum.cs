/*
 * Four filter periods numbered from 1; unlike DatePeriodEnum, it has no quarter.
 */
namespace valdetor.Engine.FilterAndCalculator.Filter.Time
{
	using System;

	/// <summary>
	/// Enum FilterPeriodEnum
	/// </summary>
	public enum FilterPeriodEnum
	{
		PeriodDay = 1,
		PeriodWeek = 2,
		PeriodMonth = 3,
		PeriodYear = 4
	}
}
