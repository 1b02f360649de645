/*
 * Finds the next hourly run in local time at StartingMinute, advancing an hour at a time until the
 * date falls on an allowed weekday; a null or empty Days list becomes all seven days.
 */
using System.Text.Json.Serialization;
using valdetor.Engine.Scheduler.Helpers;
using valdetor.Engine.Scheduler.Models;
using Newtonsoft.Json;

namespace valdetor.Engine.Scheduler
{
	public class HourlyScheduler : SchedulerBase
	{
		/// <summary>
		/// The minute of the hour when the schedule will run
		/// </summary>
		private int _startingMinute;

		public int StartingMinute
		{
			get => _startingMinute;
			set
			{
				if (value < 0 || value > 59)
				{
					throw new System.ArgumentOutOfRangeException(
						"StartingMinute can have value in the range from 0 to 59");
				}

				_startingMinute = value;
			}
		}

		public override FrequencyType FrequencyType => FrequencyType.Hourly;

		public DayOfWeek[] Days { get; set; } = [];

		public override DateTime CalculateNextScheduledTime(DateTime currentTimeLocal)
		{
			// At 10:15 with StartingMinute 15 the next run is 11:15; at 10:14 it stays 10:15.
			if (currentTimeLocal.Minute >= StartingMinute)
			{
				currentTimeLocal = currentTimeLocal.AddHours(1);
			}

			if (Days == null || Days.Length == 0)
			{
				Days = new[]
				{
					DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday,
					DayOfWeek.Saturday, DayOfWeek.Sunday
				};
			}

			// Hourly steps mean a skip lands on the first hour of the next allowed day, for
			// example Monday 00:30.
			while (!Days.Contains(currentTimeLocal.DayOfWeek))
			{
				currentTimeLocal = currentTimeLocal.AddHours(1);
			}

			return SchedulerFactory.NormilizeTimeToZeroSeconds(new DateTime(currentTimeLocal.Year,
				currentTimeLocal.Month, currentTimeLocal.Day,
				currentTimeLocal.Hour, StartingMinute, 0));
		}
	}
}
