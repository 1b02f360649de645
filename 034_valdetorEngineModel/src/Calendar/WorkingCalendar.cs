using System;
using System.Collections.Generic;

namespace valdetor.Engine.Model.Calendar
{
    /// <summary>
    /// Represents a working calendar that defines working hours and non-working days.
    /// Used for computing business hours vs calendar hours in duration calculations.
    /// </summary>
    [Serializable]
    public class WorkingCalendar
    {
        /// <summary>
        /// Name of the working calendar (e.g., "Standard Business Hours", "24/7 Operations").
        /// </summary>
        public string Name { get; set; } = "Default";

        /// <summary>
        /// Working hours schedule by day of week. Keys are DayOfWeek enum values.
        /// Contains non-null collection after construction and after deserialization.
        /// </summary>
        public Dictionary<DayOfWeek, DaySchedule> WeekSchedule { get; set; }

        /// <summary>
        /// List of specific dates that are non-working days (holidays, company shutdowns, etc.).
        /// Contains non-null collection after construction and after deserialization.
        /// </summary>
        public List<NonWorkingDay> NonWorkingDays { get; set; }

        /// <summary>
        /// Default constructor that initializes collections. Required for deserialization.
        /// </summary>
        public WorkingCalendar()
        {
            // Starts with no days scheduled; IsWorkingDay treats a missing weekday as non-working,
            // while CalculateWorkingDuration treats an empty schedule as "count every calendar
            // hour".
            WeekSchedule = new Dictionary<DayOfWeek, DaySchedule>();
            NonWorkingDays = new List<NonWorkingDay>();
        }

        /// <summary>
        /// Creates a default working calendar with Monday-Friday 9am-5pm (40 hours/week).
        /// </summary>
        public static WorkingCalendar CreateDefault()
        {
            // Five days of 9 to 17 gives 5 × 8 = 40 hours a week.
            return new WorkingCalendar
            {
                Name = "Standard Business Hours",
                WeekSchedule = new Dictionary<DayOfWeek, DaySchedule>
                {
                    { DayOfWeek.Sunday, DaySchedule.Closed() },
                    { DayOfWeek.Monday, new DaySchedule(9, 17) },
                    { DayOfWeek.Tuesday, new DaySchedule(9, 17) },
                    { DayOfWeek.Wednesday, new DaySchedule(9, 17) },
                    { DayOfWeek.Thursday, new DaySchedule(9, 17) },
                    { DayOfWeek.Friday, new DaySchedule(9, 17) },
                    { DayOfWeek.Saturday, DaySchedule.Closed() }
                },
                NonWorkingDays = new List<NonWorkingDay>()
            };
        }

        /// <summary>
        /// Creates a 24/7 working calendar for organizations that operate around the clock.
        /// All days have 24 working hours per day (168 hours/week).
        /// </summary>
        public static WorkingCalendar Create24x7()
        {
            // 7 × 24 = 168 hours; the end hour 24 reaches midnight of the next day.
            return new WorkingCalendar
            {
                Name = "24/7 Operations",
                WeekSchedule = new Dictionary<DayOfWeek, DaySchedule>
                {
                    { DayOfWeek.Sunday, new DaySchedule(0, 24) },
                    { DayOfWeek.Monday, new DaySchedule(0, 24) },
                    { DayOfWeek.Tuesday, new DaySchedule(0, 24) },
                    { DayOfWeek.Wednesday, new DaySchedule(0, 24) },
                    { DayOfWeek.Thursday, new DaySchedule(0, 24) },
                    { DayOfWeek.Friday, new DaySchedule(0, 24) },
                    { DayOfWeek.Saturday, new DaySchedule(0, 24) }
                },
                NonWorkingDays = new List<NonWorkingDay>()
            };
        }

        /// <summary>
        /// Creates a working calendar with custom weekday hours (Monday-Friday).
        /// </summary>
        /// <param name="startHour">Start hour (0-23).</param>
        /// <param name="endHour">End hour (0-24).</param>
        /// <param name="name">Optional name for the calendar.</param>
        public static WorkingCalendar CreateCustomWeekday(int startHour, int endHour, string name = "Custom Business Hours")
        {
            // Weekends closed; the hours are passed on without checks to every weekday.
            return new WorkingCalendar
            {
                Name = name,
                WeekSchedule = new Dictionary<DayOfWeek, DaySchedule>
                {
                    { DayOfWeek.Sunday, DaySchedule.Closed() },
                    { DayOfWeek.Monday, new DaySchedule(startHour, endHour) },
                    { DayOfWeek.Tuesday, new DaySchedule(startHour, endHour) },
                    { DayOfWeek.Wednesday, new DaySchedule(startHour, endHour) },
                    { DayOfWeek.Thursday, new DaySchedule(startHour, endHour) },
                    { DayOfWeek.Friday, new DaySchedule(startHour, endHour) },
                    { DayOfWeek.Saturday, DaySchedule.Closed() }
                },
                NonWorkingDays = new List<NonWorkingDay>()
            };
        }

        /// <summary>
        /// Calculates the total working hours per week based on the schedule.
        /// </summary>
        public int TotalWorkingHoursPerWeek
        {
            get
            {
                var total = 0;
                // Days missing from the schedule add nothing, and holidays are ignored, so this is
                // a nominal weekly total.
                foreach (var day in WeekSchedule.Values)
                {
                    total += day.WorkingHoursPerDay;
                }
                return total;
            }
        }

        /// <summary>
        /// Adds a non-working day (e.g., holiday) to the calendar.
        /// </summary>
        public void AddHoliday(DateTime date, string name, bool isRecurring = false)
        {
            // Duplicates are not rejected; a repeated date changes nothing in IsWorkingDay because
            // the first match already returns.
            NonWorkingDays.Add(new NonWorkingDay(date, name, isRecurring));
        }

        /// <summary>
        /// Sets the working hours for a specific day of the week.
        /// </summary>
        public void SetDaySchedule(DayOfWeek dayOfWeek, int startHour, int endHour)
        {
            // Replaces any existing entry for that weekday.
            WeekSchedule[dayOfWeek] = new DaySchedule(startHour, endHour);
        }

        /// <summary>
        /// Sets a day to non-working (closed).
        /// </summary>
        public void SetDayClosed(DayOfWeek dayOfWeek)
        {
            WeekSchedule[dayOfWeek] = DaySchedule.Closed();
        }
    }
}
