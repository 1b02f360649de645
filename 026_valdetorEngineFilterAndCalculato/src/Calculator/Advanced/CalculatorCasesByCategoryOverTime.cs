/*
 * Turns a case view into one time series per category. Each case or event becomes an item holding
 * its category, a year and sub-year bucket taken from the date attribute, and a value; items are
 * then aggregated per category and per period. Calculate validates the settings and applies either
 * the filter list or a MaxTimePeriods date window, which it stores in _minAllowedDate for the item
 * queries to read. Part1 then builds the items and the category totals, and FillDataTable picks
 * the top categories and writes one row per period plus a totals row. The GetSelectedData
 * overloads narrow a case view to one category, optionally within one period, and the static
 * GetValid methods list candidate settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Model.SuperExtension;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Advanced
{
    /// <summary>
    /// Settings and per-run state both live on the instance. Calculate writes _minAllowedDate and
    /// the item queries read it later, so one instance cannot serve two Calculate calls at the same
    /// time.
    /// </summary>
    public class CalculatorCasesByCategoryOverTime :
        CalculatorBase,
        valdetor.Engine.FilterAndCalculator.Calculators.ICalculator<OutputCasesByCategoryOverTime>
    {
        /// <summary>
        /// Names of the three fixed leading columns of the output table. Category columns are
        /// appended after them, so a category whose text equals one of these names cannot get its
        /// own column.
        /// </summary>
        private const string PeriodDateColumnName = "PeriodDate";

        private const string PeriodYearColumnName = "Year";

        private const string PeriodSubYearColumnName = "SubYear";

        /// <summary>
        /// Attribute whose value groups the items. Its Source decides whether items come from case
        /// rows, one per case, or from every event.
        /// </summary>
        public string CategoryColumnName { get; set; }

        /// <summary>
        /// DateTime attribute that puts each item into a period. When it is an event attribute,
        /// DateActivityName and ActivitySelectionType pick the one event whose value dates the
        /// whole case.
        /// </summary>
        public string DateAttributeName { get; set; }

        public string DateActivityName { get; set; }

        /// <summary>
        /// Only First and Last pass validation when the date is an event attribute.
        /// </summary>
        public EventSelectionType ActivitySelectionType { get; set; } = EventSelectionType.Last;

        /// <summary>
        /// Zero means no limit. A positive value caps the rows written before the totals row. When
        /// FilterList is empty it also sets a lower date bound, counted back from the latest date.
        /// </summary>
        public int MaxTimePeriods { get; set; } = 0;

        public DatePeriodEnum OverTimePeriod { get; set; } = DatePeriodEnum.PeriodMonth;

        /// <summary>
        /// Count counts items and CountCaseId counts distinct cases. Sum, Average, Maximum, Minimum
        /// and Median need ValueColumnName, and any other value aggregates to 0.
        /// </summary>
        public EnumAggregateFunction Function { get; set; }

        /// <summary>
        /// Required unless Function is Count or CountCaseId, and it must be Int32, Int64, Double or
        /// TimeSpan. Every item query reads it from the case, even when items come from events.
        /// </summary>
        public string ValueColumnName { get; set; }

        /// <summary>
        /// Unit that a TimeSpan value column is converted to before aggregating.
        /// AutomaticDurationCalculation can overwrite it during Calculate.
        /// </summary>
        public TimeSpanDurationTypeEnum TimespanAggregateDurationType { get; set; } = TimeSpanDurationTypeEnum.Days;

        /// <summary>
        /// When true and the value column is a TimeSpan, SetMaxAndMinAllowedDates picks
        /// TimespanAggregateDurationType from the data. That only runs when FilterList is empty and
        /// MaxTimePeriods is positive.
        /// </summary>
        public bool AutomaticDurationCalculation { get; set; } = false;

        public double MinimumRate { get; set; } = 0.5;

        /// <summary>
        /// Ascending and Descending rank categories by TotalValue. SlopeAscending and
        /// SlopeDescending rank by the change between the two halves of the time range and drop
        /// categories whose slope is exactly zero. Any other value ranks like Descending.
        /// </summary>
        public EnumOrdering CategoryOrdering { get; set; } = EnumOrdering.Descending;

        /// <summary>
        /// Upper limit on the number of category columns in the output table.
        /// </summary>
        public int MaxCategories { get; set; } = 10;

        /// <summary>
        /// Serialized form of FilterList. SaveSettingsToString fills it because JSON skips
        /// FilterList itself.
        /// </summary>
        public string FilterListSettings { get; set; }

        /// <summary>
        /// Declared with new, so it hides the base class FilterList; code that holds this object as
        /// CalculatorBase reaches the other member. When it has entries, Calculate runs it on the
        /// case view and does not apply the MaxTimePeriods date window.
        /// </summary>
        [JsonIgnore]
        public new SuperFilterList FilterList { get; set; } = new SuperFilterList();

        /// <summary>
        /// Lower bound for item dates; every item query keeps only dates strictly after it.
        /// Calculate resets it to MinValue before each run, and SetMaxAndMinAllowedDates may raise
        /// it.
        /// </summary>
        private DateTime _minAllowedDate = DateTime.MinValue;

        /// <summary>
        /// Latest date found by SetMaxAndMinAllowedDates. It is read only there, to derive
        /// _minAllowedDate.
        /// </summary>
        private DateTime _maxAllowedDate = DateTime.MaxValue;

        /// <summary>
        /// Raised once, with 100, after a successful Calculate. Exceptions thrown by handlers are
        /// logged and do not fail the calculation.
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Checks the settings in order and returns at the first problem with an error message. A
        /// null DateAttributeName or CategoryColumnName throws instead, and Calculate turns that
        /// into a generic system error. The category column's data type is not checked here.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var result = new CalculatorResult(BlockResultTypeEnum.Success);
            var log = caseView.CaseTable.Log;

            ArgumentNullException.ThrowIfNull(DateAttributeName, "DateAttributeName");

            //Check for date atribute
            if (!log.HasColumn(DateAttributeName))
            {
                result.AddErrorMessage($"Date Attribute: " + DateAttributeName + " doesn't exist.");
                return result;
            }

            var dateColumn = log.GetColumn(DateAttributeName);
            ArgumentNullException.ThrowIfNull(dateColumn, "DateAttributeName: " + DateAttributeName + " doesn't exist.");

            if (dateColumn.DataType != TypeEnum.DateTime)
            {
                result.AddErrorMessage(
                    $"Date Attribute: {DateAttributeName} should be a DateTime column but is: {dateColumn.DataType}.");
                return result;
            }

            //Check for category column
            ArgumentNullException.ThrowIfNull(CategoryColumnName, "CategoryColumnName is null");

            if (!log.HasColumn(CategoryColumnName))
            {
                result.AddErrorMessage($"Category Attribute: " + CategoryColumnName + " doesn't exist.");
                return result;
            }

            // An event date needs an activity and a first-or-last choice, because one event's date
            // stands for the whole case in the item queries.
            if (dateColumn.Source == SourceEnum.Event)
            {
                if (string.IsNullOrEmpty(DateActivityName))
                {
                    result.AddErrorMessage("DateActivityName must be set when DateAttributeName is an activity column");
                    return result;
                }

                if (ActivitySelectionType != EventSelectionType.First &&
                    ActivitySelectionType != EventSelectionType.Last)
                {
                    result.AddErrorMessage("ActivitySelectionType must be First or Last");
                    return result;
                }
            }

            // Count and CountCaseId only count items, so they need no value column and its type is
            // not checked.
            if ((Function != EnumAggregateFunction.Count) && (Function != EnumAggregateFunction.CountCaseId))
            {
                if (string.IsNullOrEmpty(ValueColumnName))
                {
                    result.AddErrorMessage("ValueColumnName must be set if not using Count as aggregate function");
                    return result;
                }

                if (!log.HasColumn(ValueColumnName))
                {
                    result.AddErrorMessage($"ValueColumnName: " + ValueColumnName + " doesn't exist.");
                    return result;
                }

                //Check for Value column
                var valueColumn = log.GetColumn(ValueColumnName);
                ArgumentNullException.ThrowIfNull(valueColumn,
                    "ValueColumnName: " + ValueColumnName + " doesn't exist.");

                switch (valueColumn.DataType)
                {
                    case TypeEnum.Int32:
                    case TypeEnum.Int64:
                    case TypeEnum.Double:
                    case TypeEnum.TimeSpan:
                        //All of these are OK
                        break;
                    default:
                        result.AddErrorMessage(
                            $"Not a valid value column type: {valueColumn.ColumnName}, DataType: {valueColumn.DataType}");
                        return result;
                }
            }

            // Success is reported with a fresh result, not with the one built above.
            return new CalculatorResult(true);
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
        /// Runs validation, then narrows the data or the date window, builds the items and totals,
        /// and fills the table. Every failure, including a thrown exception, comes back as an
        /// output whose table has only the three period columns and whose Result carries the error.
        /// </summary>
        public OutputCasesByCategoryOverTime Calculate(SuperCaseView caseView)
        {
            try
            {
                var valid = IsCaseViewValid(caseView);
                if (!valid.IsOk)
                {
                    return EmptyResultWithError(valid.GetFullMessage());
                }

                var processedCaseView = caseView;
                // Reset so that a window set by an earlier run with MaxTimePeriods does not carry
                // over into this one.
                _minAllowedDate = DateTime.MinValue;

                // The filter list and the date window exclude each other. With any filter, the
                // full date range of the filtered view is used, only FillDataTable's row limit
                // applies, and AutomaticDurationCalculation is skipped.
                if (FilterList.List.Count > 0)
                {
                    processedCaseView = FilterList.Execute(caseView);
                }
                else if (MaxTimePeriods > 0)
                {
                    valid = SetMaxAndMinAllowedDates(processedCaseView);
                    if (!valid.IsOk)
                    {
                        return EmptyResultWithError(valid.GetFullMessage());
                    }
                }

                var table = CreateCasesByCategoryOverTimeTable();

                // Part1 must run before FillDataTable, which reuses its items and totals and
                // writes Slope into the totals.
                Part1(processedCaseView, out var dataArray, out var categoryTotals);
                FillDataTable(processedCaseView, dataArray, categoryTotals, table);

                var result = new OutputCasesByCategoryOverTime();
                // The totals cover every category, not only those given a column, and each keeps
                // its Items array.
                result.CategoryTotals = categoryTotals;
                result.Tables = new DataTable[] { table };

                try
                {
                    ProgressEvent?.Invoke(100);
                }
                catch (Exception exception)
                {
                    Log.Error(exception, exception.Message ?? "");
                }

                return result;
            }
            catch (Exception exception)
            {
                Log.Error(exception, $"CalculatorCasesByCategoryOverTime.Calculate Error: " + exception.Message);
                return EmptyResultWithError($"CalculatorCasesByCategoryOverTime - Unknown System Error", exception);
            }
        }

        /// <summary>
        /// Finds the latest date in the view and sets _minAllowedDate to that date minus
        /// MaxTimePeriods worth of OverTimePeriod, as given by TimePeriodHelper. A missing column
        /// or a view with no dates returns a warning without setting the window. A span that is not
        /// positive leaves _minAllowedDate at MinValue.
        /// </summary>
        private CalculatorResult SetMaxAndMinAllowedDates(SuperCaseView caseView)
        {
            ArgumentNullException.ThrowIfNull(DateAttributeName, "DateAttributeName");
            var result = new CalculatorResult(BlockResultTypeEnum.Success);

            if (!caseView.Log.HasColumn(DateAttributeName))
            {
                return result.AddWarningMessage($"Attribute " + DateAttributeName + " doesn't exist");
            }

            if ((Function != EnumAggregateFunction.Count) && (Function != EnumAggregateFunction.CountCaseId))
            {
                ArgumentNullException.ThrowIfNull(ValueColumnName, "ValueColumnName");
                if (!caseView.Log.HasColumn(ValueColumnName))
                {
                    return result.AddWarningMessage($"Attribute " + ValueColumnName + " doesn't exist");
                }

                ArgumentNullException.ThrowIfNull(ValueColumnName, "ValueColumnName");

                var valueColumn = caseView.Log.GetColumn(ValueColumnName);
                ArgumentNullException.ThrowIfNull(valueColumn,
                    "ValueColumnName: " + ValueColumnName + " doesn't exist.");

                // Overwrites the configured unit on the instance, so the chosen unit stays in
                // effect for later runs.
                if (AutomaticDurationCalculation && (valueColumn.DataType == TypeEnum.TimeSpan))
                {
                    var data = caseView.GetAttributeValues<TimeSpan>(ValueColumnName);
                    TimespanAggregateDurationType =
                        SuperMath.TimeSpanHelper.BestTimeSpanDurationType(data.ToArray());
                }
            }

            var dateColumn = caseView.Log.GetColumn(DateAttributeName);
            ArgumentNullException.ThrowIfNull(dateColumn, "Attribute: " + DateAttributeName + " doesn't exist.");
            // For an event date, the maximum uses the same activity and selection type as the item
            // queries, so the window lines up with the dates the items get.
            if (dateColumn.Source == SourceEnum.Case)
            {
                var count = caseView.GetCountFromAttribute<DateTime>(DateAttributeName);
                if (count == 0)
                {
                    return result.AddWarningMessage($"There are no date values for attribute: {DateAttributeName}");
                }

                _maxAllowedDate = caseView.GetMaxFromAttribute<DateTime>(DateAttributeName);
            }
            else
            {
                ArgumentNullException.ThrowIfNull(DateActivityName, "DateActivityName");
                var count = caseView.GetCountFromFromEventAttribue<DateTime>(DateAttributeName, DateActivityName,
                    ActivitySelectionType);
                if (count == 0)
                {
                    return result.AddWarningMessage(
                        $"There are no date values for attribute: {DateAttributeName} for any of the {DateActivityName} activities");
                }

                _maxAllowedDate = caseView.GetMaxFromFromEventAttribue<DateTime>(DateAttributeName, DateActivityName,
                    ActivitySelectionType);
            }

            // The queries keep only dates strictly after the result, so an item dated exactly on
            // the bound is dropped.
            TimeSpan timeSpan = TimePeriodHelper.GetTimeSpanFromPeriods(OverTimePeriod, MaxTimePeriods);

            if (timeSpan > TimeSpan.Zero)
            {
                _minAllowedDate = _maxAllowedDate.Subtract(timeSpan);
            }

            return result;
        }

        /// <summary>
        /// Picks the item query by where the date attribute lives and materializes it once. The
        /// items are walked again for the totals, the per-period buckets and the slopes, and
        /// ToArray keeps the query from running each time.
        /// </summary>
        public void Part1(SuperCaseView caseView, out CategoryItem[] dataArray,
            out CategoryTotalItem[] categoryTotals)
        {
            var dateColumn = caseView.Log.GetColumn(DateAttributeName);
            ArgumentNullException.ThrowIfNull(dateColumn, "Attribute: " + DateAttributeName + " doesn't exist.");

            IEnumerable<CategoryItem> dataQuery;

            if (dateColumn.Source == SourceEnum.Case)
            {
                dataQuery = GetTimeCaseAttributeQuery(caseView);
            }
            else
            {
                dataQuery = GetTimeEventAttributeQuery(caseView);
            }

            dataArray = dataQuery.ToArray();

            categoryTotals = GetCategoryTotalQuery(caseView, dataArray);
        }

        /// <summary>
        /// Groups all items by category into one total each. TotalValue uses the same Aggregate as
        /// the per-period cells. Count is the number of items when the category is a case
        /// attribute, but the number of distinct cases when it is an event attribute, since one
        /// case then yields an item per event: a case with three events in category A gives 3 items
        /// but a Count of 1.
        /// </summary>
        private CategoryTotalItem[] GetCategoryTotalQuery(SuperCaseView caseView, CategoryItem[] dataArray)
        {
            var categoryColumn = caseView.Log.GetColumn(CategoryColumnName);
            SuperColumn valueColumn = null;

            // The value column is looked up only if it exists; Aggregate needs it only to detect
            // TimeSpan values.
            if (ValueColumnName != null)
            {
                if (caseView.Log.HasColumn(ValueColumnName))
                {
                    valueColumn = caseView.Log.GetColumn(ValueColumnName);
                }
            }

            ArgumentNullException.ThrowIfNull(categoryColumn, "Attribute: " + CategoryColumnName + " doesn't exist.");

            if (categoryColumn.Source == SourceEnum.Case)
            {
                return dataArray
                    .Select(c => new { c = c, category = c.CategoryValue })
                    .Select(a => new { a, value = a.c.Value })
                    .Where(a => a.a.category != null && a.value != null)
                    .GroupBy(a => a.a.category, (a) => a.a.c)
                    .Select(grp => new CategoryTotalItem
                    {
                        CategoryValue = grp.Key,
                        TotalValue = Aggregate(grp, valueColumn),
                        Count = grp.Count(),
                        Items = grp.ToArray()
                    })
                    .ToArray();
            }
            else
            {
                return dataArray
                    .Select(c => new { c = c, category = c.CategoryValue })
                    .Select(a => new { a, value = a.c.Value })
                    .Where(a => a.a.category != null && a.value != null)
                    .GroupBy(a => a.a.category, (a) => a.a.c)
                    .Select(grp => new CategoryTotalItem
                    {
                        CategoryValue = grp.Key,
                        TotalValue = Aggregate(grp, valueColumn),
                        Count = grp.DistinctBy(p => p.CaseId).Count(),
                        Items = grp.ToArray()
                    })
                    .ToArray();
            }
        }

        /// <summary>
        /// Writes the time series. Items are first re-aggregated per category and period. The
        /// earliest and latest periods then bound the row loop, the ranked categories become double
        /// columns, and a final row holds each shown category's TotalValue with the period columns
        /// left empty. With no items the table keeps only its three period columns and has no rows.
        /// </summary>
        private void FillDataTable(SuperCaseView caseView, CategoryItem[] dataArray,
            CategoryTotalItem[] categoryTotals, DataTable table)
        {
            SuperColumn valueColumn = null;
            if ((Function != EnumAggregateFunction.Count) && (Function != EnumAggregateFunction.CountCaseId))
            {
                valueColumn = caseView.Log.GetColumn(ValueColumnName);
            }

            // Each bucket's Value is the Aggregate of its items. With Sum and items 2 and 3 for
            // category A in month 5 of 2023, that cell gets 5.
            var itemsArray = dataArray
                .GroupBy(c => new { c.CategoryValue, c.Year, c.SubYear })
                .Select(grp => new CategoryItem
                {
                    CategoryValue = grp.Key.CategoryValue,
                    Year = grp.Key.Year,
                    SubYear = grp.Key.SubYear,
                    Value = Aggregate(grp, valueColumn),
                    RepresentativeDate = SubYearHelper.ToDate(grp.Key.Year, grp.Key.SubYear, OverTimePeriod)
                }).ToArray();

            // Earliest and latest buckets by Year and then SubYear; both are null only when there
            // are no items.
            var minRow = itemsArray.OrderBy(c => c.Year).ThenBy(c => c.SubYear).FirstOrDefault();
            var maxRow = itemsArray.OrderByDescending(c => c.Year).ThenByDescending(c => c.SubYear).FirstOrDefault();

            if (minRow == null || maxRow == null)
            {
                return;
            }

            var minDate = GetDateFromRow(minRow);
            var maxDate = GetDateFromRow(maxRow);

            // Slopes are only computed for the slope orderings; otherwise Slope is not written
            // here.
            if (CategoryOrdering == EnumOrdering.SlopeDescending || CategoryOrdering == EnumOrdering.SlopeAscending)
            {
                CalculateSlopes(categoryTotals, minDate, maxDate);
            }

            // Take keeps at most MaxCategories. LINQ ordering is stable, so categories with equal
            // keys keep their grouping order.
            CategoryTotalItem[] goodEnough;
            switch (CategoryOrdering)
            {
                case EnumOrdering.Ascending:
                    goodEnough = categoryTotals
                        .OrderBy(p => p.TotalValue)
                        .Take(MaxCategories)
                        .ToArray();
                    break;
                case EnumOrdering.SlopeDescending:
                    goodEnough = categoryTotals
                        .Where(p => p.Slope != 0.0)
                        .OrderByDescending(p => p.Slope)
                        .Take(MaxCategories)
                        .ToArray();
                    break;
                case EnumOrdering.SlopeAscending:
                    goodEnough = categoryTotals
                        .Where(p => p.Slope != 0.0)
                        .OrderBy(p => p.Slope)
                        .Take(MaxCategories)
                        .ToArray();
                    break;
                default:
                    goodEnough = categoryTotals
                        .OrderByDescending(p => p.TotalValue)
                        .Take(MaxCategories)
                        .ToArray();
                    break;
            }

            // Column names are the text form of the category, so two categories with the same
            // text, or one named like a period column, cannot both be added.
            foreach (var category in goodEnough)
            {
                var columnName = $"{category.CategoryValue}";
                table.Columns.Add(columnName, typeof(double)).Caption = columnName;
            }

            // Walks period starts from the earliest bucket to the latest, so periods without data
            // still get a row with empty category cells. Monthly buckets in month 2 and month 5 of
            // 2023 give rows for Feb 1, Mar 1, Apr 1 and May 1.
            var curTime = minDate;

            while (curTime <= maxDate)
            {
                var row = table.NewRow();
                var year = SubYearHelper.GetYear(curTime, OverTimePeriod);
                var subYear = SubYearHelper.GetSubYear(curTime, OverTimePeriod);
                row[PeriodDateColumnName] = curTime;
                row[PeriodYearColumnName] = year;
                row[PeriodSubYearColumnName] = subYear;

                // Rows are matched to buckets by the SubYearHelper year and sub-year of the period
                // start, so a bucket only appears if its keys equal those of some period start
                // reached by the loop.
                var curRow = itemsArray.Where(catItem => catItem.Year == year && catItem.SubYear == subYear).ToArray();

                foreach (var category in goodEnough)
                {
                    // object.Equals compares boxed category values by value. A shown category with
                    // no bucket in this period leaves its cell DBNull.
                    var item = curRow.Where(p => object.Equals(p.CategoryValue, category.CategoryValue)).FirstOrDefault();
                    if (item != null)
                    {
                        var columnName = $"{category.CategoryValue}";
                        row[columnName] = item.Value;
                    }
                }

                // The limit counts rows from the earliest period. With MaxTimePeriods 3 and data
                // from January to December, only January to March are written.
                curTime = NextDate(curTime);
                table.Rows.Add(row);
                if (MaxTimePeriods > 0)
                {
                    if (table.Rows.Count >= MaxTimePeriods)
                    {
                        break;
                    }
                }
            }

            // The totals row is added even when the loop stops early, and its values cover every
            // period in the items, not only the rows written.
            var totalRow = table.NewRow();
            foreach (var category in goodEnough)
            {
                var columnName = $"{category.CategoryValue}";
                totalRow[columnName] = category.TotalValue;
            }

            table.Rows.Add(totalRow);
        }

        /// <summary>
        /// Slope is the mean of the item values dated after the midpoint of the range minus the
        /// mean of those before it; items exactly on the midpoint count in neither half. For a
        /// monthly range from Jan 1 to Dec 1 2023, the span is 334 days, so the midpoint is Jun 17
        /// and items dated up to Jun 1 fall in the first half. Individual items are used, not
        /// per-period aggregates, and each item's RepresentativeDate is written along the way.
        /// </summary>
        private void CalculateSlopes(CategoryTotalItem[] goodEnoughCategories, DateTime minDate, DateTime maxDate)
        {
            TimeSpan ts = maxDate - minDate;
            var midDate = minDate.AddDays(ts.TotalDays / 2.0);

            foreach (var category in goodEnoughCategories)
            {
                ArgumentNullException.ThrowIfNull(category.Items, "Category.Items is null");

                foreach (var item in category.Items)
                {
                    item.RepresentativeDate =
                        SubYearHelper.ToDate(item.Year, item.SubYear, OverTimePeriod);
                }

                var firstDateValues = category.Items.Where(p => p.RepresentativeDate < midDate)
                    .Select(p => ValueAsDouble(p.Value)).ToArray();
                var secondDateValues = category.Items.Where(p => p.RepresentativeDate > midDate)
                    .Select(p => ValueAsDouble(p.Value)).ToArray();

                var minValue = SuperStatistics.Mean(firstDateValues);
                var maxValue = SuperStatistics.Mean(secondDateValues);

                var slope = maxValue - minValue;

                category.Slope = slope;
            }
        }

        private static double ValueAsDouble(object value)
        {
            return value is TimeSpan timeSpan ? timeSpan.TotalDays : Convert.ToDouble(value);
        }

        /// <summary>
        /// Turns a bucket's Year and SubYear into the first date of that period. Day 32 of 2023 is
        /// Feb 1, quarter 3 starts in month 3*3-2 = 7, and week numbers go through
        /// GetWeekStartDate. An unlisted OverTimePeriod throws.
        /// </summary>
        private DateTime GetDateFromRow(CategoryItem curRow)
        {
            if (curRow == null)
            {
                throw new ArgumentNullException("curRow", "Trying to get a date from a row with no values");
            }

            switch (OverTimePeriod)
            {
                case DatePeriodEnum.PeriodDay:
                    return new DateTime(curRow.Year, 1, 1).AddDays(curRow.SubYear - 1);
                case DatePeriodEnum.PeriodWeek:
                    return curRow.Year.GetWeekStartDate(curRow.SubYear);
                case DatePeriodEnum.PeriodMonth:
                    return new DateTime(curRow.Year, curRow.SubYear, 1);
                case DatePeriodEnum.PeriodQuarter:
                    return new DateTime(curRow.Year, 3 * curRow.SubYear - 2, 1);
                case DatePeriodEnum.PeriodYear:
                    return new DateTime(curRow.Year, 1, 1);
            }

            throw new ArgumentException(
                $"CalculatorCasesByCategoryOverTime.NextRowValue - Unknown OverTimePeriod: {OverTimePeriod}");
        }

        /// <summary>
        /// Steps one period forward from a period start. Starts fall on day 1, so AddMonths keeps
        /// landing on the first of the month. The steps must match the starts from GetDateFromRow,
        /// or the row loop would move off the bucket keys.
        /// </summary>
        private DateTime NextDate(DateTime curTime)
        {
            switch (OverTimePeriod)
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
            }

            throw new ArgumentException(
                $"CalculatorCasesByCategoryOverTime.NextRowValue - Unknown OverTimePeriod: {OverTimePeriod}");
        }

        /// <summary>
        /// Count counts items and CountCaseId counts distinct cases. The other functions need a
        /// value column, and each item's Value is cast to TimeSpan or converted to double.
        /// </summary>
        private double Aggregate(IGrouping<object, CategoryItem> grp, SuperColumn valueColumn)
        {
            if (Function == EnumAggregateFunction.Count)
            {
                return grp.Count();
            }

            if (Function == EnumAggregateFunction.CountCaseId)
            {
                return grp.DistinctBy(p => p.CaseId).Count();
            }

            IEnumerable<double> values;

            // TimeSpan values are converted to the chosen unit, and Months and any unlisted unit
            // use days. 36 hours becomes 1.5 with Days and 36 with Hours.
            if ((valueColumn != null) && (valueColumn.DataType == TypeEnum.TimeSpan))
            {
                switch (TimespanAggregateDurationType)
                {
                    case TimeSpanDurationTypeEnum.Seconds:
                        values = grp.Select(p => ((TimeSpan)p.Value).TotalSeconds);
                        break;
                    case TimeSpanDurationTypeEnum.Minutes:
                        values = grp.Select(p => ((TimeSpan)p.Value).TotalMinutes);
                        break;
                    case TimeSpanDurationTypeEnum.Hours:
                        values = grp.Select(p => ((TimeSpan)p.Value).TotalHours);
                        break;
                    case TimeSpanDurationTypeEnum.Days:
                        values = grp.Select(p => ((TimeSpan)p.Value).TotalDays);
                        break;
                    case TimeSpanDurationTypeEnum.Weeks:
                        values = grp.Select(p => ((TimeSpan)p.Value).TotalDays / 7.0);
                        break;
                    case TimeSpanDurationTypeEnum.Months:
                        values = grp.Select(p => ((TimeSpan)p.Value).TotalDays);
                        break;
                    default:
                        values = grp.Select(p => ((TimeSpan)p.Value).TotalDays);
                        break;
                }
            }
            else
            {
                // A non-TimeSpan value is converted to double, so int, long and decimal boxes are
                // accepted here.
                values = grp.Select(p => Convert.ToDouble(p.Value));
            }

            // values is lazy, so each call below enumerates the group again. Any Function not
            // listed returns 0.
            switch (Function)
            {
                case EnumAggregateFunction.Sum:
                    return SuperStatistics.Sum(values);
                case EnumAggregateFunction.Average:
                    return SuperStatistics.Mean(values.ToArray());
                case EnumAggregateFunction.Maximum:
                    return SuperStatistics.Max(values.ToArray());
                case EnumAggregateFunction.Minimum:
                    return SuperStatistics.Min(values.ToArray());
                case EnumAggregateFunction.Median:
                    return SuperStatistics.Median(values.ToArray());
            }

            return 0;
        }

        /// <summary>
        /// Builds items when the date is a case attribute, so each item's period comes from its
        /// case. A case category gives one item per case row; an event category gives one item per
        /// event, each carrying its case's date and value, so a case counts once per event for
        /// Count and Sum. Count functions give every item the value 1; otherwise the case's
        /// ValueColumnName value is used and items with a null value are dropped.
        /// </summary>
        private IEnumerable<CategoryItem> GetTimeCaseAttributeQuery(SuperCaseView caseView)
        {
            var log = caseView.Log;
            var categoryColumn = log.GetColumn(CategoryColumnName);
            var dateColumn = log.GetColumn(DateAttributeName);

            ArgumentNullException.ThrowIfNull(categoryColumn, "Attribute: " + CategoryColumnName + " doesn't exist.");
            ArgumentNullException.ThrowIfNull(dateColumn, "Attribute: " + DateAttributeName + " doesn't exist.");

            if (categoryColumn.Source == SourceEnum.Case && dateColumn.Source == SourceEnum.Case)
            {
                //Both case attributes
                if (Function == EnumAggregateFunction.Count || Function == EnumAggregateFunction.CountCaseId)
                {
                    ArgumentNullException.ThrowIfNull(DateAttributeName, "DateAttributeName");
                    // Items need a category and a date after _minAllowedDate. Year and sub-year
                    // come from SubYearHelper for OverTimePeriod, the same keys the row loop
                    // matches on.
                    return caseView.Rows.Select(c => new { c, categoryValue = c.GetValue(CategoryColumnName) })
                        .Select(a => new { a, value = 1 })
                        .Select(a => new { a, date = a.a.c.GetDateTime(DateAttributeName) })
                        .Where(a => (a.a.a.categoryValue != null) && (a.date != null) &&
                                    (a.date.Value > _minAllowedDate))
                        .Select(a => new { a, year = SubYearHelper.GetYear((DateTime)a.date, OverTimePeriod) })
                        .Select(a => new { a, subYear = SubYearHelper.GetSubYear((DateTime)a.a.date, OverTimePeriod) })
                        .Select(a => new CategoryItem
                        {
                            CaseId = a.a.a.a.a.c.CaseIdString,
                            CategoryValue = a.a.a.a.a.categoryValue,
                            Year = a.a.year,
                            SubYear = a.subYear,
                            Value = a.a.a.a.value
                        });
                }

                System.ArgumentNullException.ThrowIfNull(this.DateAttributeName, "DateAttributeName");
                var valueColumn = log.GetColumn(this.ValueColumnName);
                return caseView.Rows.Select(c => new { c, categoryValue = c.GetValue(CategoryColumnName) })
                    .Select(a => new { a, value = a.c.GetValue(ValueColumnName) })
                    .Select(a => new { a, date = a.a.c.GetDateTime(DateAttributeName) })
                    .Where(a => (a.a.a.categoryValue != null) &&
                                (a.a.value != null) &&
                                (a.date != null) &&
                                (a.date.Value > _minAllowedDate))
                    .Select(a => new { a, year = SubYearHelper.GetYear((DateTime)a.date, OverTimePeriod) })
                    .Select(a => new { a, subYear = SubYearHelper.GetSubYear((DateTime)a.a.date, OverTimePeriod) })
                    .Select(a => new CategoryItem
                    {
                        CaseId = a.a.a.a.a.c.CaseIdString,
                        CategoryValue = a.a.a.a.a.categoryValue,
                        Year = a.a.year,
                        SubYear = a.subYear,
                        Value = a.a.a.a.value
                    });
            }

            // The category lives on the event, so it is read per event while the date comes from
            // the event's case.
            if (Function == EnumAggregateFunction.Count || Function == EnumAggregateFunction.CountCaseId)
            {
                // one is an event attribute
                System.ArgumentNullException.ThrowIfNull(this.DateAttributeName, "DateAttributeName");
                return caseView.GetAllEvents().Select(e =>
                        new { e, categoryValue = e.GetValue(CategoryColumnName) })
                    .Select(a => new { a, value = 1 })
                    .Select(a => new { a, date = a.a.e.Case.GetDateTime(DateAttributeName) })
                    .Where(a => (a.a.a.categoryValue != null) &&
                                (a.date != null) &&
                                (a.date.Value > _minAllowedDate))
                    .Select(a => new { a, year = SubYearHelper.GetYear((DateTime)a.date, OverTimePeriod) })
                    .Select(a => new { a, subYear = SubYearHelper.GetSubYear((DateTime)a.a.date, OverTimePeriod) })
                    .Select(a => new CategoryItem
                    {
                        CaseId = a.a.a.a.a.e.Case.CaseIdString,
                        CategoryValue = a.a.a.a.a.categoryValue,
                        Year = a.a.year,
                        SubYear = a.subYear,
                        Value = a.a.a.a.value
                    });
            }

            System.ArgumentNullException.ThrowIfNull(this.DateAttributeName, "DateAttributeName");
            return caseView.GetAllEvents().Select(e =>
                    new { e, categoryValue = e.GetValue(CategoryColumnName) })
                .Select(a => new { a, value = a.e.Case.GetValue(this.ValueColumnName) })
                .Select(a => new { a, date = a.a.e.Case.GetDateTime(DateAttributeName) })
                .Where(a => (a.a.a.categoryValue != null) &&
                            (a.a.value != null) &&
                            (a.date != null) &&
                            (a.date.Value > _minAllowedDate))
                .Select(a => new { a, year = SubYearHelper.GetYear((DateTime)a.date, OverTimePeriod) })
                .Select(a => new { a, subYear = SubYearHelper.GetSubYear((DateTime)a.a.date, OverTimePeriod) })
                .Select(a => new CategoryItem
                {
                    CaseId = a.a.a.a.a.e.Case.CaseIdString,
                    CategoryValue = a.a.a.a.a.categoryValue,
                    Year = a.a.year,
                    SubYear = a.subYear,
                    Value = a.a.a.a.value
                });
        }

        /// <summary>
        /// Builds items when the date is an event attribute. Each case's date is the
        /// DateAttributeName value of its first or last DateActivityName event, per
        /// ActivitySelectionType. A value that is not a DateTime becomes null through the as cast,
        /// and the item is dropped. Year here is the calendar year of that date, while SubYear
        /// comes from SubYearHelper.
        /// </summary>
        private IEnumerable<CategoryItem> GetTimeEventAttributeQuery(SuperCaseView caseView)
        {
            var log = caseView.Log;
            var categoryColumn = log.GetColumn(CategoryColumnName);
            var dateColumn = log.GetColumn(DateAttributeName);

            ArgumentNullException.ThrowIfNull(categoryColumn, "Attribute: " + CategoryColumnName + " doesn't exist.");
            ArgumentNullException.ThrowIfNull(dateColumn, "Attribute: " + DateAttributeName + " doesn't exist.");

            if (categoryColumn.Source == SourceEnum.Case && dateColumn.Source == SourceEnum.Event)
            {
                //Case attribute / Event attribute
                if (Function == EnumAggregateFunction.Count || Function == EnumAggregateFunction.CountCaseId)
                {
                    System.ArgumentNullException.ThrowIfNull(this.DateAttributeName, "DateAttributeName");
                    System.ArgumentNullException.ThrowIfNull(this.DateActivityName, "DateActivityName");
                    // With a case category there is one item per case row.
                    return caseView.Rows.Select(c => new { c, categoryValue = c.GetValue(CategoryColumnName) })
                        .Select(a => new { a, value = 1 })
                        .Select(a =>
                            new
                            {
                                a,
                                date = a.a.c.GetFirstOrLastEventAttributeValue(DateAttributeName, DateActivityName,
                                    ActivitySelectionType) as DateTime?
                            })
                        .Where(a => (a.a.a.categoryValue != null) &&
                                    (a.date != null) &&
                                    (a.date.Value > _minAllowedDate))
                        .Select(a => new CategoryItem
                        {
                            CaseId = a.a.a.c.CaseIdString,
                            CategoryValue = a.a.a.categoryValue,
                            Year = a.date.Value.Year,
                            SubYear = SubYearHelper.GetSubYear((DateTime)a.date, OverTimePeriod),
                            Value = (object)a.a.value
                        });
                }

                System.ArgumentNullException.ThrowIfNull(this.DateAttributeName, "DateAttributeName");
                System.ArgumentNullException.ThrowIfNull(this.DateActivityName, "DateActivityName");

                return caseView.Rows.Select(c => new { c, categoryValue = c.GetValue(CategoryColumnName) })
                    .Select(a => new { a, value = a.c.GetValue(this.ValueColumnName) })
                    .Select(a =>
                        new
                        {
                            a,
                            date = a.a.c.GetFirstOrLastEventAttributeValue(DateAttributeName, DateActivityName,
                                ActivitySelectionType) as DateTime?
                        })
                    .Where(a => (a.a.a.categoryValue != null) &&
                                (a.a.value != null) &&
                                (a.date != null) &&
                                (a.date.Value > _minAllowedDate))
                    .Select(a => new CategoryItem
                    {
                        CaseId = a.a.a.c.CaseIdString,
                        CategoryValue = a.a.a.categoryValue,
                        Year = a.date.Value.Year,
                        SubYear = SubYearHelper.GetSubYear((DateTime)a.date, OverTimePeriod),
                        Value = a.a.value
                    });
            }

            //Remaining cases are event / event.
            if (Function == EnumAggregateFunction.Count || Function == EnumAggregateFunction.CountCaseId)
            {
                System.ArgumentNullException.ThrowIfNull(this.DateAttributeName, "DateAttributeName");
                System.ArgumentNullException.ThrowIfNull(this.DateActivityName, "DateActivityName");

                // Every event of a case gets the same case-level date, so events are spread over
                // categories but not over periods.
                return caseView.GetAllEvents()
                    .Select(e => new { e, categoryValue = e.GetValue(CategoryColumnName) })
                    .Select(a => new { a, value = 1 })
                    .Select(a =>
                        new
                        {
                            a,
                            date = a.a.e.GetCase().GetFirstOrLastEventAttributeValue(DateAttributeName,
                                DateActivityName, ActivitySelectionType) as DateTime?
                        })
                    .Where(a => (a.a.a.categoryValue != null) &&
                                (a.date != null) &&
                                (a.date.Value > _minAllowedDate))
                    .Select(a => new CategoryItem
                    {
                        CaseId = a.a.a.e.GetCase().CaseIdString,
                        CategoryValue = a.a.a.categoryValue,
                        Year = a.date.Value.Year,
                        SubYear = SubYearHelper.GetSubYear((DateTime)a.date, OverTimePeriod),
                        Value = (object)a.a.value
                    });
            }

            System.ArgumentNullException.ThrowIfNull(this.DateAttributeName, "DateAttributeName");
            System.ArgumentNullException.ThrowIfNull(this.DateActivityName, "DateActivityName");

            return caseView.GetAllEvents().Select(e =>
                    new { e, categoryValue = e.GetValue(CategoryColumnName) })
                .Select(a => new { a, value = a.e.GetCase().GetValue(ValueColumnName) })
                .Select(a =>
                    new
                    {
                        a,
                        date = a.a.e.GetCase().GetFirstOrLastEventAttributeValue(DateAttributeName, DateActivityName,
                            ActivitySelectionType) as DateTime?
                    })
                .Where(a => (a.a.a.categoryValue != null) &&
                            (a.a.value != null) &&
                            (a.date != null) &&
                            (a.date.Value > _minAllowedDate))
                .Select(a => new CategoryItem
                {
                    CaseId = a.a.a.e.GetCase().CaseIdString,
                    CategoryValue = a.a.a.categoryValue,
                    Year = a.date.Value.Year,
                    SubYear = SubYearHelper.GetSubYear((DateTime)a.date, OverTimePeriod),
                    Value = a.a.value
                });
        }

        /// <summary>
        /// Builds a failed output with an empty period table, so callers always get a table. The
        /// error text and any exception go into Result, and CategoryTotals is not set.
        /// </summary>
        private OutputCasesByCategoryOverTime EmptyResultWithError(string errorMessage, Exception exception = null)
        {
            var table = CreateCasesByCategoryOverTimeTable();
            var result = new OutputCasesByCategoryOverTime()
            {
                OperatorName = GetType().Name ?? "",
                Tables = new DataTable[] { table },
                Result = new CalculatorResult(false),
                RemovedCaseView = null
            };
            result.Result.AddErrorMessage(errorMessage);
            result.Result.Exception = exception;
            return result;
        }

        /// <summary>
        /// The three period columns come first; FillDataTable appends one double column for each
        /// shown category.
        /// </summary>
        private static DataTable CreateCasesByCategoryOverTimeTable()
        {
            var result = new DataTable("CasesByCategoryOverTime")
            {
                Columns =
                {
                    new DataColumn()
                    {
                        ColumnName = PeriodDateColumnName,
                        DataType = typeof(DateTime),
                        Caption = "Period Date"
                    },
                    new DataColumn()
                    {
                        ColumnName = PeriodYearColumnName,
                        DataType = typeof(int),
                        Caption = "Period Date"
                    },
                    new DataColumn()
                    {
                        ColumnName = PeriodSubYearColumnName,
                        DataType = typeof(int),
                        Caption = "Period Date"
                    }
                }
            };
            return result;
        }

        /// <summary>
        /// FilterList is JSON-ignored, so its settings are first copied into FilterListSettings,
        /// which is serialized with the rest.
        /// </summary>
        public string SaveSettingsToString()
        {
            FilterListSettings = FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Deserializes into a temporary instance and copies the settings over one by one.
        /// TimespanAggregateDurationType and MinimumRate are not copied. FilterList is reloaded
        /// only when the text carries filter settings; otherwise the current list stays. Invalid
        /// JSON throws from JsonConvert.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            var result = JsonConvert.DeserializeObject<CalculatorCasesByCategoryOverTime>(text);
            if (result != null)
            {
                DateAttributeName = result.DateAttributeName;
                DateActivityName = result.DateActivityName;
                ActivitySelectionType = result.ActivitySelectionType;
                OverTimePeriod = result.OverTimePeriod;
                Function = result.Function;
                ValueColumnName = result.ValueColumnName;
                CategoryColumnName = result.CategoryColumnName;
                MaxCategories = result.MaxCategories;
                CategoryOrdering = result.CategoryOrdering;
                AutomaticDurationCalculation = result.AutomaticDurationCalculation;
                MaxTimePeriods = result.MaxTimePeriods;

                if (result.FilterListSettings != null)
                {
                    FilterList.LoadSettingsFromText(result.FilterListSettings);
                }
            }
        }

        /// <summary>
        /// Returns the part of caseView whose category equals categoryColumnValue. The runtime type
        /// of the value must map to the column's exact TypeEnum, with no conversion, and a null
        /// value fails at the dynamic GetType call.
        /// </summary>
        public SuperCaseView GetSelectedData(object categoryColumnValue, SuperCaseView caseView)
        {
            var column1 = caseView.Log.GetColumn(this.CategoryColumnName);
            if (column1 == null)
            {
                throw new ArgumentException("ColumnName1 = [" + this.CategoryColumnName + "] cannot be found");
            }

            // Dynamic dispatch fetches the runtime type. Its TypeEnum is then compared with the
            // column's DataType.
            dynamic convertedFilterValue = TypeHelper.GetTypeEnum(((dynamic)categoryColumnValue).GetType());

            if (column1.DataType != convertedFilterValue)
            {
                object[] objArray = new object[2]
                {
                    (object)column1.DataType,
                    convertedFilterValue
                };
                throw new ArgumentException(string.Format(
                    "For value 1 this data type was expected: {0}, but this type was passed in: {1}", objArray));
            }

            var filterAttribute = new FilterAttribute
            {
                ColumnName = this.CategoryColumnName,
                CompareMethod = CompareMethodEnum.Equal,
                CompareValue = categoryColumnValue
            };
            return filterAttribute.Filter(caseView);
        }

        /// <summary>
        /// Narrows to one category, then to one period starting at datePeriod, such as a PeriodDate
        /// from the result table. The upper end is one OverTimePeriod later: monthly, 2023-03-01
        /// gives 2023-04-01. The category filter runs before the date column is checked, so a bad
        /// date setting throws only after that filter has run.
        /// </summary>
        public SuperCaseView GetSelectedData(object categoryColumnValue, DateTime datePeriod, SuperCaseView caseView)
        {
            var column1 = caseView.Log.GetColumn(this.CategoryColumnName);
            if (column1 == null)
            {
                throw new ArgumentException("ColumnName1 = [" + this.CategoryColumnName + "] cannot be found");
            }

            dynamic convertedFilterValue = TypeHelper.GetTypeEnum(((dynamic)categoryColumnValue).GetType());

            if (column1.DataType != convertedFilterValue)
            {
                object[] objArray = new object[2]
                {
                    (object)column1.DataType,
                    convertedFilterValue
                };
                throw new ArgumentException(string.Format(
                    "For value 1 this data type was expected: {0}, but this type was passed in: {1}", objArray));
            }

            var filterAttribute = new FilterAttribute
            {
                ColumnName = this.CategoryColumnName,
                CompareMethod = CompareMethodEnum.Equal,
                CompareValue = categoryColumnValue
            };
            var data = filterAttribute.Filter(caseView);
            var log = caseView.Log;

            ArgumentNullException.ThrowIfNull(DateAttributeName, "DateAttributeName");
            if (!log.HasColumn(DateAttributeName))
            {
                throw new ArgumentException($"DateAttributeName: " + DateAttributeName + " doesn't exist.");
            }

            var dateColumn = log.GetColumn(DateAttributeName);
            ArgumentNullException.ThrowIfNull(dateColumn, "DateAttributeName: " + DateAttributeName + " doesn't exist.");
            if (dateColumn.DataType != TypeEnum.DateTime)
            {
                throw new ArgumentException(
                    $"Column(DateAttributeName).DataType: {dateColumn.DataType} should be DateTime.");
            }

            DateTime curTime = datePeriod;
            DateTime maxTime;
            switch (OverTimePeriod)
            {
                case DatePeriodEnum.PeriodDay:
                    maxTime = datePeriod.AddDays(1);
                    break;
                case DatePeriodEnum.PeriodWeek:
                    maxTime = datePeriod.AddDays(7);
                    break;
                case DatePeriodEnum.PeriodMonth:
                    maxTime = datePeriod.AddMonths(1);
                    break;
                case DatePeriodEnum.PeriodQuarter:
                    maxTime = datePeriod.AddMonths(3);
                    break;
                case DatePeriodEnum.PeriodYear:
                    maxTime = datePeriod.AddYears(1);
                    break;
                default:
                    throw new ArgumentException($"Invalid OverTimePeriod: {OverTimePeriod}");
            }

            // Case dates use a Between filter on the attribute. Event dates use a date range
            // filter on DateActivityName events, and ActivitySelectionType is not passed to it.
            if (dateColumn.Source == SourceEnum.Case)
            {
                var filterDate = new FilterAttribute()
                {
                    ColumnName = DateAttributeName,
                    CompareMethod = CompareMethodEnum.Between,
                    LowerValue = curTime,
                    UpperValue = maxTime
                };
                return filterDate.Filter(data);
            }
            else
            {
                ArgumentNullException.ThrowIfNull(DateActivityName, "DateActivityName");
                var filterDate = new FilterDateRange()
                {
                    StartDate = curTime,
                    EndDate = maxTime,
                    FilterType = ETimeFilterType.Activity,
                    ActivityName = DateActivityName
                };
                return filterDate.Filter(data);
            }
        }

        /// <summary>
        /// Candidate category columns are visible String, Boolean, Int32 or Double columns from
        /// Log.GetAllColumns, except the case id column.
        /// </summary>
        public static string[] GetValidCategoryColumns(SuperCaseView caseView)
        {
            var result = caseView.Log.GetAllColumns().Where(column =>
                    (column.DataType == TypeEnum.String ||
                     column.DataType == TypeEnum.Boolean ||
                     column.DataType == TypeEnum.Int32 ||
                     column.DataType == TypeEnum.Double) && !column.Hidden &&
                    (column.ColumnName != caseView.CaseTable.Log.CaseTable.CaseIdColumnName))
                .Select(column => column.ColumnName).ToArray();
            return result;
        }

        /// <summary>
        /// Only case-table columns are offered, matching the item queries, which read the value
        /// from the case; the types equal those IsCaseViewValid accepts.
        /// </summary>
        public static string[] GetValidValueColumns(SuperCaseView caseView)
        {
            return caseView.CaseTable.ColumnList.Where(column => (column.DataType == TypeEnum.Int32
                                                                  || column.DataType == TypeEnum.Double ||
                                                                  column.DataType == TypeEnum.Int64
                                                                  || column.DataType == TypeEnum.Double ||
                                                                  column.DataType == TypeEnum.TimeSpan) &&
                                                                 !column.Hidden).Select(column => column.ColumnName)
                .ToArray();
        }

        /// <summary>
        /// Hidden DateTime columns are included here, unlike in the category and value lists.
        /// </summary>
        public static string[] GetValidDateAttributeNames(SuperCaseView caseView)
        {
            var result = caseView.Log.GetAllColumns()
                .Where(column => column.DataType == TypeEnum.DateTime)
                .Select(column => column.ColumnName).ToArray();
            return result;
        }

        public static string[] GetValidActivities(SuperCaseView caseView)
        {
            var result = caseView.GetAllEvents().Select(e => e.Activity).Distinct().ToArray();
            return result;
        }

        /// <summary>
        /// Matches the First-or-Last rule in IsCaseViewValid.
        /// </summary>
        public static EventSelectionType[] GetValidActivitySelectionTypes()
        {
            return new EventSelectionType[] { EventSelectionType.First, EventSelectionType.Last };
        }

        /// <summary>
        /// Plain Count is not offered, although IsCaseViewValid and Aggregate both accept it.
        /// </summary>
        public static EnumAggregateFunction[] GetValidEnumSummaryFunctions()
        {
            return new EnumAggregateFunction[]
            {
                EnumAggregateFunction.CountCaseId, EnumAggregateFunction.Sum, EnumAggregateFunction.Average,
                EnumAggregateFunction.Maximum, EnumAggregateFunction.Median, EnumAggregateFunction.Minimum
            };
        }
    }
}
