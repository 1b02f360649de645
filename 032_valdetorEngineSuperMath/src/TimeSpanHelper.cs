using System;
using System.Linq;

namespace valdetor.Engine.SuperMath
{
	/// <summary>
	/// Turns durations into numbers in a chosen unit, and picks the unit that suits a set of
	/// durations best.
	/// </summary>
	public static class TimeSpanHelper
	{
		/// <summary>
		/// The duration as a number in the given unit: a week is 7 days, a month a twelfth of a
		/// 365-day year. Automatic takes the best unit for this one value; a type that is no
		/// unit (TimeSpan, None, DateTime, ...) gives null.
		/// </summary>
		public static double? GetTimeValueByType(this TimeSpan timeSpan, TimeSpanDurationTypeEnum durationType)
		{
			switch (durationType)
			{
				case TimeSpanDurationTypeEnum.Milliseconds:
					return timeSpan.TotalMilliseconds;
				case TimeSpanDurationTypeEnum.Minutes:
					return timeSpan.TotalMinutes;
				case TimeSpanDurationTypeEnum.Hours:
					return timeSpan.TotalHours;
				case TimeSpanDurationTypeEnum.Days:
					return timeSpan.TotalDays;
				case TimeSpanDurationTypeEnum.Weeks:
					return timeSpan.TotalDays / 7;
				case TimeSpanDurationTypeEnum.Months:
					return timeSpan.TotalDays / (365.0 / 12);
				case TimeSpanDurationTypeEnum.Years:
					return timeSpan.TotalDays / 365;
				case TimeSpanDurationTypeEnum.Seconds:
					return timeSpan.TotalSeconds;
				case TimeSpanDurationTypeEnum.Automatic:
					return timeSpan.GetTimeValueByType(BestTimeSpanDurationType(new[] { timeSpan }));
				default:
					return null;
			}
		}

		/// <summary>
		/// The unit for a set of durations, chosen from the longest one: under a minute gives
		/// Seconds, under an hour Minutes, then Hours, Days, Weeks (up to a twelfth of a year),
		/// Months (up to a year), else Years.
		/// </summary>
		public static TimeSpanDurationTypeEnum BestTimeSpanDurationType(TimeSpan[] timeSpans)
		{
			double maxSeconds = timeSpans.Length == 0 ? 0 : timeSpans.Max(t => Math.Abs(t.TotalSeconds));
			if (maxSeconds < 60)
				return TimeSpanDurationTypeEnum.Seconds;
			if (maxSeconds < 3600)
				return TimeSpanDurationTypeEnum.Minutes;
			if (maxSeconds < 24 * 3600.0)
				return TimeSpanDurationTypeEnum.Hours;
			if (maxSeconds < 7 * 24 * 3600.0)
				return TimeSpanDurationTypeEnum.Days;
			if (maxSeconds < 365 * 24 * 3600.0 / 12)
				return TimeSpanDurationTypeEnum.Weeks;
			if (maxSeconds < 365 * 24 * 3600.0)
				return TimeSpanDurationTypeEnum.Months;
			return TimeSpanDurationTypeEnum.Years;
		}

		/// <summary>
		/// The same for a column's raw values: entries that are not durations (null, DBNull) are
		/// left out.
		/// </summary>
		public static TimeSpanDurationTypeEnum BestTimeSpanDurationType(object[] values)
		{
			return BestTimeSpanDurationType(values.OfType<TimeSpan>().ToArray());
		}
	}
}
