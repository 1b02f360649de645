/*
 * Counts every event in the case view by the calendar year and month of its time, and returns a
 * table in chronological order with a label, the first day of that month, the count and the
 * month's share of all events. An empty view, a view with no events or a zero total each return
 * the same four-column table with no rows. Progress is reported once, at 100, after the rows are
 * filled. The calculator has no settings, so saving gives an empty string and loading ignores its
 * input.
 */
using System;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Frequency
{
    /// <summary>
    /// Used to calculate and return the frequency of events occurring during each individual month
    /// </summary>
    public class CalculatorEventFrequencyByMonth : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
    	/// <summary>
    	/// Event at occurs when progress has been changed.
    	/// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// No checks are made on the view, so any view is accepted.
        /// </summary>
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
            var dt = CreateTable();

            // Returns before any events are read when the view has no cases.
            if (caseView.Rows.Count == 0)
            {
                return EmptyTableReturn();
            }

            // The key holds both year and month, so the same month in two different years gives
            // two separate rows.
            var perMonth = caseView.GetAllEvents()
                .GroupBy(e => new
                {
                    e.Time.Year,
                    e.Time.Month
                })
                .Select(grp => new
                {
                    grp.Key.Year,
                    grp.Key.Month,
                    Count = grp.Count()
                })
                .ToArray();

            if (perMonth.Length == 0)
            {
                return EmptyTableReturn();
            }

#pragma warning disable CS0168 // Variable is declared but never used
            var log = caseView.CaseTable.Log;
#pragma warning restore CS0168 // Variable is declared but never used

            var totalCount = perMonth.Sum(p => p.Count);
            // Only reached with at least one group, each holding one or more events.
            if (totalCount == 0)
            {
                return EmptyTableReturn();
            }

            // Sorting is needed because grouping keeps the order in which each month was first met
            // among the events.
            var ordered = perMonth
                .OrderBy(p => p.Year)
                .ThenBy(p => p.Month);

            foreach (var item in ordered)
            {
                var newRow = dt.NewRow();

                // The month is padded to two digits, so month 4 shows as "04" after the year and a
                // dash.
                newRow["Month"] = $"{item.Year}-{item.Month:00}";
                newRow["Date"] = new DateTime(item.Year, item.Month, 1);
                newRow["Count"] = item.Count;
                // A fraction between 0 and 1, not a percentage: 3 of 12 events gives 0.25.
                newRow["Percent"] = (double)item.Count / (double)totalCount;

                dt.Rows.Add(newRow);
            }

            // A failing progress handler is logged so the computed table is still returned.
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
                    { "Month", typeof(string) },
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
            // Each call builds a fresh table, so callers never share one instance.
            return new CalculatorOutputBase(GetType().Name ?? "", null, CreateTable());
        }

        /// <summary>
        /// Nothing to save, as this calculator has no options.
        /// </summary>
        public string SaveSettingsToString()
        {
            return string.Empty;
        }

        public void LoadSettingsFromText(string text)
        {
        }
    }
}
