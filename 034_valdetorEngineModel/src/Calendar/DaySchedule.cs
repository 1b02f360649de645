using System;

namespace valdetor.Engine.Model.Calendar
{
    /// <summary>
    /// Represents the working hours for a single day.
    /// </summary>
    [Serializable]
    public class DaySchedule
    {
        /// <summary>
        /// Whether this day is a working day.
        /// </summary>
        public bool IsWorkingDay { get; set; }

        /// <summary>
        /// Start hour of the working day (0-23). For example, 8 for 8:00 AM.
        /// </summary>
        public int StartHour { get; set; }

        /// <summary>
        /// End hour of the working day (0-24). For example, 17 for 5:00 PM.
        /// </summary>
        public int EndHour { get; set; }

        /// <summary>
        /// Default constructor for serialization.
        /// </summary>
        public DaySchedule()
        {
        }

        /// <summary>
        /// Constructor for creating a working day schedule.
        /// </summary>
        /// <param name="startHour">Start hour (0-23).</param>
        /// <param name="endHour">End hour (0-24).</param>
        public DaySchedule(int startHour, int endHour)
        {
            // Hours are not checked, so an EndHour at or before StartHour gives zero or negative
            // working hours.
            IsWorkingDay = true;
            StartHour = startHour;
            EndHour = endHour;
        }

        /// <summary>
        /// Creates a schedule for a non-working day.
        /// </summary>
        public static DaySchedule Closed()
        {
            // Start and end stay 0; only the IsWorkingDay flag matters for a closed day.
            return new DaySchedule
            {
                IsWorkingDay = false
            };
        }

        /// <summary>
        /// Calculates the number of working hours per day.
        /// </summary>
        public int WorkingHoursPerDay
        {
            get
            {
                if (!IsWorkingDay)
                    return 0;
                // Whole hours only, e.g. 9 to 17 gives 8; the day can't end on a half hour.
                return EndHour - StartHour;
            }
        }
    }
}
