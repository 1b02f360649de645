using System;

namespace valdetor.Engine.Model.Calendar
{
    /// <summary>
    /// Represents a specific date that is not a working day (e.g., holidays, company shutdowns).
    /// </summary>
    [Serializable]
    public class NonWorkingDay
    {
        /// <summary>
        /// The date that is not a working day.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// The name or reason for the non-working day (e.g., "Christmas Day", "New Year's Day").
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Whether this non-working day recurs every year on the same date.
        /// </summary>
        public bool IsRecurring { get; set; }

        /// <summary>
        /// Default constructor for serialization.
        /// </summary>
        public NonWorkingDay()
        {
        }

        /// <summary>
        /// Constructor for creating a non-working day.
        /// </summary>
        public NonWorkingDay(DateTime date, string name, bool isRecurring = false)
        {
            // For recurring days only the month and day of Date are used, and for one-off days
            // only the date part.
            Date = date;
            Name = name;
            IsRecurring = isRecurring;
        }
    }
}
