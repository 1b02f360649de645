/*
 * Gives the AI tools for inspecting the loaded log's columns: a case-insensitive substring search
 * over case and event column names, and per-column value statistics used to pick filter
 * thresholds. Both kernel functions first check `_context.IsLogLoaded` and report problems as
 * returned text rather than exceptions. The statistics tool finds the column through `GetColumn`,
 * chooses case rows or events with `IsCaseColumn`, and then summarises the values by data type.
 * Two private helpers turn compare methods and clarification options into user-facing wording. A
 * static map, which ignores case in its keys, links short calculator keys to a display name, a
 * description and an engine class name; two keys, `dataset_info` and `data_info`, name the same
 * engine class.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.SemanticKernel;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.SemanticKernel.ProcessMining.Context;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace valdetor.SemanticKernel.ProcessMining.Plugins;

/// <summary>
/// Semantic Kernel plugin providing AI tools for building process mining analyses.
/// </summary>
public partial class BuilderPlugin
{
    /// <summary>
    /// Get a human-readable display name for a CompareMethodEnum value.
    /// </summary>
    private static string GetCompareMethodDisplay(CompareMethodEnum method)
    {
        // Enum values without a listed phrase fall back to the enum member name, so the result is
        // never empty.
        return method switch
        {
            CompareMethodEnum.Equal => "equals",
            CompareMethodEnum.NotEqual => "not equals",
            CompareMethodEnum.Contains => "contains",
            CompareMethodEnum.BeginsWith => "begins with",
            CompareMethodEnum.EndsWith => "ends with",
            CompareMethodEnum.GreaterThan => ">",
            CompareMethodEnum.GreaterThanOrEqual => ">=",
            CompareMethodEnum.LessThan => "<",
            CompareMethodEnum.LessThanOrEqual => "<=",
            CompareMethodEnum.Between => "between",
            CompareMethodEnum.IsOneOf => "is one of",
            CompareMethodEnum.DayEqual => "date equals",
            CompareMethodEnum.DayGreaterThan => "date >",
            CompareMethodEnum.DayGreaterThanOrEqual => "date >=",
            CompareMethodEnum.DayLessThan => "date <",
            CompareMethodEnum.DayLessThanOrEqual => "date <=",
            _ => method.ToString()
        };
    }

    /// <summary>
    /// Generate a user-friendly clarification response when intent analysis indicates the request
    /// does not clearly map to a Compare method.
    /// </summary>
    /// <param name="userIntent">The normalized user intent description.</param>
    /// <param name="options">The available clarification options.</param>
    /// <returns>A friendly question to the user about which interpretation they meant.</returns>
    private string GenerateClarificationResponse(string userIntent, List<ClarificationOption> options)
    {
        // Builds a numbered menu from the options in list order and adds one extra entry for
        // anything else; with two options the lines read 1, 2 and then 3 "Something else?", and an
        // empty list yields only entry 1.
        var sb = new StringBuilder();
        // `userIntent` is placed verbatim after "You asked to", so callers should pass a verb
        // phrase.
        sb.AppendLine($"I want to make sure I apply the right filter. You asked to {userIntent}.");
        sb.AppendLine();
        sb.AppendLine("Did you mean:");

        for (var i = 0; i < options.Count; i++)
        {
            sb.AppendLine($"  {i + 1}. {options[i].Description}");
        }

        sb.AppendLine($"  {options.Count + 1}. Something else?");
        sb.AppendLine();
        sb.AppendLine("Please specify which option or describe what you want.");

        return sb.ToString();
    }

    /// <summary>
    /// Find columns matching a partial name.
    /// </summary>
    [KernelFunction("find_matching_columns")]
    [Description("Find columns matching a partial name. Use this when the user's column reference is ambiguous.")]
    public string FindMatchingColumns(
        [Description("Partial column name to search for")] string searchTerm)
    {
        // Without a loaded log there are no tables to search, so the tool returns error text for
        // the model instead of throwing.
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded.";
        }

        var log = _context.Log;
        // Each match keeps its level so the output can tell case and event columns apart; a name
        // present in both tables is listed twice, once per level.
        var matches = new List<(string name, string level, string type)>();

        // Search case columns
        if (log.CaseTable?.ColumnList != null)
        {
            // Columns with a null name are skipped because calling `Contains` on a null name would
            // throw.
            foreach (var col in log.CaseTable.ColumnList.Where(c => c.ColumnName != null))
            {
                // Case-insensitive substring match, so "amt" finds "TotalAmt"; an empty search
                // term matches every named column.
                if (col.ColumnName.Contains(searchTerm, StringComparison.OrdinalIgnoreCase))
                {
                    matches.Add((col.ColumnName, "Case", GetDataTypeDescription(col.DataType)));
                }
            }
        }

        // Search event columns
        if (log.EventTable?.ColumnList != null)
        {
            foreach (var col in log.EventTable.ColumnList.Where(c => c.ColumnName != null))
            {
                if (col.ColumnName.Contains(searchTerm, StringComparison.OrdinalIgnoreCase))
                {
                    matches.Add((col.ColumnName, "Event", GetDataTypeDescription(col.DataType)));
                }
            }
        }

        // When nothing matches, the reply points the model to `get_attributes()` for the full
        // column list.
        if (!matches.Any())
        {
            return $"No columns found matching '{searchTerm}'. Use get_attributes() to see all columns.";
        }

        var sb = new StringBuilder();
        sb.AppendLine($"Columns matching '{searchTerm}':");
        sb.AppendLine();
        // Output order is case columns first, then event columns, each in table column order.
        foreach (var (name, level, type) in matches)
        {
            sb.AppendLine($"  - {name} ({level}-level, {type})");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Get statistics for a numeric column to determine filter thresholds.
    /// </summary>
    [KernelFunction("get_attribute_statistics")]
    [Description("Get statistics for a numeric or date attribute to help determine filter thresholds.")]
    public string GetAttributeStatistics(
        [Description("The attribute/column name")] string attributeName)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded.";
        }

        try
        {
            var log = _context.Log;

            // A null result here means the name matched no column, which leads to the suggestion
            // path below.
            var column = GetColumn(log, attributeName);

            if (column == null)
            {
                // If similar names exist they are offered as "Did you mean" choices; otherwise the
                // reply points to `get_attributes()`.
                var similar = GetSimilarColumnNames(log, attributeName);
                if (similar.Any())
                {
                    return $"Column '{attributeName}' not found. Did you mean: {string.Join(", ", similar)}?";
                }
                return $"Column '{attributeName}' not found. Use get_attributes() to see available columns.";
            }

            // The level decides the value source: one value per case row for case columns, or one
            // per event across every case otherwise.
            var isCaseLevel = IsCaseColumn(log, attributeName);
            var values = new List<object>();

            if (isCaseLevel)
            {
                // Values are read from `_context.ActiveCaseView`, not from the log tables used to
                // find the column; nulls are dropped, so the totals count only non-null values.
                values = _context.ActiveCaseView.Rows
                    .Select(c => c.GetValue(attributeName))
                    .Where(v => v != null)
                    .ToList();
            }
            else
            {
                values = _context.ActiveCaseView.GetAllEvents()
                    .Select(e => e.GetValue(attributeName))
                    .Where(v => v != null)
                    .ToList();
            }

            // Covers an empty view and a column whose values are all null.
            if (!values.Any())
            {
                return $"No values found for column '{attributeName}'.";
            }

            var sb = new StringBuilder();
            sb.AppendLine($"Statistics for '{attributeName}' ({(isCaseLevel ? "Case" : "Event")}-level, {GetDataTypeDescription(column.DataType)}):");
            sb.AppendLine();
            // N0 formatting adds thousand separators and no decimals, for example "12,345".
            sb.AppendLine($"  Total values: {values.Count:N0}");

            // For categorical types
            if (column.DataType == TypeEnum.String || column.DataType == TypeEnum.Boolean)
            {
                // Distinct values are compared by their string form, and the same strings are used
                // for the per-value counts below.
                var distinctValues = values.Select(v => v?.ToString() ?? "(null)").Distinct().ToList();
                sb.AppendLine($"  Distinct values: {distinctValues.Count:N0}");

                // Show actual values if there are few enough
                if (distinctValues.Count <= 15)
                {
                    // The value list is printed only when there are at most 15 distinct values, so
                    // `Take(15)` never cuts anything; with more values only the distinct count
                    // appears.
                    sb.AppendLine();
                    sb.AppendLine("  Values:");
                    foreach (var val in distinctValues.OrderBy(x => x).Take(15))
                    {
                        // Each listed value triggers a full rescan of all values, so the work
                        // grows with distinct count times total count.
                        var count = values.Count(v => (v?.ToString()) == val);
                        // The share is taken over all non-null values; for example, 30 of 120
                        // values gives "25.0%".
                        var percent = (double)count / values.Count * 100;
                        sb.AppendLine($"    '{val}': {count:N0} ({percent:F1}%)");
                    }
                }
            }
            else if (column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.Int64 || column.DataType == TypeEnum.Double || column.DataType == TypeEnum.TimeSpan)
            {
                // Boxed int, long, float and double values are converted directly; any other value
                // is formatted as text and parsed, and values that fail to parse become null and
                // are dropped.
                var numericValues = values.Select(v =>
                {
                    if (v is int i) return (double)i;
                    if (v is long l) return (double)l;
                    if (v is float f) return (double)f;
                    if (v is double d) return d;
                    return double.TryParse(v?.ToString(), out var parsed) ? parsed : (double?)null;
                }).Where(v => v.HasValue).Select(v => v!.Value).OrderBy(v => v).ToList();

                // If no value converts to a number, only the header and the total count are
                // printed.
                if (numericValues.Any())
                {
                    sb.AppendLine($"  Min: {numericValues.Min():N2}");
                    sb.AppendLine($"  Max: {numericValues.Max():N2}");
                    sb.AppendLine($"  Average: {numericValues.Average():N2}");
                    // The median is the element at index Count/2, with no averaging, so for [1, 2,
                    // 3, 4] it takes index 2 and prints 3.00.
                    sb.AppendLine($"  Median: {numericValues[numericValues.Count / 2]:N2}");
                    sb.AppendLine();
                    sb.AppendLine("  Percentiles (for filter threshold suggestions):");
                    // Each percentile index is Count times the fraction, truncated toward zero;
                    // with 10 values the 10th percentile reads index 1 and the 90th reads index 9.
                    // The fraction is below 1, so the index always stays within the list, and the
                    // 50th line always matches the median.
                    sb.AppendLine($"    10th: {numericValues[(int)(numericValues.Count * 0.10)]:N2}");
                    sb.AppendLine($"    25th: {numericValues[(int)(numericValues.Count * 0.25)]:N2}");
                    sb.AppendLine($"    50th: {numericValues[(int)(numericValues.Count * 0.50)]:N2}");
                    sb.AppendLine($"    75th: {numericValues[(int)(numericValues.Count * 0.75)]:N2}");
                    sb.AppendLine($"    90th: {numericValues[(int)(numericValues.Count * 0.90)]:N2}");
                }
            }
            else if (column.DataType == TypeEnum.DateTime)
            {
                // DateTime values are used as they are; other values are parsed from their text,
                // and failures are dropped before sorting.
                var dateValues = values.Select(v =>
                {
                    if (v is DateTime dt) return (DateTime?)dt;
                    return DateTime.TryParse(v?.ToString(), out var parsed) ? parsed : (DateTime?)null;
                }).Where(v => v.HasValue).Select(v => v!.Value).OrderBy(v => v).ToList();

                if (dateValues.Any())
                {
                    // Dates are printed without their time part, but the span uses the full
                    // timestamps, so 10.6 days rounds to "11 days" under N0.
                    sb.AppendLine($"  Earliest: {dateValues.Min():yyyy-MM-dd}");
                    sb.AppendLine($"  Latest: {dateValues.Max():yyyy-MM-dd}");
                    sb.AppendLine($"  Span: {(dateValues.Max() - dateValues.Min()).TotalDays:N0} days");
                }
            }

            // Data types not handled above get only the header and the total count.
            return sb.ToString();
        }
        catch (Exception ex)
        {
            // Any exception during lookup or conversion is returned as error text, so the kernel
            // call still yields a string.
            return $"Error getting statistics: {ex.Message}";
        }
    }

    /// <summary>
    /// Lock object for calculator type registry access.
    /// </summary>
    private static readonly object _registryLock = new object();

    /// <summary>
    /// Calculator type to (DisplayName, Description, EngineClass) mapping.
    /// </summary>
    private static readonly Dictionary<string, (string DisplayName, string Description, string EngineClass)> CalculatorTypeMap =
        new(StringComparer.OrdinalIgnoreCase)
        {
            // Case Analysis
            ["case_duration"] = ("Case Duration", "Statistics about case duration", "CalculatorCaseDurations"),
            ["time_between_activities"] = ("Time Between Activities", "Duration between two specific activities", "CalculatorTimeFromActivityToActivity"),
            ["time_to_activity"] = ("Time to Activity", "Duration from case start to an activity", "CalculatorTimeToActivity"),
            ["pair_performance"] = ("Activity Pair Performance", "Duration statistics for all activity pairs", "CalculatorPairPerformance"),
            ["concurrent_activities"] = ("Concurrent Activities", "Activities that run in parallel", "CalculatorConcurrentActivities"),
            ["main_duration_pairs"] = ("Main Duration Pairs", "Top bottleneck activity pairs by duration", "CalculatorMainDurationPairs"),

            // Activity Analysis
            ["start_activities"] = ("Start Activities", "Frequency of first activity in cases", "CalculatorCaseFrequencyByFirstEvent"),
            ["end_activities"] = ("End Activities", "Frequency of last activity in cases", "CalculatorCaseFrequencyByLastEvent"),
            ["activity_frequency"] = ("Activity Frequency", "Frequency of all activities", "CalculatorActivityFrequency"),
            ["activity_info"] = ("Activity Information", "Detailed information about all activities", "CalculatorActivityInfo"),

            // Variant Analysis
            ["variant_frequency"] = ("Variant DNA", "Process variants and their frequencies", "CalculatorCaseFrequencyByVariant"),

            // Case Attribute Analysis
            ["case_frequency_by_column"] = ("Case Frequency by Column", "Case count by attribute values", "CalculatorCaseFrequencyByCaseColumn"),
            ["event_frequency_by_column"] = ("Event Frequency by Column", "Event count by attribute values", "CalculatorEventFrequencyByEventColumn"),
            ["histogram"] = ("Histogram", "Distribution of numeric values", "CalculatorHistogram"),

            // Time Analysis
            ["events_by_day"] = ("Events by Day", "Event frequency by day of week", "CalculatorEventFrequencyByDay"),
            ["events_by_month"] = ("Events by Month", "Event frequency by month", "CalculatorEventFrequencyByMonth"),

            // Summary Statistics
            ["case_count"] = ("Case Count", "Count of cases", "CalculatorCaseCount"),
            ["event_count"] = ("Event Count", "Count of events", "CalculatorEventCount"),
            ["sum"] = ("Sum of Values", "Sum of a numeric column", "CalculatorSumEventColumn"),
            ["sum_for_activity"] = ("Sum for Activity", "Sum of a column for specific activity", "CalculatorSumEventColumnWithValue"),
            ["average"] = ("Average Value", "Average of a numeric column", "CalculatorAttributeAverage"),
            ["min"] = ("Minimum Value", "Minimum of a numeric column", "CalculatorAttributeMin"),
            ["max"] = ("Maximum Value", "Maximum of a numeric column", "CalculatorAttributeMax"),
            ["median"] = ("Median Value", "Median of a numeric column", "CalculatorAttributeMedian"),

            // Rework Analysis
            ["rework"] = ("Repeated Activities", "Analysis of repeated activities (rework)", "CalculatorReworkGeneric"),

            // Data Quality
            ["dataset_info"] = ("Dataset Information", "Summary of the dataset", "CalculatorDataInformation"),
            ["timestamp_quality"] = ("Timestamp Quality", "Quality analysis of timestamps", "CalculatorTimestampQuality"),

            // Pivot Tables
            ["pivot"] = ("Breakdown by Categories", "Pivot table by categories", "CalculatorPivotTwoColumns"),
            ["pivot_one"] = ("Pivot One Column", "Pivot table by single category", "CalculatorPivotOneColumn"),

            // Process Visualization
            ["process_map"] = ("Process Map", "Visual process flow", "CalculatorProcessFollows"),

            // Performance Analytics
            ["variant_performance"] = ("Variant Performance", "Performance statistics by process variant", "CalculatorVariantPerformance"),
            ["resource_allocation"] = ("Resource Allocation", "Resource assignment and workload analysis", "CalculatorResourceAllocation"),
            ["utilization"] = ("Utilization", "Resource utilization percentage", "CalculatorUtilization"),
            ["performance_matrix"] = ("Performance Matrix", "Activity pair performance matrix", "CalculatorProcessPerformanceMatrix"),

            // Statistical
            ["attribute_statistics"] = ("Attribute Statistics", "Statistical summary of an attribute", "CalculatorAttributeStatistics"),
            ["trend"] = ("Trend Analysis", "Trend comparison over time", "CalculatorTrend"),

            // Data Quality Analysis
            ["duplicate_cases"] = ("Duplicate Cases", "Detect duplicate cases", "CalculatorDuplicateCases"),
            ["date_outliers"] = ("Date Outliers", "Detect date outliers", "CalculatorDateOutliers"),
            ["data_info"] = ("Data Information", "Data quality metrics", "CalculatorDataInformation"),

            // Rate Calculation
            ["rate"] = ("Rate Calculation", "Calculate rate percentage", "CalculatorRate"),
        };
}
