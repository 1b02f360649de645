using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.FilterAndCalculator.Calculators;
using System;

namespace valdetor.Engine.FilterAndCalculator
{
    public class SubYearHelper
    {
        /// <summary>
        /// Unknown periods give 0, and PeriodYear is not handled here, so it also gives 0.
        /// </summary>
        public static int GetSubYear(DateTime date, DatePeriodEnum period) {
			return period switch {
				DatePeriodEnum.PeriodDay => date.DayOfYear,
				DatePeriodEnum.PeriodWeek => date.WeekNumber(),
				DatePeriodEnum.PeriodMonth => date.Month,
				DatePeriodEnum.PeriodQuarter => date.GetQuarter(),
				// Should never get here
				_ => 0,
			};
		}

		/// <summary>
		/// Returns the year of the RDDF database that this date falls into.
		/// which might be different from the calendar year for a given data
		/// </summary>
		/// <param name="date"></param>
		/// <param name="period"></param>
		/// <returns></returns>
		internal static int GetYear(DateTime date, DatePeriodEnum period)
		{
			// Week periods use the ISO week-year, so late December can fall in week 1 of the next
			// year, and early January in week 52 or 53 of the previous year.
			return period switch
			{
				DatePeriodEnum.PeriodDay => date.Year,
				DatePeriodEnum.PeriodWeek => date.WeekYear(),
				DatePeriodEnum.PeriodMonth => date.Year,
				DatePeriodEnum.PeriodQuarter => date.Year,
				// Should never get here
				_ => 0,
			};
		}
		/// <summary>
		/// Inverse of GetYear and GetSubYear; the year must be the ISO week-year when the period is
		/// weeks. Quarter 3 maps to month 7.
		/// </summary>
		public static DateTime ToDate(int year, int subYear, DatePeriodEnum period)
		{
			return period switch
			{
				DatePeriodEnum.PeriodDay => new DateTime(year, 1, 1).AddDays(subYear - 1),
				DatePeriodEnum.PeriodWeek => TimeExtension.GetWeekStartDate(year, subYear),
				DatePeriodEnum.PeriodMonth => new DateTime(year, subYear, 1),
				DatePeriodEnum.PeriodQuarter => new DateTime(year, (3 * (subYear - 1)) + 1, 1),
				_ => throw new ArgumentException("OverTimePeriod is invalid"),
			};
		}
	}
}
