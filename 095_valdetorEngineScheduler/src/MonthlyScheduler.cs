using System.Text.Json.Serialization;
using valdetor.Engine.Scheduler.Helpers;
using valdetor.Engine.Scheduler.Models;
using Newtonsoft.Json;

namespace valdetor.Engine.Scheduler
{
	public class MonthlyScheduler : SchedulerBase
	{
		public int[] Days { get; set; } = [];


		/// <summary>
		/// The local time when the schedule will run
		/// </summary>
		public TimeOnly TimeOfDay { get; set; }

		public bool IncludeLastDayOfMonth { get; set; }

		public override FrequencyType FrequencyType => FrequencyType.Monthly;

		/// <summary>
		/// Days must hold valid days of the month; a day past the month's length throws from the
		/// DateTime constructor.
		/// </summary>
		public override DateTime CalculateNextScheduledTime(DateTime currentTimeLocal)
		{
			// At least one day or the last-day flag is required.
			if (Days.Length == 0 && !IncludeLastDayOfMonth)
			{
				throw new ArgumentException("IncludeLastDayOfMonth is false and Days.Length == 0");
			}

			if (Days.Length == 0 && IncludeLastDayOfMonth)
			{
				DateTime currentLast =
					new DateTime(currentTimeLocal.Year, currentTimeLocal.Month,
						System.DateTime.DaysInMonth(currentTimeLocal.Year, currentTimeLocal.Month));

				// Unlike the other branch, an exact match on TimeOfDay is still returned, and the
				// result keeps its seconds.
				if (currentTimeLocal <= currentLast.Add(TimeOfDay.ToTimeSpan()))
				{
					return new DateTime(currentLast.Year, currentLast.Month, currentLast.Day, TimeOfDay.Hour,
						TimeOfDay.Minute, TimeOfDay.Second);
				}

				// AddMonths clamps the day, so the real month length is looked up again: 31 Jan
				// becomes 28 or 29 Feb, then stays at that day count.
				DateTime nextLast = currentLast.AddMonths(1);
				int daysInNextLastMonth = System.DateTime.DaysInMonth(nextLast.Year, nextLast.Month);
				return new DateTime(nextLast.Year, nextLast.Month, daysInNextLastMonth, TimeOfDay.Hour, TimeOfDay.Minute,
					TimeOfDay.Second);
			}
			// Sorted so First() below is the earliest day for the following month.
			List<int> daysOfMonth = Days.OrderBy(p => p).ToList();
			if (IncludeLastDayOfMonth)
			{
				// The last day is taken from the current month only; next month reuses the list
				// built here.
				int lastDayOfMonth = System.DateTime.DaysInMonth(currentTimeLocal.Year, currentTimeLocal.Month);
				if (!daysOfMonth.Contains(lastDayOfMonth))
					daysOfMonth.Add(lastDayOfMonth);
			}

			// set the nextScheduleTime to max date
			// for each day in days if containing days - it has to be sorted
			// set the scheduleTime based on current date and day of the month
			// if the scheduleTime >= currentTimeLocal and scheduleTime < than nextScheduleTime - update nextScheduleTime
			var nextScheduleTime = System.DateTime.MaxValue;
			// Picks the earliest day this month not before the current time.
			foreach (var day in daysOfMonth)
			{
				var scheduleTime = new DateTime(currentTimeLocal.Year, currentTimeLocal.Month, day, TimeOfDay.Hour,
					TimeOfDay.Minute, TimeOfDay.Second);
				if (scheduleTime >= currentTimeLocal && scheduleTime < nextScheduleTime)
					nextScheduleTime = scheduleTime;
			}

			if (nextScheduleTime == System.DateTime.MaxValue)
			{
				// Calculated the schedule date for the next month
				DateTime nextMonth = currentTimeLocal.AddMonths(1);
				// Takes the smallest day in the list for next month.
				nextScheduleTime = new DateTime(nextMonth.Year, nextMonth.Month, daysOfMonth.First(), TimeOfDay.Hour,
					TimeOfDay.Minute, TimeOfDay.Second);
			}

			return SchedulerFactory.NormilizeTimeToZeroSeconds(nextScheduleTime);
		}
	}
}
