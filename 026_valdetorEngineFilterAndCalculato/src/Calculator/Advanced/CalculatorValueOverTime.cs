/*
 * Builds a time series from a case view by giving each case one date and one value, putting it in
 * a year and sub-year period, and aggregating each period. The date comes from a case attribute,
 * or from the first or last event of one activity. The aggregate is a count, or a sum, mean, max,
 * min or median of a numeric or TimeSpan column. Calculate validates the settings, runs the
 * optional filter list, and calls InitializeValues to set a lower date bound from the latest date
 * and MaxTimePeriods. It then runs one of two lazy queries, groups the results by period, writes a
 * gap-filled period table and summarizes it in a statistics table. The query lambdas read
 * _minAllowedDate when they are enumerated, so InitializeValues must run before the ToArray call.
 * Settings round-trip through JSON, and the filter list travels as a nested string in
 * FilterListSettings.
 */
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Types;
using valdetor.Model.SuperExtension;
using valdetor.SuperLogging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Advanced
{
    /// <summary>
    /// One instance holds both the user settings and the date bounds of the current run, so every
    /// Calculate call overwrites the bounds of the previous one.
    /// </summary>
    public class CalculatorValueOverTime : CalculatorBase, ICalculator<OutputValueOverTime>
    {
        /// <summary>
        /// Column names of the period table built by CreateTable; FillDataTable writes these
        /// columns and FillStatisticsTable reads back the value column.
        /// </summary>
        public const string PeriodDateColumnName = "PeriodDate";
        public const string PeriodYearColumnName = "Year";
        public const string PeriodSubYearColumnName = "SubYear";
        public const string TableValueColumnName = "Value";
        /// <summary>
        /// The statistics table has one row per statistic, with its label in Name and its number in
        /// Value.
        /// </summary>
        public const string StatsColumnName = "Name";
        public const string StatsValueColumnName = "Value";
        /// <summary>
        /// Labels written into the Name column of the statistics table, one row each, in this
        /// order.
        /// </summary>
        public const string MeanColumnName = "Mean";
        public const string MedianColumnName = "Median";
        public const string StdevColumnName = "Stdev";
        public const string MaxColumnName = "Max";
        public const string SampleCountColumnName = "SampleCount";
        /// <summary>
        /// Inclusive lower date bound read by both query methods; InitializeValues resets it to
        /// MinValue on each run and raises it only when MaxTimePeriods is positive and the computed
        /// span is above zero.
        /// </summary>
        private DateTime _minAllowedDate = DateTime.MinValue;
        /// <summary>
        /// Latest date among the cases, found in InitializeValues and used only as the base that
        /// _minAllowedDate is counted back from.
        /// </summary>
        private DateTime _maxAllowedDate = DateTime.MaxValue;

        public string DateAttributeName { get; set; }

        public string DateActivityName { get; set; }

        /// <summary>
        /// Chooses which event of DateActivityName supplies a case's date when the date column
        /// comes from events; validation accepts only First or Last.
        /// </summary>
        public EventSelectionType ActivitySelectionType { get; set; } = EventSelectionType.Last;

        public DatePeriodEnum OverTimePeriod { get; set; } = DatePeriodEnum.PeriodMonth;

        /// <summary>
        /// Number of periods kept, counted back from the latest period and including it; zero or
        /// less turns the date limit off.
        /// </summary>
        public int MaxTimePeriods { get; set; } = 12;

        /// <summary>
        /// Count and RowCount both count rows per period and need no ValueColumnName; every other
        /// function reads the value column.
        /// </summary>
        public EnumAggregateFunction Function { get; set; } = EnumAggregateFunction.Count;

        public string ValueColumnName { get; set; }

        /// <summary>
        /// Unit that TimeSpan values are converted to before they are aggregated as doubles.
        /// </summary>
        public TimeSpanDurationTypeEnum TimespanAggregateDurationType { get; set; } = TimeSpanDurationTypeEnum.Days;

        /// <summary>
        /// Not serialized directly; SaveSettingsToString stores the filter list's own settings
        /// string in FilterListSettings instead.
        /// </summary>
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        public string FilterListSettings { get; set; }

        /// <summary>
        /// Raised once, with 100, at the end of a successful Calculate; an exception thrown by a
        /// handler is logged and does not stop the result being returned.
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        /// <summary>
        /// Checks the settings against the log's columns and returns on the first error it finds. A
        /// null DateAttributeName throws instead of adding a message.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var result = new CalculatorResult(BlockResultTypeEnum.Success);
            ArgumentNullException.ThrowIfNull(DateAttributeName, nameof(DateAttributeName));

            var log = caseView.CaseTable.Log;
            if (!log.HasColumn(DateAttributeName))
            {
                result.AddErrorMessage("DateAttributeName: " + DateAttributeName + " doesn't exist.");
                return result;
            }
            var column = log.GetColumn(DateAttributeName);
            ArgumentNullException.ThrowIfNull(column, nameof(column));
            if (column.DataType != TypeEnum.DateTime)
            {
                result.AddErrorMessage($"Column(DateAttributeName).DataType: {column.DataType} should be DateTime.");
                return result;
            }
            // Event-sourced dates need an activity name and a First or Last choice so that each
            // case gets exactly one event date.
            if (column.Source == SourceEnum.Event)
            {
                if (string.IsNullOrEmpty(DateActivityName))
                {
                    result.AddErrorMessage("DateActivityName must be set when DateAttributeName is an activity column");
                    return result;
                }
                if (ActivitySelectionType != EventSelectionType.First && ActivitySelectionType != EventSelectionType.Last)
                {
                    result.AddErrorMessage("ActivitySelectionType must be First or Last");
                    return result;
                }
            }
            // The value column is checked only for functions that read it; count functions skip
            // this block.
            if (Function != EnumAggregateFunction.Count && Function != EnumAggregateFunction.RowCount)
            {
                if (string.IsNullOrEmpty(ValueColumnName))
                {
                    result.AddErrorMessage("ValueColumnName must be set if not using Count as aggregate function");
                    return result;
                }
                if (!log.HasColumn(ValueColumnName))
                {
                    result.AddErrorMessage("ValueColumnName: " + ValueColumnName + " doesn't exist.");
                    return result;
                }
                var valueColumn = log.GetColumn(ValueColumnName);
                ArgumentNullException.ThrowIfNull(valueColumn, nameof(valueColumn));
                switch (valueColumn.DataType)
                {
                    case TypeEnum.Int32:
                    case TypeEnum.Int64:
                    case TypeEnum.Single:
                    case TypeEnum.Double:
                    case TypeEnum.TimeSpan:
                        break;
                    default:
                        result.AddErrorMessage($"Not a valid value column type: {valueColumn.ColumnName}, DataType: {valueColumn.DataType}");
                        return result;
                }
            }

            return new CalculatorResult(true);
        }

        public OutputValueOverTime Calculate(SuperCaseView caseView)
        {
            // Any exception below is logged and turned into an empty result that carries the error
            // message and the exception.
            try
            {
                // Validation runs on the unfiltered view, before the filter list is applied.
                var result = IsCaseViewValid(caseView);
                if (!result.IsOk)
                {
                    return EmptyResult(result);
                }

                // The type of the Value column depends on Function, so the table is created from
                // the current settings.
                var table = CreateTable();

                if (FilterList.List.Count > 0)
                {
                    // Apply the case view filter plugins.
                    caseView = FilterList.Execute(caseView);
                }


                // The date window is computed on the filtered view, so its latest date comes from
                // the cases that remain after filtering.
                result = InitializeValues(caseView);
                if (!result.IsOk)
                {
                    return EmptyResult(result);
                }

                var dateColumn = caseView.Log.GetColumn(DateAttributeName);
                ArgumentNullException.ThrowIfNull(dateColumn, nameof(dateColumn));
                // The query is chosen by where the date column lives: case attributes are read
                // directly, event attributes go through the first or last event lookup.
                IEnumerable<ValueItem> valueItems;
                if (dateColumn.Source == SourceEnum.Case)
                {
                    valueItems = GetTimeCaseAttributeQuery(caseView);
                }
                else
                {
                    valueItems = GetTimeEventAttributeQuery(caseView);
                }

                // Materializes the lazy query here, after InitializeValues has set the bound that
                // its Where clauses read.
                var queryResult = valueItems.ToArray();
                SuperColumn valueColumn = null;
                if (Function != EnumAggregateFunction.Count && Function != EnumAggregateFunction.RowCount)
                {
                    valueColumn = caseView.Log.GetColumn(ValueColumnName);
                    ArgumentNullException.ThrowIfNull(valueColumn, nameof(valueColumn));
                }

                // Groups items by their (Year, SubYear) key and aggregates each group; for
                // example, three cases in the same period give a Count value of 3.
                var groupedQueryResult = queryResult
                    .GroupBy(c => new { c.Year, c.SubYear })
                    .Select(grp => new ValueItem
                    {
                        Year = grp.Key.Year,
                        SubYear = grp.Key.SubYear,
                        Value = Aggregate(grp, valueColumn)
                    }).ToArray();

                // Writes one row per period from the earliest to the latest group, leaving Value
                // empty in periods that have no group.
                FillDataTable(groupedQueryResult, table);

               var    statsTable = CreateStatsTable(valueColumn);

                // Count results sit in an int column, so their statistics are read as int; other
                // functions use a double column.
                if (Function == EnumAggregateFunction.Count || Function == EnumAggregateFunction.RowCount)
                {
                    FillStatisticsTable<int>(table, statsTable, valueColumn);
                }
                else
                {
                    // A failure while computing the statistics of double values is logged and not
                    // rethrown, so the period table is still returned.
                    try
                    {
                        FillStatisticsTable<double>(table, statsTable, valueColumn);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Couldn't fill Statistics table");
                    }
                }

                var returnvalue = new OutputValueOverTime();
                returnvalue.OverTimePeriod = OverTimePeriod;
                returnvalue.Function = Function;
                returnvalue.GroupArray = groupedQueryResult;
                returnvalue.Tables = new DataTable[] { table, statsTable };

                try
                {
                    ProgressEvent?.Invoke(100);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, ex.Message??"");
                }

                return returnvalue;
            }
            catch (Exception exception)
            {
                Log.Error(exception, "CalculatorCasesByCategoryOverTime.Calculate Error: " + exception.Message);
                return EmptyResultWithError("CalculatorCasesByCategoryOverTime - Unknown System Error", exception);
            }
        }

        /// <summary>
        /// Collects every non-null Value of the period table that is of type T, then appends five
        /// statistics rows. Gap periods have DBNull and are skipped, so values 2, empty and 4 give
        /// SampleCount 2 and Mean 3.
        /// </summary>
        private void FillStatisticsTable<T>(DataTable table, DataTable statsTable, SuperColumn valueColumn)
        {
            List<T> valueList = new List<T>();
            foreach (DataRow data in table.Rows)
            {
                object value = data["Value"];
                // The `is T` check also skips values of another type, so T must match the type of
                // the column created by CreateTable.
                if (value != DBNull.Value && value is T){
                    T tValue = (T)value;
                    valueList.Add(tValue);
                }
            }
            if (typeof(T) == typeof(double))
            {
                var dblList = valueList.Cast<double>().ToList();

                AddStatsValue(statsTable,
                  MeanColumnName,
                  SuperStatistics.Mean(dblList));
                AddStatsValue(statsTable,
                  MedianColumnName,
                  SuperStatistics.Median(dblList));
                AddStatsValue(statsTable,
                  StdevColumnName,
                  SuperStatistics.StandardDeviation(dblList));
                AddStatsValue(statsTable,
                  MaxColumnName,
                  SuperStatistics.Max(dblList));
                AddStatsValue(statsTable,
                  SampleCountColumnName,
                  dblList.Count);
            }
            else if (typeof(T) == typeof(int))
            {
                // For counts, the mean is taken on the int list, while the median, standard
                // deviation and max are computed on the values converted to double.
                var intList = valueList.Cast<int>().ToList();
                AddStatsValue(statsTable,
                   MeanColumnName,
                   SuperStatistics.Mean(intList));
                AddStatsValue(statsTable,
                  MedianColumnName,
                  SuperStatistics.Median(intList.Select(i => (double)i)));
                AddStatsValue(statsTable,
                  StdevColumnName,
                  SuperStatistics.StandardDeviation(intList.Select(i => (double)i)));
                AddStatsValue(statsTable,
                  MaxColumnName,
                  SuperStatistics.Max(intList.Select(i => (double)i)));
                AddStatsValue(statsTable,
                 SampleCountColumnName,
                 intList.Count);
            }
            else
            {
                // Calculate only calls this method with int or double.
                throw new System.InvalidOperationException("Unsupported data type");
            }
        }

        /// <summary>
        /// Adds one labelled row; a null value leaves the Value cell as DBNull.
        /// </summary>
        private void AddStatsValue(DataTable statsTable, string statsName, object value)
        {
            var newRow = statsTable.NewRow();
            newRow[StatsColumnName] = statsName;
            if (value != null)
            {
                newRow[StatsValueColumnName] = value;
            }
            statsTable.Rows.Add(newRow);
        }
        /// <summary>
        /// Two columns: Name, with the default string type, and Value, typed double, which holds
        /// every statistic.
        /// </summary>
        private static DataTable CreateStatsTable(SuperColumn valueColumn)
        {
            var retVal = new DataTable("Statistics")
            {
                Columns = {
                    StatsColumnName,           // Name this will contain the stats value type
                    { "Value",typeof(double)}, // Value This will contain the value
                },
            };

            return retVal;
        }

        /// <summary>
        /// Sets the inclusive lower bound to the start of the period that lies MaxTimePeriods minus
        /// one periods before the latest date. It returns a warning when there are no dates, or no
        /// TimeSpan values when the value column is a TimeSpan. It returns an error when the date
        /// column is missing.
        /// </summary>
        private CalculatorResult InitializeValues(SuperCaseView caseView)
        {
            var result = new CalculatorResult(BlockResultTypeEnum.Success);
            // Reset on each run so that a bound from an earlier run cannot hide dates now.
            _minAllowedDate = DateTime.MinValue;

            SuperColumn valueColumn = null;
            if (Function != EnumAggregateFunction.Count && Function != EnumAggregateFunction.RowCount)
            {
                if (ValueColumnName == null)
                {
                    // This exception is not reported as a message here; the outer catch in
                    // Calculate turns it into an error result.
                    throw new ValdetorEngineException("ValueColumnName is null");
                }

                valueColumn = caseView.Log.GetColumn(ValueColumnName);
                if (valueColumn != null && valueColumn.DataType == TypeEnum.TimeSpan)
                {
                    var values = caseView.GetAttributeValues<TimeSpan>(ValueColumnName);
                    if (values.Length == 0)
                    {
                        return result.AddWarningMessage("The attribute " + ValueColumnName + " does not have any values.");
                    }
                }
            }

            ArgumentNullException.ThrowIfNull(DateAttributeName, nameof(DateAttributeName));

            // With MaxTimePeriods zero or less, the bound stays at MinValue and every dated case
            // passes.
            if (MaxTimePeriods > 0)
            {
                var column = caseView.Log.GetColumn(DateAttributeName);

                if (column == null)
                {
                    return result.AddErrorMessage("The attribute " + DateAttributeName + " does not exist.");
                }

                if (column.Source == SourceEnum.Case)
                {
                    // Checks for an empty column first, so the max is only taken when at least one
                    // date exists.
                    if (caseView.GetCountFromAttribute<DateTime>(DateAttributeName) == 0)
                    {
                        return result.AddWarningMessage("There are no date values for attribute: " + DateAttributeName);
                    }
                    _maxAllowedDate = caseView.GetMaxFromAttribute<DateTime>(DateAttributeName);
                }
                else
                {
                    // The activity name defaults to an empty string here; validation has already
                    // required it for event columns.
                    if (caseView.GetCountFromFromEventAttribue<DateTime>(DateAttributeName, DateActivityName??string.Empty, ActivitySelectionType) == 0)
                    {
                        return result.AddWarningMessage($"There are no date values for attribute: {DateAttributeName} for any of the {DateActivityName??"specified"} activities");
                    }

                    _maxAllowedDate = caseView.GetMaxFromFromEventAttribue<DateTime>(DateAttributeName, DateActivityName??string.Empty, ActivitySelectionType);
                }

                // The latest period counts as one of the MaxTimePeriods, so a setting of 12 goes
                // back 11 periods from the latest date.
                var ts = TimePeriodHelper.GetTimeSpanFromPeriods(OverTimePeriod, MaxTimePeriods - 1);
                // A zero or negative span leaves the bound at MinValue.
                if (ts > TimeSpan.Zero)
                {
                    // Drops the time of day, so the bound starts at midnight.
                    _minAllowedDate = _maxAllowedDate.Subtract(ts).Date;
                    // Rounds the bound down to the start of its period so the first period kept is
                    // complete; day periods need no case because .Date already gives the start of
                    // the day.
                    switch (OverTimePeriod)
                    {
                        case DatePeriodEnum.PeriodWeek:
                            while (_minAllowedDate.DayOfWeek != DayOfWeek.Monday)
                            {
                                _minAllowedDate = _minAllowedDate.AddDays(-1);
                            }
                            break;
                        case DatePeriodEnum.PeriodMonth:
                            _minAllowedDate = new DateTime(_minAllowedDate.Year, _minAllowedDate.Month, 1);
                            break;
                        case DatePeriodEnum.PeriodQuarter:
                            // Maps a month to the first month of its quarter: month 9 gives ((9 +
                            // 2) / 3 - 1) * 3 + 1 = 7, so 2022-09-20 becomes 2022-07-01.
                            var month = ((_minAllowedDate.Month + 2) / 3 - 1) * 3 + 1;
                            _minAllowedDate = new DateTime(_minAllowedDate.Year, month, 1);
                            break;
                        case DatePeriodEnum.PeriodYear:
                            _minAllowedDate = new DateTime(_minAllowedDate.Year, 1, 1);
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Finds the earliest and the latest (Year, SubYear) key, turns both into period start
        /// dates, and steps from one to the other so that empty periods get a row too. For example,
        /// month groups for January and April 2023 give four rows, with Value left empty in
        /// February and March.
        /// </summary>
        private void FillDataTable(ValueItem[] dataArray, DataTable table)
        {
            if (dataArray.Length == 0)
            {
                return;
            }

            // Ordering by Year and then SubYear gives chronological order because SubYear only
            // counts within a year.
            var start = dataArray.OrderBy(p => p.Year).ThenBy(p => p.SubYear).First();
            var end = dataArray.OrderByDescending(p => p.Year).ThenByDescending(p => p.SubYear).First();

            var cur = GetDateFromRow(start, OverTimePeriod);
            var endDate = GetDateFromRow(end, OverTimePeriod);

            // Each step recomputes Year and SubYear from curTime instead of incrementing them, so
            // the keys match those produced by SubYearHelper in the queries.
            for (var curTime = cur; curTime <= endDate; curTime = NextDate(curTime, OverTimePeriod))
            {
                // Add values for the Date Columns
                var row = table.NewRow();

                var curYear = curTime.Year;
                var curSubYear = SubYearHelper.GetSubYear(curTime, OverTimePeriod);

                row[PeriodDateColumnName] = curTime;
                row[PeriodYearColumnName] = curYear;
                row[PeriodSubYearColumnName] = curSubYear;

                // Look for and add a row value for the analysis.

                var value = dataArray.Where(valueItem => valueItem.Year == curYear && valueItem.SubYear == curSubYear).FirstOrDefault();

                if (value != null)
                {
                    // XY Data table
                    row[TableValueColumnName] = value.Value;
                }

                table.Rows.Add(row);
            }
        }

        /// <summary>
        /// Count functions return the size of the group and ignore the item values. Otherwise the
        /// values are converted to double and reduced by Function. For example, 36 hours in Days is
        /// 1.5, and in Week it is 1.5 / 7. A function not handled by the switch gives 0.
        /// </summary>
        private double Aggregate(IGrouping<object, ValueItem> grp, SuperColumn valueColumn)
        {
            if (Function == EnumAggregateFunction.RowCount || Function == EnumAggregateFunction.Count)
            {
                return grp.Count();
            }
            IEnumerable<double> groupValues;

            // valueColumn is null only for count functions, which have already returned above.
            if (valueColumn != null && valueColumn.DataType == TypeEnum.TimeSpan)
            {
                switch (TimespanAggregateDurationType)
                {
                    case TimeSpanDurationTypeEnum.Seconds:
                        {
                            groupValues = grp.Select(p => ((TimeSpan)p.Value).TotalSeconds);
                            break;
                        }
                    case TimeSpanDurationTypeEnum.Minutes:
                        {
                            groupValues = grp.Select(p => ((TimeSpan)p.Value).TotalMinutes);
                            break;
                        }
                    case TimeSpanDurationTypeEnum.Hours:
                        {
                            groupValues = grp.Select(p => ((TimeSpan)p.Value).TotalHours);
                            break;
                        }

                    case TimeSpanDurationTypeEnum.Days:
                        {
                            groupValues = grp.Select(p => ((TimeSpan)p.Value).TotalDays);
                            break;
                        }

                    case TimeSpanDurationTypeEnum.Week:
                        {
                            groupValues = grp.Select(p => ((TimeSpan)p.Value).TotalDays / 7.0);
                            break;
                        }

                    // Any other unit falls back to days.
                    default:
                        {
                            groupValues = grp.Select(p => ((TimeSpan)p.Value).TotalDays);
                            break;
                        }
                }
            }
            else
            {
                // Converts int, long, float or double values to a double.
                groupValues = grp.Select(p => Convert.ToDouble(p.Value));
            }

            double retVal;
            switch (Function)
            {
                case EnumAggregateFunction.Sum:
                    {
                        retVal = groupValues.Sum();
                        break;
                    }
                case EnumAggregateFunction.Mean:
                    {
                        retVal = SuperStatistics.Mean(groupValues.ToArray());
                        break;
                    }
                case EnumAggregateFunction.Max:
                    {
                        retVal = SuperStatistics.Max(groupValues.ToArray());
                        break;
                    }
                case EnumAggregateFunction.Min:
                    {
                        retVal = SuperStatistics.Min(groupValues.ToArray());
                        break;
                    }
                case EnumAggregateFunction.Median:
                    {
                        retVal = SuperStatistics.Median(groupValues.ToArray());
                        break;
                    }
                default:
                    {
                        retVal = 0;
                        break;
                    }
            }

            return retVal;
        }

        /// <summary>
        /// Builds a lazy query that pairs each case with its date and value. A date that is null or
        /// not a DateTime drops the case, and only the lower bound is applied.
        /// </summary>
        private IEnumerable<ValueItem> GetTimeCaseAttributeQuery(SuperCaseView caseView)
        {
            var log = caseView.Log;
            var column = log.GetColumn(DateAttributeName);

            // Count and RowCount take this shortcut, since Aggregate only counts the rows and the
            // value column is not read.
            if (Function == EnumAggregateFunction.Count || Function == EnumAggregateFunction.RowCount)
            {
                // Each case carries the value 1; Aggregate counts the group members and does not
                // read it.
                return caseView
                    .Rows
                    .Select(c => new { c, value = 1})
                    .Select(a => new {a, date = a.c.GetValue(DateAttributeName) as DateTime? })
                    .Where(a => a.date.HasValue && a.date.Value >= _minAllowedDate)
                    .Select(a => new ValueItem
                    {
                        Year = SubYearHelper.GetYear(a.date.Value, OverTimePeriod),
                        SubYear = SubYearHelper.GetSubYear(a.date.Value, OverTimePeriod),
                        Value = a.a.value
                    });
            }

            column = log.GetColumn(ValueColumnName);

            // Cases with a null value are dropped too; the raw value object is kept so that
            // Aggregate can convert it according to the column type.
            return caseView
                .Rows
                .Select(c => new { c, value = c.GetValue(ValueColumnName) })
                .Select(a => new { a, date = a.c.GetValue(DateAttributeName) as DateTime? })
                .Where(a =>
                {
                    if (a.a.value != null)
                    {
                        if (a.date.HasValue)
                        {
                            // Same inclusive lower bound as in the count query.
                            return a.date.Value >= _minAllowedDate;
                        }
                    }

                    return false;
                })
                .Select(a => new ValueItem
                {
                    Year = SubYearHelper.GetYear(a.date.Value, OverTimePeriod),
                    SubYear = SubYearHelper.GetSubYear(a.date.Value, OverTimePeriod),
                    Value = a.a.value
                });
        }

        /// <summary>
        /// Same shape as the case-attribute query, but each case's date comes from the first or
        /// last event of DateActivityName. A null activity name throws here.
        /// </summary>
        private IEnumerable<ValueItem> GetTimeEventAttributeQuery(SuperCaseView caseView)
        {
            ArgumentNullException.ThrowIfNull(DateAttributeName, nameof(DateAttributeName));
            ArgumentNullException.ThrowIfNull(DateActivityName, nameof(DateActivityName));


            var log = caseView.Log;
            var column = log.GetColumn(DateAttributeName);

            if (Function == EnumAggregateFunction.Count || Function == EnumAggregateFunction.RowCount)
            {
                var x= caseView
                    .Rows
                    .Select(c => new { c, value = 1 })
                    .Select(a => new { a, date = a.c.GetFirstOrLastEventAttributeValue(DateAttributeName, DateActivityName, ActivitySelectionType) as DateTime? })
                    .Where(a => a.date.HasValue && a.date.Value >= _minAllowedDate)
                    .Select(a => new ValueItem
                    {
                        Year = SubYearHelper.GetYear(a.date.Value, OverTimePeriod),
                        SubYear = SubYearHelper.GetSubYear(a.date.Value, OverTimePeriod),
                        Value = a.a.value
                    });
                return x;
            }

            return caseView
                .Rows
                .Select(c => new { c, value = c.GetValue(ValueColumnName) })
                .Select(a => new { a, date = a.c.GetFirstOrLastEventAttributeValue(DateAttributeName, DateActivityName, ActivitySelectionType) as DateTime? })
                .Where(a =>
                {
                    if (a.a.value != null)
                    {
                        if (a.date.HasValue)
                        {
                            // Same inclusive lower bound as in the case-attribute query.
                            return a.date.Value >= _minAllowedDate;
                        }
                    }

                    return false;
                })
                .Select(a => new ValueItem
                {
                    Year = SubYearHelper.GetYear(a.date.Value, OverTimePeriod),
                    SubYear = SubYearHelper.GetSubYear(a.date.Value, OverTimePeriod),
                    Value = a.a.value
                });
        }

        /// <summary>
        /// Replaces the default failed result with the given one so the caller sees its messages.
        /// </summary>
        private OutputValueOverTime EmptyResult(CalculatorResult result)
        {
            var retVal = CreateEmptyReturn();
            retVal.Result = result;
            return retVal;
        }

        /// <summary>
        /// Keeps the failed result made by CreateEmptyReturn, adds the message to it and attaches
        /// the exception.
        /// </summary>
        private OutputValueOverTime EmptyResultWithError(string errorMessage, Exception exception = null)
        {
            var retVal = CreateEmptyReturn();
            ArgumentNullException.ThrowIfNull(retVal.Result);
            retVal.Result.AddErrorMessage(errorMessage);
            retVal.Result.Exception = exception;

            return retVal;
        }

        /// <summary>
        /// The empty result has both tables with their columns but no rows, so consumers find the
        /// same table shape as in a success.
        /// </summary>
        private OutputValueOverTime CreateEmptyReturn()
        {
            var table = CreateTable();
            var statsTable = CreateStatsTable(null);
            var tables = new DataTable[] { table, statsTable };
            var retVal = new OutputValueOverTime()
            {
                OperatorName = GetType().Name??"",
                Tables = tables,
                Result = new CalculatorResult(false),
                RemovedCaseView = null,
            };
            return retVal;
        }

        /// <summary>
        /// The Value column is int for count functions and double otherwise, which fixes the type
        /// FillStatisticsTable has to read.
        /// </summary>
        private DataTable CreateTable()
        {
            var table = new DataTable("CalculatorValueOverTime");
            AddColumn(table, PeriodDateColumnName, typeof(DateTime), "Period Date");
            AddColumn(table, PeriodYearColumnName, typeof(int), "Period Year");
            AddColumn(table, PeriodSubYearColumnName, typeof(int), "Period Sub Year");

            if (Function == EnumAggregateFunction.Count || Function == EnumAggregateFunction.RowCount)
            {
                AddColumn(table, TableValueColumnName, typeof(int), "Value");
            }
            else
            {
                AddColumn(table, TableValueColumnName, typeof(double), "Value");
            }

            return table;
        }

        /// <summary>
        /// The caption holds the display name; the column name is the key used by the row indexers.
        /// </summary>
        private static void AddColumn(DataTable dataTable, string columnName, Type type, string displayName)
        {
            var column = dataTable.Columns.Add(columnName, type);
            column.Caption = displayName;
        }

        /// <summary>
        /// FilterListSettings must be refreshed before serializing because FilterList itself is
        /// excluded from the JSON.
        /// </summary>
        public string SaveSettingsToString()
        {
            FilterListSettings = FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Deserializes into a new instance and copies its settings across. A null result leaves
        /// all settings unchanged, and the filter list is reloaded only when a settings string is
        /// present, so otherwise the current filters stay.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            var customSettings = JsonConvert.DeserializeObject<CalculatorValueOverTime>(text);
            if (customSettings != null)
            {
                DateAttributeName = customSettings.DateAttributeName;
                DateActivityName = customSettings.DateActivityName;
                ActivitySelectionType = customSettings.ActivitySelectionType;
                OverTimePeriod = customSettings.OverTimePeriod;
                Function = customSettings.Function;
                ValueColumnName = customSettings.ValueColumnName;
                MaxTimePeriods = customSettings.MaxTimePeriods;
                TimespanAggregateDurationType = customSettings.TimespanAggregateDurationType;

                if (customSettings.FilterListSettings != null)
                {
                    FilterList.LoadSettingsFromText(customSettings.FilterListSettings);
                }
            }
        }

        /// <summary>
        /// Lists the visible columns of CaseTable.ColumnList whose types are accepted by
        /// IsCaseViewValid and handled by Aggregate.
        /// </summary>
        public static string[] GetValidValueColumns(SuperCaseView caseView)
        {
            return caseView.CaseTable.ColumnList
                .Where(column =>
                    (column.DataType == TypeEnum.Int32 ||
                     column.DataType == TypeEnum.Double ||
                     column.DataType == TypeEnum.Int64 ||
                     column.DataType == TypeEnum.Single ||
                     column.DataType == TypeEnum.TimeSpan) &&
                    !column.Hidden)
                .Select(column => column.ColumnName)
                .ToArray();
        }

        /// <summary>
        /// Same filter as GetValidValueColumns, but returns the column objects instead of their
        /// names.
        /// </summary>
        public static SuperColumn[] GetValidValueSuperColumns(SuperCaseView caseView)
        {
            return caseView.CaseTable.ColumnList
                .Where(column =>
                    (column.DataType == TypeEnum.Int32 ||
                     column.DataType == TypeEnum.Double ||
                     column.DataType == TypeEnum.Int64 ||
                     column.DataType == TypeEnum.Single ||
                     column.DataType == TypeEnum.TimeSpan) &&
                    !column.Hidden)
                .ToArray();
        }

        /// <summary>
        /// Every DateTime column of the log, from both cases and events, can serve as
        /// DateAttributeName.
        /// </summary>
        public static string[] GetValidDateAttributeNames(SuperCaseView caseView)
        {
            return caseView.Log
                .GetAllColumns()
                .Where(column => column.DataType == TypeEnum.DateTime)
                .Select(column => column.ColumnName)
                .ToArray();
        }

        public static SuperColumn[] GetValidDateAttributeSuperColumns(SuperCaseView caseView)
        {
            return caseView.Log
                .GetAllColumns()
                .Where(column => column.DataType == TypeEnum.DateTime)
                .ToArray();
        }

        /// <summary>
        /// Distinct activity names across all events, the choices for DateActivityName.
        /// </summary>
        public static string[] GetValidActivities(SuperCaseView caseView)
        {
            return caseView
                .GetAllEvents()
                .Select(e => e.Activity)
                .Distinct()
                .ToArray();
        }

        /// <summary>
        /// The same two selection types that IsCaseViewValid accepts for event dates.
        /// </summary>
        public static EventSelectionType[] GetValidActivitySelectionTypes()
        {
            return new EventSelectionType[]
            {
                EventSelectionType.First,
                EventSelectionType.Last
            };
        }

        /// <summary>
        /// Moves a period start to the next period start; for months, AddMonths keeps day 1, so
        /// 2023-01-01 becomes 2023-02-01. An unhandled period throws an ArgumentException.
        /// </summary>
        public static DateTime NextDate(DateTime curTime, DatePeriodEnum overTimePeriod)
        {
            switch (overTimePeriod)
            {
                case DatePeriodEnum.PeriodDay:
                    return curTime.AddDays(1);
                case DatePeriodEnum.PeriodWeek:
                    return curTime.AddDays(7);
                case DatePeriodEnum.PeriodMonth:
                    return curTime.AddMonths(1);
                case DatePeriodEnum.PeriodQuarter:
                    return curTime.AddMonths(3);
                case DatePeriodEnum.PeriodYear:
                    return curTime.AddYears(1);
                default:
                    throw new ArgumentException($"CalculatorCasesByCategoryOverTime.NextRowValue - Unknown OverTimePeriod: {overTimePeriod}");
            }
        }

        /// <summary>
        /// Turns a (Year, SubYear) key back into the start date of its period. For days, SubYear 45
        /// gives January 1 plus 44 days, which is February 14; for quarters, SubYear 3 gives month
        /// 3 * 3 - 2 = 7.
        /// </summary>
        public static DateTime GetDateFromRow(ValueItem curRow, DatePeriodEnum overTimePeriod)
        {
            switch (overTimePeriod)
            {
                case DatePeriodEnum.PeriodDay:
                    {
                        return new DateTime(curRow.Year, 1, 1).AddDays(curRow.SubYear - 1);
                    }

                case DatePeriodEnum.PeriodWeek:
                    {
                        // Different cultures consider different Sundays to be the first day of the week.
                        // Therefore, a DateTime object that represents a particular week number may return
                        // different dates in different cultures.
                        return TimeExtension.GetWeekStartDate(curRow.Year, curRow.SubYear);
                    }

                case DatePeriodEnum.PeriodMonth:
                    {
                        // For month periods, SubYear is used directly as the month number.
                        return new DateTime(curRow.Year, curRow.SubYear, 1);
                    }

                case DatePeriodEnum.PeriodQuarter:
                    {
                        return new DateTime(curRow.Year, 3 * curRow.SubYear - 2, 1);
                    }

                case DatePeriodEnum.PeriodYear:
                    {
                        return new DateTime(curRow.Year, 1, 1);
                    }
            }

            // Reached only for periods that the switch does not handle.
            throw new ArgumentException(
                $"CalculatorCasesByCategoryOverTime.NextRowValue - Unknown OverTimePeriod: {overTimePeriod}");
        }

        /// <summary>
        /// The functions Calculate handles: the counts and the five aggregates of its value switch.
        /// </summary>
        public static EnumAggregateFunction[] GetValidEnumSummaryFunctions()
        {
            return new EnumAggregateFunction[]
            {
                EnumAggregateFunction.Count, EnumAggregateFunction.RowCount, EnumAggregateFunction.Sum, EnumAggregateFunction.Mean,
                EnumAggregateFunction.Max, EnumAggregateFunction.Min, EnumAggregateFunction.Median
            };
        }
    }
}
