using System;
using System.Data;
using System.Globalization;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Frequency
{
    /// <summary>
    /// Used to calculate and return the frequency of events occurring during each individual week
    /// </summary>
    public class CalculatorEventFrequencyByWeek : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
    	/// <summary>
    	/// Event at occurs when progress has been changed.
    	/// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(BlockResultTypeEnum.Success);
        }

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        /// <summary>
        /// Performs the calculation.
        /// </summary>
        /// <param name="caseView" type="valdetor.Engine.Model.Super.SuperCaseView">
        /// <para>
        /// Used to restrict the set of cases selected for the calculation.
        /// </para>
        /// </param>
        /// <returns>
        /// <para>
        /// An instance of the valdetor.Engine.FilterAndCalculator.CalculatorOutputBase class
        /// </para>
        /// </returns>
        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            // The early exits return a fresh empty table rather than this one.
            var dt = CreateTable();

            if (caseView.Rows.Count == 0)
            {
                return EmptyTableReturn();
            }

            // Group events by ISO-like week using Invariant culture
            var cal = CultureInfo.InvariantCulture.Calendar;
            // Weeks are numbered with CalendarWeekRule.FirstDay and Monday as the first day, so
            // week 1 is whatever partial week holds January 1. Events are keyed by their calendar
            // year, not by a week-based year, so late-December days stay in the old year.
            var perWeek = caseView.GetAllEvents()
                .Select(e => new { e, calendar = cal })
                .Select(a => new { a, weekOfYear = a.calendar.GetWeekOfYear(a.e.Time, CalendarWeekRule.FirstDay, DayOfWeek.Monday) })
                .GroupBy(a => new { Year = a.a.e.Time.Year, Week = a.weekOfYear }, a => a.a.e)
                .Select(grp => new
                {
                    grp.Key.Year,
                    grp.Key.Week,
                    Count = grp.Count()
                })
                .ToArray();

            if (perWeek.Length == 0)
            {
                return EmptyTableReturn();
            }

#pragma warning disable CS0168 // Variable is declared but never used
            var log = caseView.CaseTable.Log;
#pragma warning restore CS0168 // Variable is declared but never used

            // As with months, Percent is a fraction of all events and sums to 1.
            var totalCount = perWeek.Sum(p => p.Count);
            if (totalCount == 0)
            {
                return EmptyTableReturn();
            }

            var ordered = perWeek
                .OrderBy(p => p.Year)
                .ThenBy(p => p.Week);

            foreach (var item in ordered)
            {
                var newRow = dt.NewRow();

                // Format: YYYY-WNN
                newRow["Week"] = $"{item.Year}-W{item.Week:00}";

                // Compute the starting date (Monday) of that ISO-like week
                var jan1 = new DateTime(item.Year, 1, 1);
                // The C# % operator keeps the sign of the left side, so this offset is always
                // between -6 and 0: it moves back from January 1 to the Monday on or before it.
                // For example, if January 1 is a Wednesday, the result is (1 - 3 - 7) % 7 = -2.
                int daysOffset = ((int)DayOfWeek.Monday - (int)jan1.DayOfWeek - 7) % 7;
                var firstMonday = jan1.AddDays(daysOffset);
                // Week N starts (N-1)*7 days after that Monday. For week 1 this date can fall in
                // the previous December.
                var weekStart = firstMonday.AddDays((item.Week - 1) * 7);

                newRow["Date"] = weekStart;
                newRow["Count"] = item.Count;
                newRow["Percent"] = (double)item.Count / (double)totalCount;

                dt.Rows.Add(newRow);
            }

            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message ?? "");
            }

            return new CalculatorOutputBase(GetType().Name ?? "", null, dt);
        }

        /// <summary>
        /// Creates the output table for the calculator
        /// </summary>
        private static DataTable CreateTable()
        {
            var dt = new DataTable
            {
                Columns =
                {
                    { "Week", typeof(string) },
                    { "Date", typeof(DateTime) },
                    { "Count", typeof(long) },
                    { "Percent", typeof(double) }
                }
            };

            return dt;
        }

        /// <summary>
        /// Returns an empty table output
        /// </summary>
        private CalculatorOutputBase EmptyTableReturn()
        {
            return new CalculatorOutputBase(GetType().Name ?? "", null, CreateTable());
        }

        public string SaveSettingsToString()
        {
            return string.Empty;
        }

        public void LoadSettingsFromText(string text)
        {
        }
    }
}
