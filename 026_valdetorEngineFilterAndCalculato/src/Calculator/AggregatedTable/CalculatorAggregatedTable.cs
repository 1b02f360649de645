/*
 * Groups the rows of a case view by the string form of one attribute, computes a configured list
 * of metrics for each group, and returns them as a DataTable. The table has one string column for
 * the group and one nullable double column per metric. Calculate checks the settings through
 * IsCaseViewValid, puts the rows into buckets, drops groups below MinCaseCount and fills each
 * group's values through ComputeMetric. It then sorts by one metric if SortByMetric is set and
 * writes at most MaxRows rows. Settings round-trip as JSON through SaveSettingsToString and
 * LoadSettingsFromText, and a second namespace holds plain data classes for a category-over-time
 * output.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.Helpers;
using Microsoft.CSharp.RuntimeBinder;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculator.AggregatedTable
{
    /// <summary>
    /// Multi-metric aggregated table. Groups case rows by a categorical attribute and
    /// emits one DataTable row per group with N user-defined metric columns.
    /// </summary>
    public class CalculatorAggregatedTable : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// Raised once, with 100, after the table is filled; an exception thrown by a handler is
        /// logged and does not fail the calculation.
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Attribute path to group by. Each distinct value of this attribute becomes one output row.
        /// </summary>
        public string GroupByColumn { get; set; }

        /// <summary>
        /// One entry per output column. Per-action configuration so users can mix
        /// CaseCount + EventCount + AttributeX(Sum, val) + AttributeX(P95, val) in one query.
        /// </summary>
        public List<AggregatedMetricSpec> Metrics { get; set; }

        /// <summary>
        /// Optional name of the metric to sort output rows by.
        /// If null or empty, rows keep the order in which their groups were first encountered.
        /// </summary>
        public string SortByMetric { get; set; }

        /// <summary>Direction when SortByMetric is set. Default: Descending.</summary>
        public AggregatedSortOrder SortOrder { get; set; }

        /// <summary>Maximum number of group rows to emit. Default 100.</summary>
        public int MaxRows { get; set; } = 100;

        /// <summary>Minimum case count a group must have to be emitted. Default 1.</summary>
        public int MinCaseCount { get; set; } = 1;

        /// <summary>
        /// Checks only this instance's settings; caseView is not read. The first failed check
        /// returns an Error result with one message, and a blank GroupByColumn is reported before a
        /// null or empty Metrics list.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var result = new CalculatorResult(BlockResultTypeEnum.Success);

            if (string.IsNullOrWhiteSpace(GroupByColumn))
            {
                result = new CalculatorResult(BlockResultTypeEnum.Error);
                result.AddErrorMessage("GroupByColumn is required.");
                return result;
            }
            if (Metrics == null || Metrics.Count == 0)
            {
                result = new CalculatorResult(BlockResultTypeEnum.Error);
                result.AddErrorMessage("Metrics is required and must contain at least one entry.");
                return result;
            }
            return result;
        }

        /// <summary>
        /// A null Metrics list counts as 0; for example, three metrics and GroupByColumn "Region"
        /// give "show 3 metrics grouped by Region".
        /// </summary>
        public string ToEnglish(SuperCaseView caseView)
        {
            var n = Metrics?.Count ?? 0;
            return $"show {n} metrics grouped by {GroupByColumn}";
        }

        /// <summary>
        /// On success the suggested settings are this instance's current settings, serialized
        /// through SaveSettingsToString.
        /// </summary>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            var validation = IsCaseViewValid(caseView);
            if (!validation.IsOk)
            {
                return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings,
                    "Invalid settings for CalculatorAggregatedTable");
            }
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success)
            {
                SuggestedOperatorSettings = SaveSettingsToString(),
            };
        }

        /// <inheritdoc />
        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            // The outer try turns any exception, such as one from building columns or reading
            // rows, into an output with an empty table and the exception in Result, so callers
            // never see a throw.
            try
            {
                var validation = IsCaseViewValid(caseView);
                // Invalid settings produce a null count and an empty one-column table, carrying
                // the validation result.
                if (!validation.IsOk)
                    return new CalculatorOutputBase(this.GetType().Name!, null, CreateEmptyTable())
                        { Result = validation };

                // 1. Group cases by the group-by attribute value
                // 2. For each group, compute every metric on the group's case set
                // 3. Emit one DataRow per group with group-by value + N metric columns
                var groupByColumn = GroupByColumn;
                var metrics = Metrics;
                var groups = new Dictionary<string, List<SuperCaseRow>>();

                foreach (var cr in caseView.Rows)
                {
                    // Rows are grouped by the ToString of the value, so values that print alike
                    // share a group, and a null value is keyed as "(null)" and forms its own
                    // group.
                    string key = cr.GetValue(groupByColumn)?.ToString() ?? "(null)";
                    if (!groups.TryGetValue(key, out var bucket))
                    {
                        bucket = new List<SuperCaseRow>();
                        groups[key] = bucket;
                    }
                    bucket.Add(cr);
                }

                // Build output DataTable
                var dt = new DataTable("AggregatedTable");
                // The group column is named after GroupByColumn itself, so its values are written
                // with that same name further down.
                dt.Columns.Add(new DataColumn
                {
                    ColumnName = groupByColumn,
                    DataType = typeof(string),
                    Caption = groupByColumn,
                });
                foreach (var m in metrics)
                {
                    // Each metric's Name becomes a column name; DataTable rejects a second column
                    // with the same name, and the resulting exception is handled by the outer
                    // catch.
                    dt.Columns.Add(new DataColumn
                    {
                        ColumnName = m.Name,
                        DataType = typeof(double),
                        Caption = m.Name,
                        AllowDBNull = true,
                    });
                }

                // Pre-compute each group's metric values
                var computedRows = new List<(string groupKey, Dictionary<string, double?> values, int caseCount)>();
                foreach (var kvp in groups)
                {
                    // Small groups are skipped before any metric is computed; for example, with
                    // MinCaseCount 5, a group of 3 cases produces no row.
                    if (kvp.Value.Count < MinCaseCount) continue;
                    var vals = new Dictionary<string, double?>();
                    foreach (var m in metrics)
                    {
                        vals[m.Name] = ComputeMetric(m, kvp.Value);
                    }
                    computedRows.Add((kvp.Key, vals, kvp.Value.Count));
                }

                // Sort if configured
                var sortKey = SortByMetric;
                if (!string.IsNullOrEmpty(sortKey))
                {
                    // A missing or null sort value is replaced by double.MinValue when descending
                    // and by double.MaxValue when ascending, so such groups go last in either
                    // direction; the LINQ sort is stable, so ties keep their earlier order.
                    if (SortOrder == AggregatedSortOrder.Descending)
                        computedRows = computedRows.OrderByDescending(
                            r => r.values.TryGetValue(sortKey, out var v) && v.HasValue ? v.Value : double.MinValue).ToList();
                    else
                        computedRows = computedRows.OrderBy(
                            r => r.values.TryGetValue(sortKey, out var v) && v.HasValue ? v.Value : double.MaxValue).ToList();
                }

                // Trim to MaxRows
                var count = 0;
                foreach (var (groupKey, values, _) in computedRows)
                {
                    // The limit is applied after sorting, so with a sort metric set, the rows kept
                    // are the top MaxRows by that metric; a MaxRows of 0 or less set directly on
                    // the property emits no rows.
                    if (count >= MaxRows) break;
                    var row = dt.NewRow();
                    row[groupByColumn] = groupKey;
                    foreach (var m in metrics)
                    {
                        // A metric that yielded null, such as a group without numeric values, is
                        // stored as DBNull because the column allows it.
                        if (values.TryGetValue(m.Name, out var v) && v.HasValue)
                            row[m.Name] = v.Value;
                        else
                            row[m.Name] = DBNull.Value;
                    }
                    dt.Rows.Add(row);
                    count++;
                }

                try { ProgressEvent?.Invoke(100); }
                catch (Exception ex) { valdetor.SuperLogging.Log.Error(ex, ex.Message ?? ""); }

                // The count passed on is the number of rows written, which can be less than the
                // number of groups because of MinCaseCount and MaxRows.
                return new CalculatorOutputBase(this.GetType().Name!, count, dt);
            }
            catch (Exception ex)
            {
                valdetor.SuperLogging.Log.Error(ex, $"CalculatorAggregatedTable.Calculate exception: {ex.Message}");
                var output = new CalculatorOutputBase(this.GetType().Name!, null, CreateEmptyTable())
                {
                    Result = new CalculatorResult(false) { Exception = ex }
                };
                output.Result!.AddErrorMessage($"CalculatorAggregatedTable.Calculate - System Error: {ex.Message}");
                return output;
            }
        }

        /// <summary>
        /// Compute a single metric over a group's case set.
        /// </summary>
        private double? ComputeMetric(AggregatedMetricSpec m, List<SuperCaseRow> cases)
        {
            // CaseCount and EventCount need no attribute; EventCount adds up each case's Events
            // length in a long before it is returned as a double.
            switch (m.Function)
            {
                case AggregatedMetricFunction.CaseCount:
                    return cases.Count;

                case AggregatedMetricFunction.EventCount:
                    long ec = 0;
                    foreach (var cr in cases) ec += cr.Events.Length;
                    return ec;
            }

            // For value-bearing functions we need an attribute path
            if (string.IsNullOrWhiteSpace(m.ColumnName))
                return null;

            // Only values that are non-null and convertible are kept, so Average, Sum and the
            // percentiles cover the cases that have a number, not the whole group; with none left,
            // the metric is null.
            var values = new List<double>(cases.Count);
            foreach (var cr in cases)
            {
                object v = cr.GetValue(m.ColumnName);
                if (v != null && TryConvertToDouble(v, out var d))
                    values.Add(d);
            }
            if (values.Count == 0)
                return null;

            switch (m.Function)
            {
                case AggregatedMetricFunction.Sum:      return values.Sum();
                case AggregatedMetricFunction.Average:  return values.Average();
                case AggregatedMetricFunction.Min:      return values.Min();
                case AggregatedMetricFunction.Max:      return values.Max();
                // Percentiles interpolate between the two nearest sorted values; see Percentile.
                case AggregatedMetricFunction.Median:   return Percentile(values, 50);
                case AggregatedMetricFunction.P75:      return Percentile(values, 75);
                case AggregatedMetricFunction.P90:      return Percentile(values, 90);
                case AggregatedMetricFunction.P95:      return Percentile(values, 95);
                case AggregatedMetricFunction.P99:      return Percentile(values, 99);
                case AggregatedMetricFunction.Stddev:   return Stddev(values);
                case AggregatedMetricFunction.CV:
                    var mean = values.Average();
                    // CV is the sample standard deviation as a percentage of the mean, and it is
                    // null when the mean is within 1e-12 of zero. For example, values 2, 4 and 6
                    // have mean 4 and stddev 2, giving 50.
                    if (Math.Abs(mean) < 1e-12) return null;
                    return (Stddev(values) / mean) * 100.0;
                // Any function value not listed here yields null rather than an error.
                default:
                    return null;
            }
        }

        private static bool TryConvertToDouble(object v, out double result)
        {
            try { result = Convert.ToDouble(v); return true; }
            catch { result = 0; return false; }
        }

        /// <summary>
        /// Linear interpolation at rank (n−1)·p/100 over a sorted copy. For example, with [10, 20,
        /// 30, 40] and p = 75, rank = 2.25, lo = 2 and hi = 3, giving 30·0.75 + 40·0.25 = 32.5; for
        /// an empty list it returns 0.
        /// </summary>
        private static double Percentile(List<double> data, double p)
        {
            if (data.Count == 0) return 0;
            var sorted = data.OrderBy(x => x).ToList();
            var rank = (sorted.Count - 1) * (p / 100.0);
            var lo = (int)Math.Floor(rank);
            var hi = (int)Math.Ceiling(rank);
            if (lo == hi) return sorted[lo];
            return sorted[lo] * (hi - rank) + sorted[hi] * (rank - lo);
        }

        /// <summary>
        /// Sample standard deviation with an n−1 divisor, and fewer than two values give 0. For
        /// example, 2, 4 and 6 have squared deviations summing to 8, and 8/2 = 4 gives sqrt 2.
        /// </summary>
        private static double Stddev(List<double> data)
        {
            if (data.Count < 2) return 0;
            var mean = data.Average();
            double sumSq = 0;
            foreach (var v in data) { var d = v - mean; sumSq += d * d; }
            return Math.Sqrt(sumSq / (data.Count - 1));
        }

        /// <summary>
        /// The table has only the group column, named "Group" when GroupByColumn is null, and no
        /// metric columns.
        /// </summary>
        private DataTable CreateEmptyTable()
        {
            return new DataTable("AggregatedTable")
            {
                Columns =
                {
                    new DataColumn { ColumnName = GroupByColumn ?? "Group", DataType = typeof(string) },
                },
            };
        }

        #region settings IO

        public string SaveSettingsToString()
        {
            // Serializes the whole instance, so the resulting text holds the settings properties
            // that LoadSettingsFromText copies back.
            return ValdetorJson.SerializeObject(this);
        }

        public void LoadSettingsFromText(string text)
        {
            // Settings are read into a separate instance and copied field by field; when the text
            // deserializes to null, the current settings stay as they are.
            var c = Newtonsoft.Json.JsonConvert.DeserializeObject<CalculatorAggregatedTable>(text);
            if (c != null)
            {
                GroupByColumn = c.GroupByColumn;
                Metrics       = c.Metrics;
                SortByMetric  = c.SortByMetric;
                SortOrder     = c.SortOrder;
                // Values of zero or below fall back to the property defaults: MaxRows 100 and
                // MinCaseCount 1.
                MaxRows       = c.MaxRows <= 0 ? 100 : c.MaxRows;
                MinCaseCount  = c.MinCaseCount <= 0 ? 1 : c.MinCaseCount;
            }
        }

        #endregion
    }
}

namespace valdetor.Engine.FilterAndCalculator.Calculator.Advanced
{
    using System;
    using valdetor.Engine.FilterAndCalculator.Calculators;

    /// <summary>
    /// Output delivered to the page when the Cases by Category Over Time Calculator executes.
    /// </summary>
    public class OutputCasesByCategoryOverTime : CalculatorOutputBase
    {
        /// <summary>
        /// One entry per category, each carrying its total, count and the items behind it.
        /// </summary>
        public CategoryTotalItem[]? CategoryTotals { get; set; }

        public OutputCasesByCategoryOverTime() : base()
        {
        }
    }

    public class CategoryItem
    {
        public object? CategoryValue { get; set; }
        public int Year { get; set; }
        public int SubYear { get; set; }
        public object? Value { get; set; }

        public DateTime RepresentativeDate { get; set; }

        public string? CaseId { get; set; }
    }

    public class CategoryTotalItem
    {
        public object? CategoryValue { get; set; }
        public double TotalValue { get; set; }
        public double Slope { get; set; }
        public int Count { get; set; }
        public CategoryItem[]? Items { get; set; }
    }
}
