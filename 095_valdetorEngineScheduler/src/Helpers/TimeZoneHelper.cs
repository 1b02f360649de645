/*
 * Converts DateTime values between UTC and a system time zone named by id, and reads the current
 * time in such a zone by converting DateTime.UtcNow.
 */
using System;

namespace valdetor.Engine.Scheduler.Helpers
{
	public class TimeZoneHelper
	{
	    public const string UTC_TimeZone = "UTC";

		public static DateTime ConvertToUtcTime(DateTime datetime, string localTimezoneName)
		{
			// FindSystemTimeZoneById throws TimeZoneNotFoundException when no zone has this id.
			var timezoneInfo = TimeZoneInfo.FindSystemTimeZoneById(localTimezoneName);
			if (timezoneInfo != null)
				return TimeZoneInfo.ConvertTimeToUtc(datetime, timezoneInfo);
            throw new ArgumentException("Time Zone is invalid: '" + localTimezoneName + "', when calculating UTC  time");
        }

        public static DateTime ConvertFromUtcToLocalTime(DateTime datetime, string localTimezoneName)
		{
			var timezoneInfo = TimeZoneInfo.FindSystemTimeZoneById(localTimezoneName);
            ArgumentNullException.ThrowIfNull(localTimezoneName, "Time Zone is invalid: '" + localTimezoneName + "', when calculating local time");
            // SpecifyKind relabels the value as UTC without shifting it, because
            // ConvertTimeFromUtc throws on a value whose kind is Local.
            DateTime utcTime = DateTime.SpecifyKind(datetime, DateTimeKind.Utc);
            return TimeZoneInfo.ConvertTimeFromUtc(utcTime, timezoneInfo);
		}

		internal static DateTime? GetCurrentLocalTime(string localTimezoneName)
		{
			// Get the time in UTC
			var utcTime = DateTime.UtcNow;

            //Convert the UTC to Local time
            var localTime = ConvertFromUtcToLocalTime(utcTime, localTimezoneName);

			return localTime;
		}
	}
}
