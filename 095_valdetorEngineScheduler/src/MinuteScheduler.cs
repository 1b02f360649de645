using System.Text.Json.Serialization;
using valdetor.Engine.Scheduler.Helpers;
using valdetor.Engine.Scheduler.Models;
using Newtonsoft.Json;

namespace valdetor.Engine.Scheduler
{
	/// <summary>
	/// Scheduler that allows creating time based schedules every specified Minutes, shows only on minutes not seconds
	/// Maximum number of minutes between the notifications can be 60
	/// </summary>
	public class MinuteScheduler : SchedulerBase
	{
		/// <summary>
		/// The number of minutes between two notifications
		/// </summary>
		private int _intervalMinutes = 0;

		/// <summary>
		/// Kept within 1 to 60; the default 0 is never accepted by the setter, so an unset instance
		/// adds nothing.
		/// </summary>
		public int IntervalMinutes
		{
			get => _intervalMinutes;
			set
			{
				if (value <= 0 || value > 60)
					throw new System.ArgumentOutOfRangeException(
						"IntervalMinutes must be greater than 0 and less than or equal to 60");
				_intervalMinutes = value;

			}
		}

		public TimeSpan? StartTime { get; set; } //in local timezone

		public TimeSpan? EndTime { get; set; } //in local timezone
		public DayOfWeek[] Days { get; set; } = [];

		public override FrequencyType FrequencyType => FrequencyType.Minutely;

		public override DateTime CalculateNextScheduledTime(DateTime currentTimeLocal)
		{
			// The interval counts from the given time, not from StartTime, so runs are not aligned
			// to the window.
			DateTime nextTimeLocal = currentTimeLocal.AddMinutes(IntervalMinutes);

			// The window applies only when both ends are set. Example: StartTime 08:00, EndTime
			// 17:00, interval 30 at 16:50 gives 17:20, which moves to 08:00 next day.
			if (StartTime != null && EndTime != null)
			{
				var timeOfDay = nextTimeLocal.TimeOfDay;
				if (timeOfDay < StartTime.Value)
					nextTimeLocal = new DateTime(nextTimeLocal.Year, nextTimeLocal.Month, nextTimeLocal.Day)
						.Add(StartTime.Value);
				else if (timeOfDay > EndTime.Value)
					nextTimeLocal = new DateTime(nextTimeLocal.Year, nextTimeLocal.Month, nextTimeLocal.Day)
						.AddDays(1).Add(StartTime.Value);
			}

			if (Days == null || Days.Length == 0)
			{
				Days = new[]
				{
					DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday,
					DayOfWeek.Saturday, DayOfWeek.Sunday
				};
			}

			// On a skipped day the time resets to StartTime if set; otherwise the time of day is
			// kept.
			while (Days.Length != 0 && !Days.Contains(nextTimeLocal.DayOfWeek))
			{
				nextTimeLocal = nextTimeLocal.AddDays(1);

				if (StartTime != null)
					nextTimeLocal = new DateTime(nextTimeLocal.Year, nextTimeLocal.Month, nextTimeLocal.Day)
						.Add(StartTime.Value);
			}

			return SchedulerFactory.NormilizeTimeToZeroSeconds(nextTimeLocal);
		}
	}
}
