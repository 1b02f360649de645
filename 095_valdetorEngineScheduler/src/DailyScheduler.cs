/*
 * Finds the next daily run in local time: tomorrow once today's TimeOfDay has passed, then the
 * next allowed weekday, at TimeOfDay with zero seconds.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using valdetor.Engine.Scheduler.Helpers;
using valdetor.Engine.Scheduler.Models;
using Newtonsoft.Json;

namespace valdetor.Engine.Scheduler
{
	public class DailyScheduler : SchedulerBase
	{
		public DayOfWeek[] Days { get; set; } = [];

		/// <summary>
		/// The local time when the schedule will run
		/// </summary>
		public TimeOnly TimeOfDay { get; set; }

		public override FrequencyType FrequencyType => FrequencyType.Daily;

		public override DateTime CalculateNextScheduledTime(DateTime currentTimeLocal)
		{
			// Reaching the time counts as passed: at 09:00:30 with TimeOfDay 09:00 the run moves
			// to tomorrow.
			if (TimeOnly.FromDateTime(currentTimeLocal) >= TimeOfDay)
			{
				currentTimeLocal = currentTimeLocal.AddDays(1);
			}
			// A null or empty list is replaced by all seven days and kept on the object.
			if (Days == null || Days.Length == 0)
			{
				Days = new[]
				{
					DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday,
					DayOfWeek.Saturday, DayOfWeek.Sunday
				};
			}
			while (!Days.Contains(currentTimeLocal.DayOfWeek))
			{
				currentTimeLocal = currentTimeLocal.AddDays(1);
			}

			return SchedulerFactory.NormilizeTimeToZeroSeconds(new DateTime(currentTimeLocal.Year,
				currentTimeLocal.Month, currentTimeLocal.Day, TimeOfDay.Hour,
				TimeOfDay.Minute, 0));
		}
	}
}
