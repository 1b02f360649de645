using System;

namespace valdetor.Studio.Types
{
    /// <summary>
    /// Calendar ranges relative to a given date, as the date pre-selectors offer them. Each range
    /// runs from its first day to its last day, both as dates without a time.
    /// </summary>
    public static class ValdetorDateRangeHelper
    {
        public static (DateTime StartDate, DateTime EndDate) GetThisMonthRange(DateTime date)
        {
            var start = new DateTime(date.Year, date.Month, 1);
            return (start, start.AddMonths(1).AddDays(-1));
        }

        public static (DateTime StartDate, DateTime EndDate) GetLastMonthRange(DateTime date)
        {
            return GetThisMonthRange(date.AddMonths(-1));
        }

        public static (DateTime StartDate, DateTime EndDate) GetThisYearRange(DateTime date)
        {
            return (new DateTime(date.Year, 1, 1), new DateTime(date.Year, 12, 31));
        }

        public static (DateTime StartDate, DateTime EndDate) GetLastYearRange(DateTime date)
        {
            return GetThisYearRange(date.AddYears(-1));
        }

        /// <summary>
        /// The months before the given date: from the same day x months earlier up to the date.
        /// </summary>
        public static (DateTime StartDate, DateTime EndDate) GetPastXMonthsRange(DateTime date, int months)
        {
            return (date.Date.AddMonths(-months), date.Date);
        }
    }
}
