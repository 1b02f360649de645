/*
 * Five deadline search types numbered from 0, so an unset value means ActivityTimeGreaterThan.
 */
namespace valdetor.Engine.FilterAndCalculator.Filter.Time
{
	using System;

	/// <summary>
	/// Enum DeadlineSearchType
	/// </summary>
	public enum DeadlineSearchType
	{
		ActivityTimeGreaterThan = 0,
		ActivityDateGreaterThan = 1,
		ActivityTimeLessThan = 2,
		ActivityDateLessThan = 3,
		ActivityTimeSameDay = 4
	}
}
