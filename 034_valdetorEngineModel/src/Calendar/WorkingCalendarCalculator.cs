using System;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Model.Calendar
{
    /// <summary>
    /// Provides methods for calculating durations that take working hours and calendar
    /// into account based on the super log's working calendar configuration.
    /// </summary>
    public static class WorkingCalendarCalculator
    {
        /// <summary>
        /// Calculates the duration between two timestamps, considering working calendar if configured.
        /// </summary>
        /// <param name="startTime">The start time of the duration.</param>
        /// <param name="endTime">The end time of the duration.</param>
        /// <param name="log">The super log containing working calendar configuration.</param>
        /// <param name="useWorkingCalendarOverride">Optional override to force working calendar calculation.</param>
        /// <returns>The duration as a TimeSpan.</returns>
        public static TimeSpan CalculateDuration(
            DateTime startTime,
            DateTime endTime,
            SuperLog log,
            bool? useWorkingCalendarOverride = null)
        {
            // A calendar-backed calculation needs both the decision and a calendar present; an
            // override of true without a calendar falls through to the plain difference.
            if (ShouldUseWorkingCalendar(log, useWorkingCalendarOverride) && log.WorkingCalendar != null)
            {
                return CalculateWorkingDuration(startTime, endTime, log.WorkingCalendar);
            }

            // A midnight timestamp is taken as date-only, so the whole result is rounded to whole
            // days, e.g. 1 Mar 00:00 to 3 Mar 15:00 gives 2 days.
            if (startTime.TimeOfDay == TimeSpan.Zero || endTime.TimeOfDay == TimeSpan.Zero)
            {
                return endTime.Date - startTime.Date;
            }
            else
            {
                return endTime - startTime;
            }
        }

        /// <summary>
        /// Calculates the exact duration between two timestamps, considering working calendar if configured.
        /// This method does NOT apply any date-boundary rounding - useful for metrics that need exact hour calculations.
        /// </summary>
        /// <param name="startTime">The start time of the duration.</param>
        /// <param name="endTime">The end time of the duration.</param>
        /// <param name="log">The super log containing working calendar configuration.</param>
        /// <param name="useWorkingCalendarOverride">Optional override to force working calendar calculation.</param>
        /// <returns>The exact duration as a TimeSpan.</returns>
        public static TimeSpan CalculateExactDuration(
            DateTime startTime,
            DateTime endTime,
            SuperLog log,
            bool? useWorkingCalendarOverride = null)
        {
            // Unlike CalculateDuration, null is rejected here up front instead of being
            // dereferenced later.
            ArgumentNullException.ThrowIfNull(log);

            if (ShouldUseWorkingCalendar(log, useWorkingCalendarOverride) && log.WorkingCalendar != null)
            {
                return CalculateWorkingDuration(startTime, endTime, log.WorkingCalendar);
            }

            // Raw timestamp difference - no date-boundary rounding
            return endTime - startTime;
        }

        /// <summary>
        /// Determines if the working calendar should be used based on the log configuration and override.
        /// </summary>
        public static bool ShouldUseWorkingCalendar(SuperLog log, bool? useWorkingCalendarOverride)
        {
            // If there's an explicit override, use it
            if (useWorkingCalendarOverride.HasValue)
            {
                // An explicit override wins even when the log has no calendar; the callers shown
                // here still check for null separately.
                return useWorkingCalendarOverride.Value;
            }

            // Otherwise, use the log's default setting
            if (log.WorkingCalendar != null && log.UseWorkingCalendarByDefault)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Calculates the actual working hours between two timestamps, excluding non-working days
        /// and non-working hours based on the provided working calendar.
        /// </summary>
        /// <param name="startTime">The start time of the duration.</param>
        /// <param name="endTime">The end time of the duration.</param>
        /// <param name="calendar">The working calendar to use for calculation.</param>
        /// <returns>The working duration as a TimeSpan.</returns>
        public static TimeSpan CalculateWorkingDuration(DateTime startTime, DateTime endTime, WorkingCalendar calendar)
        {
            // A reversed or empty range gives zero instead of a negative duration.
            if (startTime >= endTime)
                return TimeSpan.Zero;

            if (calendar == null || calendar.WeekSchedule == null || calendar.WeekSchedule.Count == 0)
            {
                // No calendar, use calendar hours
                return endTime - startTime;
            }

            var totalWorkingTime = TimeSpan.Zero;
            // Walks day by day, so the cost grows with the number of calendar days in the range.
            var currentDay = startTime.Date;

            // Iterate through each day from start to end
            while (currentDay <= endTime.Date)
            {
                if (IsWorkingDay(currentDay, calendar))
                {
                    // The indexer is safe here because IsWorkingDay returned true only for a
                    // weekday with an entry.
                    var daySchedule = calendar.WeekSchedule[currentDay.DayOfWeek];
                    if (daySchedule != null)
                    {
                        var dayStart = currentDay.AddHours(daySchedule.StartHour);
                        // AddHours(24) gives midnight of the next day, so a 0 to 24 schedule
                        // covers the whole day.
                        var dayEnd = currentDay.AddHours(daySchedule.EndHour);

                        // Determine actual start time for this day (could be mid-day if start time is later)
                        var actualDayStart = currentDay.Date == startTime.Date
                            ? Max(startTime, dayStart)
                            : dayStart;

                        // Determine actual end time for this day (could be mid-day if end time is earlier)
                        var actualDayEnd = currentDay.Date == endTime.Date
                            ? Min(endTime, dayEnd)
                            : dayEnd;

                        // Only count if there's actual overlap with working hours
                        if (actualDayEnd > actualDayStart)
                        {
                            totalWorkingTime += actualDayEnd - actualDayStart;
                        }
                    }
                }

                currentDay = currentDay.AddDays(1);
            }

            return totalWorkingTime;
        }

        /// <summary>
        /// Calculates working hours between two timestamps as a decimal number of hours.
        /// Useful for metrics that need fractional working hours.
        /// </summary>
        public static double CalculateWorkingDurationHours(DateTime startTime, DateTime endTime, WorkingCalendar calendar)
        {
            var duration = CalculateWorkingDuration(startTime, endTime, calendar);
            return duration.TotalHours;
        }

        /// <summary>
        /// Calculates working days between two timestamps based on the calendar.
        /// Returns fractional days based on working hours.
        /// </summary>
        public static double CalculateWorkingDurationDays(DateTime startTime, DateTime endTime, WorkingCalendar calendar, double hoursPerDay = 8)
        {
            var hours = CalculateWorkingDurationHours(startTime, endTime, calendar);
            // Divides by a fixed hours-per-day figure, not the calendar's own hours; 20 working
            // hours at the default 8 gives 2.5 days. A value of 0 gives infinity or NaN.
            return hours / hoursPerDay;
        }

        /// <summary>
        /// Checks if a given date is a working day according to the calendar.
        /// </summary>
        public static bool IsWorkingDay(DateTime date, WorkingCalendar calendar)
        {
            // A null calendar or schedule treats every day as a working day, but a weekday missing
            // from a present schedule is non-working.
            if (calendar == null || calendar.WeekSchedule == null)
                return true; // No calendar means all days are working days

            // Check if this day of week is a working day
            if (!calendar.WeekSchedule.TryGetValue(date.DayOfWeek, out var daySchedule))
                return false;

            if (daySchedule == null || !daySchedule.IsWorkingDay)
                return false;

            // Check non-working days (holidays)
            if (calendar.NonWorkingDays != null)
            {
                foreach (var nonWorkingDay in calendar.NonWorkingDays)
                {
                    if (nonWorkingDay.IsRecurring)
                    {
                        // For recurring days, only compare month and day
                        if (date.Month == nonWorkingDay.Date.Month && date.Day == nonWorkingDay.Date.Day)
                            return false;
                    }
                    else
                    {
                        // For specific dates, compare full date
                        if (date.Date == nonWorkingDay.Date.Date)
                            return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Counts the number of working days between two dates (inclusive).
        /// </summary>
        public static int CountWorkingDays(DateTime startDate, DateTime endDate, WorkingCalendar calendar)
        {
            // The time of day is ignored and both end dates are counted; a reversed range gives 0.
            if (startDate.Date > endDate.Date)
                return 0;

            var count = 0;
            var current = startDate.Date;

            while (current <= endDate.Date)
            {
                if (IsWorkingDay(current, calendar))
                {
                    count++;
                }
                current = current.AddDays(1);
            }

            return count;
        }

        /// <summary>
        /// Gets the next working day on or after the specified date.
        /// </summary>
        /// <param name="date">The starting date.</param>
        /// <param name="calendar">The working calendar.</param>
        /// <param name="maxDaysToSearch">Maximum days to search (default: 365).</param>
        /// <returns>The next working day, or the original date if no working day found within limit.</returns>
        public static DateTime GetNextWorkingDay(DateTime date, WorkingCalendar calendar, int maxDaysToSearch = 365)
        {
            var current = date.Date;

            // Bounded so a calendar with no working days can't loop forever.
            for (var i = 0; i < maxDaysToSearch; i++)
            {
                if (IsWorkingDay(current, calendar))
                    return current;

                current = current.AddDays(1);
            }

            // When nothing is found, the start date comes back, so callers can't tell this apart
            // from a real hit.
            return date.Date; // Fallback to original date
        }

        /// <summary>
        /// Gets the date that is a specified number of working days after the given date.
        /// </summary>
        /// <param name="date">The starting date.</param>
        /// <param name="workingDaysToAdd">Number of working days to add.</param>
        /// <param name="calendar">The working calendar.</param>
        /// <returns>The resulting date after adding the specified working days.</returns>
        public static DateTime AddWorkingDays(DateTime date, int workingDaysToAdd, WorkingCalendar calendar)
        {
            var current = date.Date;
            var added = 0;

            // Starts counting from the day after, so adding 0 returns the same date even if it is
            // not a working day. With no working days in the calendar this loop never ends, and a
            // negative count returns the date unchanged.
            while (added < workingDaysToAdd)
            {
                current = current.AddDays(1);
                if (IsWorkingDay(current, calendar))
                {
                    added++;
                }
            }

            return current;
        }

        private static DateTime Max(DateTime a, DateTime b) => a > b ? a : b;
        private static DateTime Min(DateTime a, DateTime b) => a < b ? a : b;
    }
}
