/*
 * Answers questions about a loaded process-mining log as plain text that Semantic Kernel exposes
 * as functions, so a model can inspect the data before it builds filters or calculations. Every
 * data-reading function first checks IsLogLoaded on the shared context. Schema questions read the
 * full Log's case and event tables, while value, activity, date and duration questions read the
 * ActiveCaseView, so their numbers follow whatever view the context currently holds. Failures come
 * back as "Error: ..." strings instead of exceptions, and two functions return fixed reference
 * text that needs no data at all.
 */
using Microsoft.SemanticKernel;
using valdetor.SemanticKernel.ProcessMining.Context;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace valdetor.SemanticKernel.ProcessMining.Plugins;

/// <summary>
/// Plugin for discovering and exploring process mining data.
/// Provides functions to list columns, activities, valid filter methods, and data ranges.
/// </summary>
public class DiscoveryPlugin
{
    /// <summary>
    /// Shared context supplied by the caller; this class only reads Log, ActiveCaseView and
    /// IsLogLoaded from it and never changes its state.
    /// </summary>
    private readonly IProcessMiningContext _context;

    public DiscoveryPlugin(IProcessMiningContext context)
    {
        _context = context;
    }

    [KernelFunction("get_available_columns")]
    [Description("List all columns that can be used in filters, including their data types and whether they are case-level or event-level attributes.")]
    public string GetAvailableColumns()
    {
        // Every data-reading function starts with this guard, so Log and ActiveCaseView are only
        // dereferenced with the null-forgiving operator after it passes; any exception that still
        // occurs is caught below and returned as text.
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            // Columns come from the full log rather than the active view, so the listing is the
            // same whatever view is active.
            var log = _context.Log!;
            var sb = new StringBuilder();

            sb.AppendLine("=== AVAILABLE COLUMNS FOR FILTERING ===");
            sb.AppendLine();

            // Case-level columns
            sb.AppendLine("Case-level attributes (one value per case):");
            var caseTable = log.CaseTable;
            foreach (var column in caseTable.ColumnList)
            {
                var dataType = column.DataType.ToString();
                // IsFilterableColumn returns true for every type, so each column gets the
                // "[filterable]" label.
                var filterable = IsFilterableColumn(dataType) ? "[filterable]" : "[not filterable]";
                sb.AppendLine($"  - {column.ColumnName} ({dataType}) {filterable}");
            }

            sb.AppendLine();
            // Event columns are listed after the case columns, and a name that exists in both
            // tables appears twice, once under each heading.
            sb.AppendLine("Event-level attributes (one value per event):");

            var eventTable = log.EventTable;
            foreach (var column in eventTable.ColumnList)
            {
                var dataType = column.DataType.ToString();
                var filterable = IsFilterableColumn(dataType) ? "[filterable]" : "[not filterable]";
                sb.AppendLine($"  - {column.ColumnName} ({dataType}) {filterable}");
            }

            return sb.ToString();
        }
        catch (Exception ex)
        {
            return $"Error getting available columns: {ex.Message}";
        }
    }

    [KernelFunction("get_available_activities")]
    [Description("List all activities in the data with their frequency counts. Use this to understand what activities exist before filtering.")]
    public string GetAvailableActivities()
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            // Activities are counted over the events of the active view, so after the view is
            // narrowed the list and its percentages reflect only the remaining cases.
            var caseView = _context.ActiveCaseView!;
            var log = _context.Log!;

            var sb = new StringBuilder();
            sb.AppendLine("=== AVAILABLE ACTIVITIES ===");
            sb.AppendLine();

            // Get activities from all events in the current view
            var activities = caseView.GetAllEvents()
                .GroupBy(e => e.Activity)
                .Select(g => new { Activity = g.Key, Count = g.Count() })
                .OrderByDescending(x => x.Count)
                .ToList();

            // The total is the sum of the per-activity counts, which equals the number of events
            // in the view. When the view has no events, the list is empty and the loop below never
            // divides by zero.
            var totalEvents = activities.Sum(a => a.Count);

            sb.AppendLine($"Total activities in current view: {activities.Count}");
            sb.AppendLine($"Total events: {totalEvents:N0}");
            sb.AppendLine();

            foreach (var activity in activities)
            {
                // Share of all events in the view. For example, 250 occurrences out of 1,000
                // events prints as 25.0%.
                var percentage = (double)activity.Count / totalEvents * 100;
                sb.AppendLine($"  {activity.Activity}: {activity.Count:N0} occurrences ({percentage:F1}%)");
            }

            return sb.ToString();
        }
        catch (Exception ex)
        {
            return $"Error getting available activities: {ex.Message}";
        }
    }

    [KernelFunction("get_valid_compare_methods")]
    [Description("Get the comparison methods that are valid for a specific column type. Use this before creating attribute filters.")]
    public string GetValidCompareMethods(
        [Description("The column name to check")] string columnName)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            var log = _context.Log!;

            // Find the column in either case or event table
            var caseColumn = log.CaseTable.ColumnList.FirstOrDefault(c =>
                string.Equals(c.ColumnName, columnName, StringComparison.OrdinalIgnoreCase));

            var eventColumn = log.EventTable.ColumnList.FirstOrDefault(c =>
                string.Equals(c.ColumnName, columnName, StringComparison.OrdinalIgnoreCase));

            // When both tables hold the same name, the case-level column wins because it sits on
            // the left of the ?? operator.
            var column = caseColumn ?? eventColumn;

            if (column == null)
            {
                return $"Error: Column '{columnName}' not found. Use get_available_columns() to see available columns.";
            }

            var sb = new StringBuilder();
            var dataType = column.DataType.ToString();

            // The header echoes the name as the caller typed it, not the stored column name.
            sb.AppendLine($"=== VALID COMPARE METHODS FOR '{columnName}' ===");
            sb.AppendLine($"Column type: {dataType}");
            sb.AppendLine();

            // Common comparison methods based on data type
            var methods = GetCompareMethodsForType(dataType);

            sb.AppendLine("Available comparison methods:");
            foreach (var method in methods)
            {
                sb.AppendLine($"  - {method.Name}: {method.Description}");
            }

            return sb.ToString();
        }
        catch (Exception ex)
        {
            return $"Error getting compare methods: {ex.Message}";
        }
    }

    [KernelFunction("get_column_values")]
    [Description("Get sample values from a column with their frequencies. Use this to see what values exist before filtering.")]
    public string GetColumnValues(
        [Description("The column name to analyze")] string columnName,
        [Description("Maximum number of values to return (default 20)")] int maxValues = 20)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            var log = _context.Log!;
            var caseView = _context.ActiveCaseView!;

            var sb = new StringBuilder();

            // Check if it's a case-level column
            var isCaseColumn = log.CaseTable.ColumnList.Any(c =>
                string.Equals(c.ColumnName, columnName, StringComparison.OrdinalIgnoreCase));

            var isEventColumn = log.EventTable.ColumnList.Any(c =>
                string.Equals(c.ColumnName, columnName, StringComparison.OrdinalIgnoreCase));

            if (!isCaseColumn && !isEventColumn)
            {
                return $"Error: Column '{columnName}' not found. Use get_available_columns() to see available columns.";
            }

            sb.AppendLine($"=== VALUES FOR '{columnName}' ===");
            sb.AppendLine();

            // Get value distribution
            if (isCaseColumn)
            {
                // Missing values are grouped under the literal "(null)". Take happens after
                // sorting, so only the maxValues most frequent values are kept; a maxValues of
                // zero or less yields an empty list.
                var valueCounts = caseView.Rows
                    .Select(c => c.GetValue(columnName)?.ToString() ?? "(null)")
                    .GroupBy(v => v)
                    .Select(g => new { Value = g.Key, Count = g.Count() })
                    .OrderByDescending(x => x.Count)
                    .Take(maxValues)
                    .ToList();

                sb.AppendLine($"Source: Case-level attribute");
                // The first number is how many values are shown (at most maxValues), not how many
                // distinct values exist.
                sb.AppendLine($"Unique values shown: {valueCounts.Count} (of {caseView.Rows.Count:N0} cases)");
                sb.AppendLine();

                foreach (var item in valueCounts)
                {
                    // Percentages use all cases in the view, not just the shown values, so the
                    // listed shares can add up to less than 100%. For example, 30 of 200 cases
                    // prints as 15.0%.
                    var percentage = (double)item.Count / caseView.Rows.Count * 100;
                    sb.AppendLine($"  '{item.Value}': {item.Count:N0} cases ({percentage:F1}%)");
                }
            }
            else
            {
                // The events are materialized once, so the grouping, the count on the header line
                // and the percentage denominator all use the same snapshot.
                var events = caseView.GetAllEvents().ToList();
                var valueCounts = events
                    .Select(e => e.GetValue(columnName)?.ToString() ?? "(null)")
                    .GroupBy(v => v)
                    .Select(g => new { Value = g.Key, Count = g.Count() })
                    .OrderByDescending(x => x.Count)
                    .Take(maxValues)
                    .ToList();

                sb.AppendLine($"Source: Event-level attribute");
                sb.AppendLine($"Unique values shown: {valueCounts.Count} (of {events.Count:N0} events)");
                sb.AppendLine();

                foreach (var item in valueCounts)
                {
                    var percentage = (double)item.Count / events.Count * 100;
                    sb.AppendLine($"  '{item.Value}': {item.Count:N0} events ({percentage:F1}%)");
                }
            }

            return sb.ToString();
        }
        catch (Exception ex)
        {
            return $"Error getting column values: {ex.Message}";
        }
    }

    [KernelFunction("get_date_range")]
    [Description("Get the date range of the data (earliest and latest events). Use this before creating date filters.")]
    public string GetDateRange()
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            var caseView = _context.ActiveCaseView!;

            // The full event list is built so the empty check can run before Min and Max, which
            // would throw on an empty sequence.
            var allEvents = caseView.GetAllEvents().ToList();

            if (allEvents.Count == 0)
            {
                return "No events found in the current view.";
            }

            var earliest = allEvents.Min(e => e.Time);
            var latest = allEvents.Max(e => e.Time);

            // The span runs from the earliest to the latest event across all cases in the view,
            // not within a single case.
            var span = latest - earliest;

            var sb = new StringBuilder();
            sb.AppendLine("=== DATA DATE RANGE ===");
            sb.AppendLine();
            sb.AppendLine($"Earliest event: {earliest:yyyy-MM-dd HH:mm:ss}");
            sb.AppendLine($"Latest event: {latest:yyyy-MM-dd HH:mm:ss}");
            sb.AppendLine();
            // Days is the whole-day part of the span, while the years figure uses fractional days
            // over 365.25. For example, a span of 730.5 days prints as "730 days (2.0 years)".
            sb.AppendLine($"Time span: {span.Days} days ({span.TotalDays / 365.25:F1} years)");
            sb.AppendLine();
            sb.AppendLine("Use these dates for date range filters:");
            // The date-only forms are printed so they can be passed straight to a date range
            // filter.
            sb.AppendLine($"  Start date: {earliest:yyyy-MM-dd}");
            sb.AppendLine($"  End date: {latest:yyyy-MM-dd}");

            return sb.ToString();
        }
        catch (Exception ex)
        {
            return $"Error getting date range: {ex.Message}";
        }
    }

    [KernelFunction("get_duration_range")]
    [Description("Get the range of case durations (shortest to longest). Use this before creating duration filters.")]
    public string GetDurationRange()
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            var caseView = _context.ActiveCaseView!;

            // Calculate durations for all cases
            var durations = caseView.Rows
                .Where(c => c.Events.Length > 1)
                .Select(c => (c.Events[^1].Time - c.Events[0].Time).TotalHours)
                .Where(d => d >= 0)
                .OrderBy(d => d)
                .ToList();

            if (durations.Count == 0)
            {
                return "No cases with duration data found (cases need at least 2 events).";
            }

            var sb = new StringBuilder();
            sb.AppendLine("=== CASE DURATION RANGE ===");
            sb.AppendLine();
            sb.AppendLine($"Cases with duration: {durations.Count:N0}");
            sb.AppendLine();
            sb.AppendLine($"Minimum: {FormatHours(durations.Min())}");
            sb.AppendLine($"Maximum: {FormatHours(durations.Max())}");
            // The median is the element at index Count/2, with no averaging. With 10 durations
            // this is the sixth smallest (index 5); with 9 it is the fifth (index 4).
            sb.AppendLine($"Median: {FormatHours(durations[durations.Count / 2])}");
            sb.AppendLine($"Average: {FormatHours(durations.Average())}");
            sb.AppendLine();
            sb.AppendLine("Percentiles (useful for filtering):");
            // Percentile indices truncate Count times the fraction, and for any fraction below 1
            // the index stays below Count. With 10 durations, the 10th, 25th, 75th and 90th
            // percentiles read indices 1, 2, 7 and 9; with a single duration, all four read index
            // 0.
            sb.AppendLine($"  10th percentile: {FormatHours(durations[(int)(durations.Count * 0.1)])}");
            sb.AppendLine($"  25th percentile: {FormatHours(durations[(int)(durations.Count * 0.25)])}");
            sb.AppendLine($"  75th percentile: {FormatHours(durations[(int)(durations.Count * 0.75)])}");
            sb.AppendLine($"  90th percentile: {FormatHours(durations[(int)(durations.Count * 0.9)])}");

            return sb.ToString();
        }
        catch (Exception ex)
        {
            return $"Error getting duration range: {ex.Message}";
        }
    }

    [KernelFunction("list_available_filters")]
    [Description("List all available filter types with descriptions. Use this to understand what filters can be applied.")]
    public string ListAvailableFilters()
    {
        // Fixed reference text, so unlike the data-reading functions it needs no IsLogLoaded check
        // and works before a file is loaded.
        var sb = new StringBuilder();
        sb.AppendLine("=== AVAILABLE FILTER TYPES ===");
        sb.AppendLine();

        // The function names and parameter names here are plain text for the model to read;
        // nothing in this method checks them against registered functions.
        sb.AppendLine("1. DURATION FILTER (add_filter_by_duration)");
        sb.AppendLine("   Filter cases by how long they took from start to end.");
        sb.AppendLine("   Parameters: minHours, maxHours");
        sb.AppendLine("   Example: Keep cases longer than 24 hours");
        sb.AppendLine();

        sb.AppendLine("2. ATTRIBUTE FILTER (add_filter_by_attribute)");
        sb.AppendLine("   Filter cases by any column value.");
        sb.AppendLine("   Parameters: attributeName, compareMethod, value");
        // This list is fixed and is not tied to GetCompareMethodsForType, which can offer methods
        // not named here, such as EndsWith or Between, depending on the column type.
        sb.AppendLine("   Compare methods: Equal, NotEqual, Contains, BeginsWith, GreaterThan, LessThan, IsOneOf");
        sb.AppendLine("   Example: Keep cases where Region = 'EMEA'");
        sb.AppendLine();

        sb.AppendLine("3. ACTIVITY FILTER (add_filter_by_activity)");
        sb.AppendLine("   Filter cases that contain or don't contain a specific activity.");
        sb.AppendLine("   Parameters: activityName, mode ('must_contain' or 'must_not_contain')");
        sb.AppendLine("   Example: Keep only cases that include 'Approval' activity");
        sb.AppendLine();

        sb.AppendLine("4. DATE RANGE FILTER (add_filter_by_date_range)");
        sb.AppendLine("   Filter cases by when they occurred.");
        sb.AppendLine("   Parameters: startDate, endDate, filterType");
        sb.AppendLine("   Filter types: 'started', 'completed', 'contained', 'intersecting'");
        sb.AppendLine("   Example: Keep cases that started in 2024");
        sb.AppendLine();

        sb.AppendLine("5. REWORK FILTER (add_filter_by_rework)");
        sb.AppendLine("   Filter cases based on whether they have repeated activities.");
        sb.AppendLine("   Parameters: mode ('with_rework' or 'without_rework')");
        sb.AppendLine("   Example: Keep only cases with repeated activities");
        sb.AppendLine();

        sb.AppendLine("TIP: Use get_available_columns() and get_column_values() to explore your data before filtering.");

        return sb.ToString();
    }

    [KernelFunction("list_available_calculators")]
    [Description("List all available calculator functions for analyzing process mining data. Shows both data query functions (return text results) and block creation functions (add blocks to notebook).")]
    public string ListAvailableCalculators()
    {
        // Also fixed text that needs no loaded log. The output is the same whatever data or view
        // is present.
        var sb = new StringBuilder();
        sb.AppendLine("=== AVAILABLE CALCULATOR FUNCTIONS ===");
        sb.AppendLine();
        sb.AppendLine("These functions run calculators and return results. Use them to analyze your data.");
        sb.AppendLine();

        sb.AppendLine("--- CORE CALCULATORS (Simple, no parameters) ---");
        sb.AppendLine();

        sb.AppendLine("  calc_start_activities()");
        sb.AppendLine("    Get start activities analysis - which activities cases begin with");
        sb.AppendLine();

        sb.AppendLine("  calc_end_activities()");
        sb.AppendLine("    Get end activities analysis - which activities cases end with");
        sb.AppendLine();

        sb.AppendLine("  calc_variant_frequency(maxVariants=50)");
        sb.AppendLine("    Get process variants and their frequencies");
        sb.AppendLine();

        sb.AppendLine("  calc_case_durations()");
        sb.AppendLine("    Get detailed case duration statistics (mean, median, max, etc.)");
        sb.AppendLine();

        sb.AppendLine("  calc_rework()");
        sb.AppendLine("    Analyze repeated activities (rework) and their impact");
        sb.AppendLine();

        sb.AppendLine("  calc_timestamp_quality()");
        sb.AppendLine("    Check timestamp quality - detect issues like future dates");
        sb.AppendLine();

        sb.AppendLine("  calc_dataset_info()");
        sb.AppendLine("    Get comprehensive dataset metadata and statistics");
        sb.AppendLine();

        sb.AppendLine("--- PARAMETERIZED CALCULATORS ---");
        sb.AppendLine();

        sb.AppendLine("  calc_event_frequency_by_column(columnName)");
        sb.AppendLine("    Get frequency distribution for an event-level column");
        sb.AppendLine();

        sb.AppendLine("  calc_case_frequency_by_column(columnName)");
        sb.AppendLine("    Get frequency distribution for a case-level column");
        sb.AppendLine();

        sb.AppendLine("  calc_attribute_sum(columnName)");
        sb.AppendLine("    Calculate sum of a numeric column");
        sb.AppendLine();

        sb.AppendLine("  calc_attribute_sum_for_activity(columnName, activityName)");
        sb.AppendLine("    Calculate sum of a column for a specific activity");
        sb.AppendLine();

        sb.AppendLine("  calc_attribute_average(columnName)");
        sb.AppendLine("    Calculate average of a numeric column");
        sb.AppendLine();

        sb.AppendLine("  calc_attribute_min(columnName)");
        sb.AppendLine("    Get minimum value of a column");
        sb.AppendLine();

        sb.AppendLine("  calc_attribute_max(columnName)");
        sb.AppendLine("    Get maximum value of a column");
        sb.AppendLine();

        sb.AppendLine("  calc_attribute_median(columnName)");
        sb.AppendLine("    Get median value of a column");
        sb.AppendLine();

        sb.AppendLine("  calc_histogram(columnName, bucketCount=10)");
        sb.AppendLine("    Create histogram showing value distribution");
        sb.AppendLine();

        sb.AppendLine("--- ACTIVITY PAIR CALCULATORS ---");
        sb.AppendLine();

        sb.AppendLine("  calc_time_between_activities(fromActivity, toActivity)");
        sb.AppendLine("    Calculate duration between two specific activities");
        sb.AppendLine();

        sb.AppendLine("  calc_time_to_activity(activityName)");
        sb.AppendLine("    Calculate duration from case start to an activity");
        sb.AppendLine();

        sb.AppendLine("  calc_bottleneck_pairs(topN=20)");
        sb.AppendLine("    Analyze performance between all activity pairs");
        sb.AppendLine();

        sb.AppendLine("  calc_concurrent_activities()");
        sb.AppendLine("    Find activities that run concurrently (in parallel)");
        sb.AppendLine();

        // This section points to a different plugin by name only; this method does not call it.
        sb.AppendLine("--- BLOCK CREATION (BuilderPlugin) ---");
        sb.AppendLine();

        sb.AppendLine("  add_calculator_block(calculatorType, settingsJson?, title?)");
        sb.AppendLine("    Add any calculator as a block in the notebook");
        sb.AppendLine("    Use list_calculator_types() to see available types");
        sb.AppendLine();

        sb.AppendLine("TIP: Use get_attributes() to see available columns for parameterized calculators.");

        return sb.ToString();
    }

    #region Helper Methods

    /// <summary>
    /// The decision ignores the type name it receives, so the result is true for every column.
    /// </summary>
    private static bool IsFilterableColumn(string dataType)
    {
        // All columns are filterable
        return true;
    }

    /// <summary>
    /// Builds the compare methods from the type name's text. Equal and NotEqual are always
    /// included, then one or both extra groups are added by case-insensitive substring match. A
    /// string type ends up with 6 methods, a numeric or date type with 7, and an unmatched type
    /// with just the 2 equality methods.
    /// </summary>
    private static List<(string Name, string Description)> GetCompareMethodsForType(string dataType)
    {
        var methods = new List<(string, string)>
        {
            ("Equal", "Exact match (value = X)"),
            ("NotEqual", "Not equal to (value != X)"),
        };

        // Lowercasing lets the Contains checks below match "String", "Int32" or "DateTime"
        // regardless of casing.
        var type = dataType.ToLower();

        // Text-like types gain substring and membership comparisons.
        if (type.Contains("string") || type.Contains("varchar") || type.Contains("text"))
        {
            methods.Add(("Contains", "Contains substring (value contains X)"));
            methods.Add(("BeginsWith", "Starts with (value begins with X)"));
            methods.Add(("EndsWith", "Ends with (value ends with X)"));
            methods.Add(("IsOneOf", "Is one of multiple values (value in [X, Y, Z])"));
        }

        // Numeric, date and time types gain ordering and range comparisons. These are substring
        // tests, so "datetime" matches through "date", and a name that matches both groups
        // receives both sets.
        if (type.Contains("int") || type.Contains("decimal") || type.Contains("float") || type.Contains("double") || type.Contains("number") || type.Contains("date") || type.Contains("time"))
        {
            methods.Add(("GreaterThan", "Greater than (value > X)"));
            methods.Add(("GreaterThanOrEqual", "Greater than or equal (value >= X)"));
            methods.Add(("LessThan", "Less than (value < X)"));
            methods.Add(("LessThanOrEqual", "Less than or equal (value <= X)"));
            methods.Add(("Between", "Between two values (X <= value <= Y)"));
        }

        return methods;
    }

    /// <summary>
    /// Picks the unit by magnitude, with thresholds of 1 hour, 24 hours and 168 hours (one week).
    /// For example, 0.5 becomes "30 min", 36 becomes "1.5 days" and 336 becomes "2.0 weeks".
    /// Durations from GetDurationRange are never negative, so they reach the minute branch at most
    /// as "0 min".
    /// </summary>
    private static string FormatHours(double hours)
    {
        if (hours < 1)
            return $"{hours * 60:F0} min";
        if (hours < 24)
            return $"{hours:F1} hours";
        if (hours < 168)
            return $"{hours / 24:F1} days";
        return $"{hours / 24 / 7:F1} weeks";
    }

    #endregion
}
