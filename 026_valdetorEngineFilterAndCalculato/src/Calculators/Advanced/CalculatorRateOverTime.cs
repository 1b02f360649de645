/*
 * Builds a time series that compares an aggregate over all cases with the same aggregate over the
 * cases that pass AttributeFilter, one row per day, week, month, quarter or year. Calculate checks
 * the settings with IsCaseViewValid, runs the filter, and hands both row sets to
 * CalculateLatePaymentsOverTime. That method takes each case's date from GetSelectedTime, groups
 * the cases by period, and reduces each group with SafeAggregate, which reads the same activity
 * and event selection as the date when the columns are event level. Settings are saved as a
 * two-element JSON string array holding this object's JSON and the filter's own settings.
 * LoadSettingsFromText expects that same shape. GetCasesSelectedByPeriod returns the cases behind
 * one period using the same period rules.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Advanced
{
    /// <summary>
    /// Calculates a rate for occurrences of conditions over time.
    /// An example of this might be the % of SAP cases that have material changes where the output would be an array of dates and percents.
    /// </summary>
    public class CalculatorRateOverTime : CalculatorBase, ICalculator<CalculatorRateOverTimeOutput>
    {
        /// <summary>
        /// Initializes a new instance of the CalculatorRateOverTime
        /// </summary>
        public CalculatorRateOverTime()
        {
            // AttributeFilter is get-only, so this instance lasts for the calculator's lifetime
            // and loading settings fills it in place rather than replacing it.
            AttributeFilter = new FilterAttribute();
        }

        /// <summary>
        /// This is the name of the date attribute used to build the rate per date calculation.  It technically is an attribute, but you can include an event name there to select a particular event field to use
        /// </summary>
        public string DateAttributeName { get; set; }

        /// <summary>
        /// This is the name of the activity to use to retrieve an event attribute time if the dateAttribute is not at a case level
        /// </summary>
        public string DateActivityName { get; set; }

        /// <summary>
        /// This allows you to decide whether the first or last of the events with the DateActivityName will be used for the attribute data
        /// </summary>
        public EventSelectionType ActivitySelectionType { get; set; }

        /// <summary>
        /// Over what time periods the date calculations will take place
        /// </summary>
        public DatePeriodEnum OverTimePeriod { get; set; }

        /// <summary>
        /// This is the calculate summary function needed to calculate the results for TimeRanges that are being passed in.  
        /// </summary>
        public EnumAggregateFunction Function { get; set; }

        /// <summary>
        /// This is the column name used as the value column for the given aggregate
        /// </summary>
        public string ValueColumnName { get; set; }

        /// <summary>
        /// This is the attribute filter that is used to determine if a given event we are looking at has a late payment.  
        /// The filter provides the ability to have a Calculate function data passed into.
        /// This CalculateFiltered function represent a sub case with the activity we are looking at
        /// Traditionally this filter can use AttributeCalculateConditionEnum.EventOccurredOfOtherActivityInList or AttributeCalculateConditionEnum.EventActualTimeSinceOccurrenceOfOtherActivity
        /// but more complex companies could involve the re-entry of a payment to make the payment deal with some of the complex tolerance rulesets.
        /// </summary>
        public FilterAttribute AttributeFilter { get; }

        /// <summary>
        /// Returns an english sentence indicating what operation this calculator performs
        /// </summary>
        /// <returns>An English translation of the calculation function</returns>
        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        /// <summary>
        /// This runs a series of checks to determine if the calculator can run with the given case view passed in.
        /// It is highly recommended that the calculator is able to then intelligently suggest a list of settings that would
        /// make this calculator able to calculate if the caseView is not appropriate.
        /// </summary>
        /// <param name="caseView">The case view the calculator is intended to run on</param>
        /// <returns>A ValidationAndSuggestionResult that contains a result of what needs to be done and whether this calculator passed validation on passed in view</returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        /// <summary>
        /// This starts the calculation on the given case view
        /// </summary>
        /// <param name="caseView">The case view the calculator works on</param>
        /// <returns>The calculator output containing the result and the rate over time table</returns>
        public CalculatorRateOverTimeOutput Calculate(SuperCaseView caseView)
        {
            // Function and OperatorName are set first so that every early return still reports
            // which aggregate was requested.
            var retVal = new CalculatorRateOverTimeOutput()
            {
                Function = this.Function,
                OperatorName = "CalculatorRateOverTime"
            };

            // Validation comes before any filtering. An invalid setup returns an empty table with
            // the right column types instead of throwing.
            var result = IsCaseViewValid(caseView);
            if (!result.IsOk)
            {
                retVal.Result = result;
                retVal.Tables = new DataTable[] { FillEmptyTable() };
                return retVal;
            }

            try
            {
                // queryResult is every case in the view and filteredQuery is the cases that pass
                // AttributeFilter; they become the totals and the filtered counts.
                var queryResult = caseView.Rows;
                var filteredQuery = AttributeFilter.Filter(caseView).Rows;
                var dateResult = CalculateLatePaymentsOverTime(caseView, filteredQuery, queryResult);
                retVal.Tables = new DataTable[] { dateResult };
                    
            }
            catch (FilterWarningException f)
            {
                ArgumentNullException.ThrowIfNull(retVal.Result);
                retVal.Result.AddWarningMessage(f.Message);

                return retVal;
            }
            catch (System.Exception ex)
            {
                // Any other failure is turned into a failed result with the message and an empty
                // typed table, and is also logged, so callers get an output rather than an
                // exception.
                retVal.Tables = new DataTable[] { FillEmptyTable() };
                retVal.Result = new CalculatorResult(false);
                retVal.Result.AddErrorMessage("CalculatorRateOverTime Error: " + ex.Message);
                Log.Error(ex, "CalculatorRateOverTime Error: " + ex.Message);
                return retVal;
            }

            try
            {
                // Only the success path reports 100; the early returns above exit without a
                // progress event. A throwing handler is logged and does not affect the output.
                ProgressEvent?.Invoke(100);
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, ex.Message ?? "");
            }

            return retVal;
        }

        /// <summary>
        /// Builds the result table with five columns in fixed positions: PeriodName, PeriodDate,
        /// TotalCount, FilteredCount and Rate. Rows are ordered by period over the periods that
        /// have at least one dated case in allQuery.
        /// </summary>
        private DataTable CalculateLatePaymentsOverTime(SuperCaseView caseView, IEnumerable<SuperCaseRow> subQuery, IEnumerable<SuperCaseRow> allQuery)
        {
            var dateResult = new DataTable("PaymentsOverTime");
            dateResult.Columns.Add("PeriodName", typeof(string));
            dateResult.Columns.Add("PeriodDate", typeof(DateTime));

            // With COUNT the two count columns are int, and AddOverTimeRow reads this column type
            // to decide whether to truncate the doubles it receives.
            if (Function == EnumAggregateFunction.COUNT)
            {
                dateResult.Columns.Add("TotalCount", typeof(int));
                dateResult.Columns.Add("FilteredCount", typeof(int));
            }
            else
            {
                dateResult.Columns.Add("TotalCount", typeof(double));
                dateResult.Columns.Add("FilteredCount", typeof(double));
            }

            dateResult.Columns.Add("Rate", typeof(double));

            // Only non-COUNT functions need a value column. If GetColumn finds nothing here,
            // SafeAggregate's null check throws inside its own try, so each group logs an error
            // and aggregates to 0.
            SuperColumn valueColumn = null;
            if (Function != EnumAggregateFunction.COUNT)
            {
                valueColumn = caseView.Log.GetColumn(ValueColumnName);
            }

            // The date column's Source decides in GetSelectedTime whether the date is read from
            // the case or from an event.
            var dateColumn = caseView.Log.GetColumn(DateAttributeName);
            ArgumentNullException.ThrowIfNull(dateColumn, nameof(dateColumn));

            // Each branch follows the same pattern: group both row sets by the period key, order
            // only the all-cases groups, then look up each period's filtered group. A period value
            // with no branch leaves the table with columns but no rows.
            switch (OverTimePeriod)
            {
                case DatePeriodEnum.PeriodDay:
                {
                    // Cases without a usable date are dropped. Keying on Date strips the time of
                    // day, so two cases on the same day at different hours share a group.
                    var subGrouped = subQuery
                        .Select((c) => new { c = c, date = GetSelectedTime(c, dateColumn) })
                        .Where((a) => a.date != null)
                        .GroupBy((a) => a.date.Value.Date, (c) => c.c)
                        .Select((grp) => new { Date = grp.Key.Date, Count = SafeAggregate(grp, valueColumn) }).ToArray();

                    var allGrouped = allQuery
                        .Select((c) => new { c = c, date = GetSelectedTime(c, dateColumn) })
                        .Where((a) => a.date != null)
                        .GroupBy((a) => a.date.Value.Date, (c) => c.c)
                        .Select((grp) => new { Date = grp.Key.Date, Count = SafeAggregate(grp, valueColumn) })
                        .OrderBy((p) => p.Date)
                        .ToArray();

                    // Rows come only from the all-cases groups, so a period that appears only
                    // among the filtered groups produces no row.
                    for (int i = 0; i < allGrouped.Length; i++)
                    {
                        var item = allGrouped[i];

                        var total = item.Count;
                        double count = 0;

                        // GroupBy keys are unique, so at most one filtered group matches; when
                        // none does, the period gets a filtered value of 0. This is a linear scan
                        // for each period.
                        var old = subGrouped.Where((p) => p.Date == item.Date).LastOrDefault();
                        if (old != null)
                        {
                            count = old.Count;
                        }

                        // The rate is filtered divided by total, for example 10 of 40 gives 0.25.
                        // A total of zero or below yields a rate of 0 instead of dividing.
                        double percent = 0;
                        if (total > 0)
                        {
                            percent = count / total;
                        }

                        // The label is the year, then the month and day each padded to two digits;
                        // PeriodDate is midnight of that day.
                        AddOverTimeRow(dateResult, $"{item.Date.Year}-{item.Date.Month:00}-{item.Date.Day:00}", item.Date, total, count, percent);

                    }

                    break;
                }
                case DatePeriodEnum.PeriodWeek:
                {
                    // Weeks are keyed by the date's calendar year paired with
                    // TimeExtension.WeekNumber, so the year in the key is the date's own year and
                    // not a week-based year.
                    var subGrouped = subQuery
                        .Select((c) => new { c = c, date = GetSelectedTime(c, dateColumn) })
                        .Where((a) => a.date != null)
                        .GroupBy((a) => new { Year = a.date.Value.Year, Week = TimeExtension.WeekNumber(a.date.Value) }, (c) => c.c)
                        .Select((grp) => new { Year = grp.Key.Year, Week = grp.Key.Week, Count = SafeAggregate(grp, valueColumn) })
                        .ToArray();

                    var allGrouped = allQuery
                        .Select((c) => new { c = c, date = GetSelectedTime(c, dateColumn) })
                        .Where((a) => a.date != null)
                        .GroupBy((a) => new { Year = a.date.Value.Year, Week = TimeExtension.WeekNumber(a.date.Value) }, (c) => c.c)
                        .Select((grp) => new { Year = grp.Key.Year, Week = grp.Key.Week, Count = SafeAggregate(grp, valueColumn) })
                        .OrderBy((p) => p.Year)
                        .ThenBy((p) => p.Week)
                        .ToArray();

                    for (int i = 0; i < allGrouped.Length; i++)
                    {
                        var week = allGrouped[i];

                        var total = week.Count;
                        double count = 0;

                        var old = subGrouped.Where((p) => p.Year == week.Year && p.Week == week.Week).LastOrDefault();
                        if (old != null)
                        {
                            count = old.Count;
                        }

                        double percent = 0;
                        if (total > 0)
                        {
                            percent = count / total;
                        }

                        // The label is the year and a two-digit week number, and PeriodDate comes
                        // from TimeExtension.GetWeekStartDate for that year and week.
                        AddOverTimeRow(dateResult, $"{week.Year}-{week.Week:00}", TimeExtension.GetWeekStartDate(week.Year, week.Week), total, count, percent);
                    }

                    break;
                }
                case DatePeriodEnum.PeriodMonth:
                {
                    // Months are keyed by calendar year and month number.
                    var subGrouped = subQuery
                        .Select((c) => new { c = c, date = GetSelectedTime(c, dateColumn) })
                        .Where((a) => a.date != null)
                        .GroupBy((a) => new { Year = a.date.Value.Year, Month = a.date.Value.Month }, (c) => c.c)
                        .Select((grp) => new { Year = grp.Key.Year, Month = grp.Key.Month, Count = SafeAggregate(grp, valueColumn) })
                        .ToArray();

                    var allGrouped = allQuery
                        .Select((c) => new { c = c, date = GetSelectedTime(c, dateColumn) })
                        .Where((a) => a.date != null)
                        .GroupBy((a) => new { Year = a.date.Value.Year, Month = a.date.Value.Month }, (c) => c.c)
                        .Select((grp) => new { Year = grp.Key.Year, Month = grp.Key.Month, Count = SafeAggregate(grp, valueColumn) })
                        .OrderBy((p) => p.Year)
                        .ThenBy((p) => p.Month)
                        .ToArray();

                    for (int i = 0; i < allGrouped.Length; i++)
                    {
                        var item = allGrouped[i];

                        var total = item.Count;
                        double count = 0;

                        var old = subGrouped.Where((p) => p.Year == item.Year && p.Month == item.Month).LastOrDefault();
                        if (old != null)
                        {
                            count = old.Count;
                        }

                        double percent = 0;
                        if (total > 0)
                        {
                            percent = count / total;
                        }

                        // PeriodDate is the first day of the month and the label is the year with
                        // a two-digit month.
                        AddOverTimeRow(dateResult, $"{item.Year}-{item.Month:00}", new DateTime(item.Year, item.Month, 1), total, count, percent);
                    }

                    break;
                }
                case DatePeriodEnum.PeriodQuarter:
                {
                    // Quarters are keyed by year and TimeExtension.GetQuarter of the date.
                    var subGrouped = subQuery
                        .Select((c) => new { c = c, date = GetSelectedTime(c, dateColumn) })
                        .Where((a) => a.date != null)
                        .GroupBy((a) => new { Year = a.date.Value.Year, Quarter = TimeExtension.GetQuarter(a.date.Value) }, (c) => c.c)
                        .Select((grp) => new { Year = grp.Key.Year, Quarter = grp.Key.Quarter, Count = SafeAggregate(grp, valueColumn) })
                        .ToArray();

                    var allGrouped = allQuery
                        .Select((c) => new { c = c, date = GetSelectedTime(c, dateColumn) })
                        .Where((a) => a.date != null)
                        .GroupBy((a) => new { Year = a.date.Value.Year, Quarter = TimeExtension.GetQuarter(a.date.Value) }, (c) => c.c)
                        .Select((grp) => new { Year = grp.Key.Year, Quarter = grp.Key.Quarter, Count = SafeAggregate(grp, valueColumn) })
                        .OrderBy((p) => p.Year)
                        .ThenBy((p) => p.Quarter)
                        .ToArray();

                    for (int i = 0; i < allGrouped.Length; i++)
                    {
                        var item = allGrouped[i];

                        var total = item.Count;
                        double count = 0;

                        var old = subGrouped.Where((p) => p.Year == item.Year && p.Quarter == item.Quarter).LastOrDefault();
                        if (old != null)
                        {
                            count = old.Count;
                        }

                        double percent = 0;
                        if (total > 0)
                        {
                            percent = count / total;
                        }

                        // The quarter's first month is 3 × quarter − 2, so quarter 1 maps to
                        // January and quarter 3 to July. The label pads the quarter to two digits,
                        // so quarter 3 prints as 03.
                        AddOverTimeRow(dateResult, $"{item.Year}-{item.Quarter:00}", new DateTime(item.Year, (3 * item.Quarter) - 2, 1), total, count, percent);
                    }

                    break;
                }
                case DatePeriodEnum.PeriodYear:
                {
                    // Years use a single-field key; PeriodDate below is the first day of that
                    // year.
                    var subGrouped = subQuery
                        .Select((c) => new { c = c, date = GetSelectedTime(c, dateColumn) })
                        .Where((a) => a.date != null)
                        .GroupBy((a) => new { Year = a.date.Value.Year }, (c) => c.c)
                        .Select((grp) => new { Year = grp.Key.Year, Count = SafeAggregate(grp, valueColumn) })
                        .ToArray();

                    var allGrouped = allQuery
                        .Select((c) => new { c = c, date = GetSelectedTime(c, dateColumn) })
                        .Where((a) => a.date != null)
                        .GroupBy((a) => new { Year = a.date.Value.Year }, (c) => c.c)
                        .Select((grp) => new { Year = grp.Key.Year, Count = SafeAggregate(grp, valueColumn) })
                        .OrderBy((p) => p.Year)
                        .ToArray();

                    for (int i = 0; i < allGrouped.Length; i++)
                    {
                        var item = allGrouped[i];

                        var total = item.Count;
                        double count = 0;

                        var old = subGrouped.Where((p) => p.Year == item.Year).LastOrDefault();
                        if (old != null)
                        {
                            count = old.Count;
                        }

                        double percent = 0;
                        if (total > 0)
                        {
                            percent = count / total;
                        }

                        AddOverTimeRow(dateResult, $"{item.Year}", new DateTime(item.Year, 1, 1), total, count, percent);
                    }

                    break;
                }
            }

            return dateResult;
        }

        /// <summary>
        /// Returns the date that places a case in a period, or null when it can't be read. The
        /// as-cast also turns a value of any other type into null, which drops the case from
        /// grouping.
        /// </summary>
        private DateTime? GetSelectedTime(SuperCaseRow c, SuperColumn dateColumn)
        {
            if (dateColumn.Source == SourceEnum.Case)
            {
                // Case-level columns are read directly by DateAttributeName.
                return c.GetValue(DateAttributeName) as DateTime?;
            }

            // Event-level dates need an activity to pick the event from; without one, or without a
            // column name, no date exists for the case.
            if (string.IsNullOrEmpty(DateActivityName) || string.IsNullOrEmpty(dateColumn.ColumnName))
            {
                return null;
            }

            // Reads the column from the first or last event of DateActivityName, as chosen by
            // ActivitySelectionType.
            return c.GetEventValue(dateColumn.ColumnName, DateActivityName, ActivitySelectionType) as DateTime?;
        }

        /// <summary>
        /// Reduces a group of cases to one number with Function. COUNT needs no column; the other
        /// functions read numbers from the value column, converting TimeSpans to hours. Every
        /// failure, missing column or empty set of values gives 0, so one bad group doesn't stop
        /// the table.
        /// </summary>
        private double SafeAggregate(IEnumerable<SuperCaseRow> superCases, SuperColumn valueColumn)
        {
            try
            {
                if (Function == EnumAggregateFunction.COUNT)
                {
                    return superCases.Count();
                }

                // Throwing here lands in the catch below, so a missing value column ends as a
                // logged error and a 0.
                ArgumentNullException.ThrowIfNull(valueColumn, nameof(valueColumn));

                IEnumerable<double> values;

                // Case-level values are read from the case itself; event-level values come from
                // the same activity and First or Last choice used for the date.
                if (valueColumn.Source == SourceEnum.Case)
                {
                    if (valueColumn.DataType == TypeEnum.TimeSpan)
                    {
                        // TimeSpans become hours, so 90 minutes adds 1.5. Null values are skipped
                        // rather than counted as zero.
                        values = superCases
                            .Select((c) => new { c, value = c.GetValue(valueColumn.ColumnName) })
                            .Where((a) => a.value != null)
                            .Select((a) => ((TimeSpan)a.value).TotalHours);
                    }
                    else
                    {
                        values = superCases
                            .Where((c) => c.GetValue(valueColumn.ColumnName) != null)
                            .Select((c) => (double)c.GetValue(valueColumn.ColumnName));
                    }
                }
                else
                {
                    // Event values need DateActivityName just as event dates do; without it the
                    // aggregate is 0.
                    if (string.IsNullOrEmpty(DateActivityName) || string.IsNullOrEmpty(valueColumn.ColumnName))
                    {
                        return 0;
                    }

                    if (valueColumn.DataType == TypeEnum.TimeSpan)
                    {
                        values = superCases
                            .Select((c) => new { c, value = c.GetEventValue(valueColumn.ColumnName, DateActivityName, ActivitySelectionType) })
                            .Where((a) => a.value != null)
                            .Select((a) => ((TimeSpan)a.value).TotalHours);
                    }
                    else
                    {
                        values = superCases
                            .Select((c) => new { c, value = c.GetEventValue(valueColumn.ColumnName, DateActivityName, ActivitySelectionType) })
                            .Where((a) => a.value != null)
                            .Select((a) => (double)a.value);
                    }
                }

                // A group where every value is null aggregates to 0, and so does any Function not
                // listed in the switch.
                if (values.Any())
                {
                    switch (Function)
                    {
                        case EnumAggregateFunction.COUNT:
                            return values.Count();

                        case EnumAggregateFunction.SUM:
                            return values.Sum();

                        case EnumAggregateFunction.MEAN:
                            return valdetor.Engine.SuperMath.SuperStatistics.Mean(values.ToArray());

                        case EnumAggregateFunction.MAX:
                            return valdetor.Engine.SuperMath.SuperStatistics.Max(values.ToArray());

                        case EnumAggregateFunction.MIN:
                            return valdetor.Engine.SuperMath.SuperStatistics.Min(values.ToArray());

                        case EnumAggregateFunction.MEDIAN:
                            return valdetor.Engine.SuperMath.SuperStatistics.Median(values.ToArray());
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "SafeAggregate Error: " + ex.Message);
            }

            return 0;
        }

        /// <summary>
        /// Writes one row by column position, so the table must have the five-column layout built
        /// above. The rate is computed by the caller and passed in.
        /// </summary>
        private static void AddOverTimeRow(DataTable table, string text, DateTime date, double totalCount, double lateCount, double percent)
        {
            DataRow row = table.NewRow();

            row[0] = text;
            row[1] = date;

            // With int count columns the doubles are cast, which drops any fraction, for example
            // 12.7 becomes 12.
            if (table.Columns[2].DataType == typeof(int))
            {
                row[2] = (int)totalCount;
                row[3] = (int)lateCount;
            }
            else
            {
                row[2] = totalCount;
                row[3] = lateCount;
            }

            row[4] = percent;
            table.Rows.Add(row);
        }

        private static void CleanupTable(DataTable table)
        {
            List<DataRow> badRows = new List<DataRow>();
            var caseCounts = table.AsEnumerable().Select((p) => p.Field<int>(2)).ToArray();
            var mean = SuperStatistics.Mean(caseCounts);
            var std = SuperStatistics.StandardDeviation(caseCounts, mean);

            var minCasesAtStart = Math.Max(mean - (3 * std), mean / 20);

            for (int i = 0; i < table.Rows.Count; i++)
            {
                var row = table.Rows[i];
                var count = (int)row[2];

                if (count < minCasesAtStart)
                {
                    badRows.Add(row);
                }
                else break;
            }

            for (int i = table.Rows.Count - 1; i >= 0; i--)
            {
                var row = table.Rows[i];
                var count = (int)row[2];

                if (count < minCasesAtStart)
                {
                    badRows.Add(row);
                }
                else break;
            }

            foreach (DataRow row in badRows)
            {
                try
                {
                    table.Rows.Remove(row);
                }
                catch { }
            }
        }

        private DataTable FillDummyTable()
        {
            var table = new DataTable("RateOverTime");
            table.Columns.Add("PeriodName", typeof(string));
            table.Columns.Add("PeriodDate", typeof(DateTime));
            if (Function == EnumAggregateFunction.COUNT)
            {
                table.Columns.Add("TotalCount", typeof(int));
                table.Columns.Add("FilteredCount", typeof(int));
            }
            else
            {
                table.Columns.Add("TotalCount", typeof(double));
                table.Columns.Add("FilteredCount", typeof(double));
            }

            table.Columns.Add("Rate", typeof(double));
            table.Columns.Add("Cases", typeof(SuperCaseView));

            table.Columns.Add("PeriodName", typeof(string));
            table.Columns.Add("PeriodDate", typeof(DateTime));
            if (Function == EnumAggregateFunction.COUNT)
            {
                table.Columns.Add("TotalCount", typeof(int));
                table.Columns.Add("FilteredCount", typeof(int));
            }
            else
            {
                table.Columns.Add("TotalCount", typeof(double));
                table.Columns.Add("FilteredCount", typeof(double));
            }
            table.Columns.Add("Rate", typeof(double));
            table.Columns.Add("Cases", typeof(SuperCaseView));

            Random rnd = new Random();

            DateTime date = new DateTime(2019, 1, 1);
            for (int i = 0; i < 24; i++)
            {
                double total;
                double rand;

                if (Function == EnumAggregateFunction.COUNT)
                {
                    total = rnd.Next(12000, 13000);
                    rand = (int)((double)total * GetSmallerRandomValue());
                }
                else
                {
                    total = (double)rnd.Next(20000, 30000);
                    rand = (double)total * GetSmallerRandomValue();
                }

                AddOverTimeRow(table, $"{date.Date.Year}-{date.Date.Month:00}-{date.Date.Day:00}", date.Date, rand, total);

                date = date.AddMonths(1);
            }

            return table;
        }

        /// <summary>
        /// Gives the column layout of CalculateLatePaymentsOverTime's table with no rows, so error
        /// outputs keep the same schema and types for COUNT and for the other functions.
        /// </summary>
        private DataTable FillEmptyTable()
        {
            var table = new DataTable("RateOverTime");
            table.Columns.Add("PeriodName", typeof(string));
            table.Columns.Add("PeriodDate", typeof(DateTime));
            if (Function == EnumAggregateFunction.COUNT)
            {
                table.Columns.Add("TotalCount", typeof(int));
                table.Columns.Add("FilteredCount", typeof(int));
            }
            else
            {
                table.Columns.Add("TotalCount", typeof(double));
                table.Columns.Add("FilteredCount", typeof(double));
            }
            table.Columns.Add("Rate", typeof(double));

            return table;
        }

        private static double GetSmallerRandomValue()
        {
            Random rnd = new Random();
            var adjust = 0.9 - (rnd.NextDouble() * 0.1);
            return adjust;
        }

        private void AddOverTimeRow(DataTable table, string text, DateTime date, double totalCount, double FilteredCount)
        {
            DataRow row = table.NewRow();

            row[0] = text;
            row[1] = date;

            if (Function == EnumAggregateFunction.COUNT)
            {
                row[2] = (int)totalCount;
                row[3] = (int)FilteredCount;
            }
            else
            {
                row[2] = totalCount;
                row[3] = FilteredCount;
            }

            double percent = 0;
            if (totalCount > 0)
            {
                percent = FilteredCount / totalCount;
            }

            row[4] = percent;
            table.Rows.Add(row);
        }

        /// <summary>
        /// Event that is fired when the calculation progress changes.
        /// This event can be used while calculating in a multi-thread environment.  
        /// One thread calls the Calculate function and the other thread will reference this event to monitor the status.
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Checks only the settings against the view's columns, not the data. Each failure returns
        /// straight away with a single message.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            // Built as not OK so that every early return below carries a failing result; only the
            // final line reports success.
            var retVal = new CalculatorResult(false);
            if (string.IsNullOrEmpty(DateAttributeName))
            {
                retVal.AddErrorMessage("DateAttributeName must have a value");
                return retVal;
            }

            // A date attribute the log doesn't contain adds a warning, not an error, to the result
            // built above.
            if (!caseView.Log.HasColumn(DateAttributeName))
            {
                return retVal.AddWarningMessage("Attribute " + DateAttributeName + " couldn't be found");
            }

            var dateColumn = caseView.Log.GetColumn(DateAttributeName);
            ArgumentNullException.ThrowIfNull(dateColumn, nameof(dateColumn));

            // Event-level dates need an activity name and a First or Last choice, which
            // GetSelectedTime passes to GetEventValue.
            if (dateColumn.Source == SourceEnum.Event)
            {
                if (string.IsNullOrEmpty(DateActivityName))
                {
                    retVal.AddErrorMessage("ActivityName must have a value when DateAttributeName is an activity column");
                    return retVal;
                }

                if (this.ActivitySelectionType != EventSelectionType.First && this.ActivitySelectionType != EventSelectionType.Last)
                {
                    retVal.AddErrorMessage("ActivitySelectionType must be First or Last when DateAttributeName is an activity column");
                    return retVal;
                }
            }

            // A fresh result is returned, so no messages from the checks above carry over to
            // success.
            return new CalculatorResult(true);
        }

        /// <summary>
        /// Serializes and saves the settings of this calculator into a JSON string.
        /// The settings of the Filter that this filter uses will be appended to the string
        /// </summary>
        /// <returns>A JSON string representation of the settings of this calculator</returns>
        public string SaveSettingsToString()
        {
            // Element 0 holds this calculator's own JSON and element 1 holds the filter's settings
            // string; LoadSettingsFromText reads them back in that order.
            string[] retVal = new string[] { ValdetorJson.SerializeObject(this), AttributeFilter.SaveSettingsToString() };
            return ValdetorJson.SerializeObject(retVal);
        }

        /// <summary>
        /// Deserializes the JSON string and populates the settings into this calculator.
        /// The settings of any sub filters will also be populated accordingly
        /// </summary>
        /// <param name="text">A JSON string containing the settings of this calculator</param>
        /// <exception cref="CalculatorException">Thrown when deserialization fails</exception>
        public void LoadSettingsFromText(string text)
        {
            // Anything other than a string array of at least two elements raises
            // CalculatorException; the plain-object JSON form is not accepted.
            var resultArray = JsonConvert.DeserializeObject<string[]>(text);

            if (resultArray == null || resultArray.Length < 2)
            {
                throw new CalculatorException("Failed to deserialize settings - invalid JSON format");
            }

            // Deserializing into a temporary instance lets only the six settings below be copied,
            // leaving event subscribers and the existing filter object untouched.
            var filter = JsonConvert.DeserializeObject<CalculatorRateOverTime>(resultArray[0]);

            if (filter == null)
            {
                throw new CalculatorException("Failed to deserialize CalculatorRateOverTime settings");
            }

            this.DateAttributeName = filter.DateAttributeName;
            this.DateActivityName = filter.DateActivityName;
            this.ActivitySelectionType = filter.ActivitySelectionType;
            this.OverTimePeriod = filter.OverTimePeriod;
            this.Function = filter.Function;
            this.ValueColumnName = filter.ValueColumnName;

            // The filter instance is reused because the property is get-only, so its settings are
            // loaded into it in place.
            this.AttributeFilter.LoadSettingsFromText(resultArray[1]);
        }

        /// <summary>
        /// Lists the names of every DateTime column in the log, whether case or event level, for
        /// use as DateAttributeName.
        /// </summary>
        public static string[] GetValidDateAttributeNames(SuperCaseView caseView)
        {
            var validColumns = (from column in caseView.Log.GetAllColumns() where column.DataType == TypeEnum.DateTime select column.ColumnName).ToArray();
            return validColumns;
        }

        public static SuperColumn[] GetValidDateSuperColumns(SuperCaseView caseView)
        {
            var validColumns = (from column in caseView.Log.GetAllColumns() where column.DataType == TypeEnum.DateTime select column).ToArray();
            return validColumns;
        }

        /// <summary>
        /// Lists each distinct activity name across all events in the view, for use as
        /// DateActivityName.
        /// </summary>
        public static string[] GetValidActivities(SuperCaseView caseView)
        {
            var activities = caseView.GetAllEvents().Select((p) => p.Activity).Distinct().ToArray();
            return activities;
        }

        /// <summary>
        /// Only First and Last are offered, the same two values IsCaseViewValid accepts for
        /// event-level dates.
        /// </summary>
        public static EventSelectionType[] GetValidActivitySelectionTypes()
        {
            var selectionTypes = new EventSelectionType[] { EventSelectionType.First, EventSelectionType.Last };
            return selectionTypes;
        }

        /// <summary>
        /// Offers only COUNT and SUM, although SafeAggregate also handles MEAN, MAX, MIN and
        /// MEDIAN.
        /// </summary>
        public static EnumAggregateFunction[] GetValidEnumSummaryFunctions()
        {
            var enumSummaryFunctions = new EnumAggregateFunction[] { EnumAggregateFunction.COUNT, EnumAggregateFunction.SUM };
            return enumSummaryFunctions;
        }

        /// <summary>
        /// Returns the names of visible Int32, Double and TimeSpan columns;
        /// GetValidValueSuperColumns applies the same test but returns the columns themselves.
        /// </summary>
        public static string[] GetValidValueColumns(SuperCaseView caseView)
        {
            var validColumns = (from column in caseView.Log.GetAllColumns() where (column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Double || column.DataType == TypeEnum.TimeSpan) && !column.Hidden select column.ColumnName).ToArray();
            return validColumns;
        }

        public static SuperColumn[] GetValidValueSuperColumns(SuperCaseView caseView)
        {
            var validColumns = (from column in caseView.Log.GetAllColumns() where (column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Double || column.DataType == TypeEnum.TimeSpan) && !column.Hidden select column).ToArray();
            return validColumns;
        }

        /// <summary>
        /// Returns the cases that fall in the same period as selectedDate, using the same date
        /// lookup and period keys as the table build. This lets a table row's PeriodDate be turned
        /// back into its cases.
        /// </summary>
        public SuperCaseView GetCasesSelectedByPeriod(DateTime selectedDate, SuperCaseView caseView, bool showFilteredData)
        {
            IEnumerable<SuperCaseRow> query;

            IEnumerable<SuperCaseRow> subQuery;

            // showFilteredData picks the cases that pass AttributeFilter, matching FilteredCount;
            // otherwise all cases, matching TotalCount.
            if (showFilteredData)
            {
                subQuery = AttributeFilter.Filter(caseView).Rows;
            }
            else
            {
                subQuery = caseView.Rows;
            }
            // An unknown date attribute returns an empty view over the same case table instead of
            // throwing.
            var dateColumn = caseView.Log.GetColumn(DateAttributeName);
            if (dateColumn == null)
            {
                return new SuperCaseView(caseView.CaseTable, new List<SuperCaseRow>());
            }

            switch (OverTimePeriod)
            {
                case DatePeriodEnum.PeriodDay:
                {
                    query = subQuery
                        .Select((c) => new { c = c, date = GetSelectedTime(c, dateColumn) })
                        .Where((a) => (a.date != null && a.date.Value.Date == selectedDate.Date))
                        .Select((a) => a.c);

                    break;
                }
                case DatePeriodEnum.PeriodWeek:
                {
                    // The match needs both the same calendar year and the same
                    // TimeExtension.WeekNumber, mirroring the week grouping key.
                    query = subQuery
                        .Select((c) => new { c = c, date = GetSelectedTime(c, dateColumn) })
                        .Where((a) => (a.date != null && a.date.Value.Year == selectedDate.Year && TimeExtension.WeekNumber(a.date.Value) == TimeExtension.WeekNumber(selectedDate)))
                        .Select((a) => a.c);

                    break;
                }
                case DatePeriodEnum.PeriodMonth:
                {
                    query = subQuery
                        .Select((c) => new { c = c, date = GetSelectedTime(c, dateColumn) })
                        .Where((a) => (a.date != null && a.date.Value.Year == selectedDate.Year && a.date.Value.Month == selectedDate.Month))
                        .Select((a) => a.c);

                    break;
                }
                case DatePeriodEnum.PeriodQuarter:
                {
                    query = subQuery
                        .Select((c) => new { c = c, date = GetSelectedTime(c, dateColumn) })
                        .Where((a) => (a.date != null && a.date.Value.Year == selectedDate.Year && TimeExtension.GetQuarter(a.date.Value) == TimeExtension.GetQuarter(selectedDate)))
                        .Select((a) => a.c);

                    break;
                }
                case DatePeriodEnum.PeriodYear:
                {
                    query = subQuery
                        .Select((c) => new { c = c, date = GetSelectedTime(c, dateColumn) })
                        .Where((a) => (a.date != null && a.date.Value.Year == selectedDate.Year))
                        .Select((a) => a.c);

                    break;
                }
                // A period value with no branch returns an empty view, just as
                // CalculateLatePaymentsOverTime produces no rows for it.
                default:
                {
                    return new SuperCaseView(caseView.CaseTable, new List<SuperCaseRow>());
                }
            }

            return new SuperCaseView(caseView.CaseTable, query);
        }
    }
}
