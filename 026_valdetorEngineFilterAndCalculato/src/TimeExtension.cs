/*
 * Date helpers for quarters and ISO 8601 weeks, whose weeks start on Monday and may belong to the
 * neighbouring year.
 */
using System;
using System.Globalization;

namespace valdetor.Engine.FilterAndCalculator
{
	public static class TimeExtension
	{
		public static int GetQuarter(this DateTime date)
		{
			// Integer division maps months 1–3 to 1, months 4–6 to 2, and so on up to 4.
			return (date.Month + 2) / 3;
		}

		public static int WeekNumber(this DateTime time)
		{
			return ISOWeek.GetWeekOfYear(time);
		}

		public static int WeekYear(this DateTime time)
		{
			return ISOWeek.GetYear(time);
		}

		public static DateTime GetWeekStartDate(this int year, int weekNumber)
		{
			return ISOWeek.ToDateTime(year, weekNumber, DayOfWeek.Monday);
		}
	}
}
