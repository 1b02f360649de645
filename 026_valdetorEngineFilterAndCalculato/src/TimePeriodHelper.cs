/*
 * Converts a number of calendar periods into an approximate TimeSpan, counting years as 365 days
 * with no leap days.
 */
using valdetor.Engine.FilterAndCalculator.Calculators;
using System;

namespace valdetor.Engine.FilterAndCalculator
{
	public class TimePeriodHelper
	{
		public static TimeSpan GetTimeSpanFromPeriods(DatePeriodEnum overTimePeriod, int maxTimePeriods)
		{
			var timeSpan = TimeSpan.Zero;

			switch (overTimePeriod)
			{	
				case DatePeriodEnum.PeriodDay:
				{
					timeSpan = TimeSpan.FromDays(maxTimePeriods);
					break;
				}
				case DatePeriodEnum.PeriodWeek: 
				{
					timeSpan = TimeSpan.FromDays(maxTimePeriods * 7);
					break;
				}
				case DatePeriodEnum.PeriodMonth:
				{
					// A month counts as 365/12 days, so 6 months give 182.5 days, and a quarter
					// likewise counts as 91.25 days. Any other period leaves the result at zero.
					timeSpan = TimeSpan.FromDays(365.0 * maxTimePeriods / 12.0);
					break;
				}
				case DatePeriodEnum.PeriodQuarter:
				{
					timeSpan = TimeSpan.FromDays(365.0 * maxTimePeriods / 4.0);
					break;
				}
				case DatePeriodEnum.PeriodYear:
				{
					timeSpan = TimeSpan.FromDays(365 * maxTimePeriods);
					break;
				}
			}

			return timeSpan;
		}
	}
}
