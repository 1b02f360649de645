using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using valdetor.Engine.Helpers;
using valdetor.Engine.Scheduler.Helpers;
using valdetor.Engine.Scheduler.Models;

namespace valdetor.Engine.Scheduler
{
	/// <summary>
	/// Base for all schedules; subclasses give the next local run time and the base turns it into
	/// UTC.
	/// </summary>
	public abstract class SchedulerBase
	{
		public abstract FrequencyType FrequencyType { get; }

		/// <summary>
		/// Calculates the next scheduled time based on the given current time in local time
		/// </summary>
		/// <param name="currentTimeLocal">The current time in local time</param>
		/// <returns>The next scheduled time in local time</returns>
		public abstract DateTime CalculateNextScheduledTime(DateTime currentTimeLocal);

		/// <summary>
		/// Calculates the next scheduled time based on the provided result.
		/// </summary>
		/// <param name="localTimezoneName">Local timezone where the CurrentTimeLocal and NextRunTimeLocal are set</param>
		/// <returns>Next runtime info in the UTC and local timezone</returns>
		public NextRuntimeResult NextScheduledTime(string localTimezoneName)
		{
			// The current time is read once, so both UTC and local values describe the same
			// instant.
			var result = new NextRuntimeResult();
			result.CurrentTimeUtc = DateTime.UtcNow;
			result.CurrentTimeLocal = TimeZoneHelper.ConvertFromUtcToLocalTime(result.CurrentTimeUtc, localTimezoneName);
			result.NextRunTimeLocal = CalculateNextScheduledTime(result.CurrentTimeLocal);
			// Conversion uses the time zone rules for the next run date, so a daylight saving
			// change between now and then is taken into account.
			result.NextRunTimeUtc = TimeZoneHelper.ConvertToUtcTime(result.NextRunTimeLocal, localTimezoneName);
			return result;
		}

		/// <summary>
		/// Load the scheduler settings from the JSON text
		/// </summary>
		/// <param name="jsonText">JSOn with the settings</param>
		public virtual void LoadSettings(string jsonText)
		{
			// Fills the existing instance, so properties absent from the JSON keep their current
			// values and go through the same setters, which can throw on out-of-range values.
			JsonConvert.PopulateObject(jsonText, this);
		}

		/// <summary>
		/// Serialize the scheduler into JSON text
		/// </summary>
		/// <returns>A JSON text that has the scheduler</returns>
		public virtual string SaveSettings()
		{
			return valdetor.Engine.Helpers.ValdetorJson.SerializeObject(this)!;
		}

		/// <summary>
		/// Same as <see cref="FindNextDateByDayOfTheWeek"/> but sets Monday as the specified day of the week
		/// </summary>
		public static DateTime FindNextMondayDate(DateTime? startDate = null)
		{
			return FindNextDateByDayOfTheWeek(DayOfWeek.Monday, startDate);
		}

		/// <summary>
		/// Finds the date according to the specified dayOfWeek in the next nearest week starting from the <see cref="startDate"/>
		/// </summary>
		/// <param name="dayOfWeek">Day of the week that the calculation should be based on, e.g. Monday</param>
		/// <param name="startDate">Nullable date, if null use today's date. Otherwise uses the specified date</param>
		/// <returns>The nearest <see cref="DateTime"/> when the specified <see cref="DayOfWeek"/> is known to be valid to run</returns>
		public static DateTime FindNextDateByDayOfTheWeek(DayOfWeek dayOfWeek, DateTime? startDate = null)
		{
			var today = startDate?.Date ?? DateTime.Today;
			// Adding 7 keeps the result non-negative; the result is 0 to 6, so a start date
			// already on dayOfWeek returns that date. Example: Wednesday to Monday gives (1 - 3 +
			// 7) % 7 = 5 days.
			var daysUntilMonday = ((int)dayOfWeek - (int)today.DayOfWeek + 7) % 7;
			return today.AddDays(daysUntilMonday);
		}
	}
}
