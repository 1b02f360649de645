/*
 * Exposes kernel functions that add advanced case filters as blocks on the shared context, plus
 * lookup, conversion and formatting helpers. Each function first checks that a log is loaded and
 * builds an engine filter object from its arguments. It then derives a display label and a JSON
 * record of the raw arguments, and hands all three to the context's AddFilterBlockAsync. The
 * outcome is turned into reply text by FormatBlockAddResult, and any exception becomes an error
 * string instead of propagating. The helpers resolve columns by name ignoring case, coerce strings
 * to column types, suggest near-miss column names and match compare methods to column types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.SemanticKernel;
using valdetor.Engine.Model.Super;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.FilterAndCalculator.Filter.Time;
using valdetor.Engine.FilterAndCalculator.Filter.Duration;
using valdetor.Engine.FilterAndCalculator.Filter.Advanced;
using valdetor.Engine.Model;
using valdetor.SemanticKernel.ProcessMining.Context;
using Newtonsoft.Json;

namespace valdetor.SemanticKernel.ProcessMining.Plugins;

/// <summary>
/// Plugin for building valdetor documents (graphs/statistics).
/// These functions add visualization and analysis blocks to documents.
/// </summary>
public partial class BuilderPlugin
{
    /// <summary>
    /// Keeps cases, or with remove excludes them, by comparing the named activity's time against a
    /// datetime column. Only the activity is checked against the log; the deadline column name is
    /// passed on as given.
    /// </summary>
    [KernelFunction("add_filter_deadline")]
    [Description("Filter cases by deadline compliance - compare activity time with a deadline attribute.")]
    public async Task<string> AddFilterDeadline(
        [Description("Activity name to check")] string activityName,
        [Description("Datetime column name that contains the deadline")] string deadlineColumn,
        [Description("Search type: 'on_time' (activity before deadline), 'late' (activity after deadline), 'same_day'")] string searchType = "late",
        [Description("If true, exclude matching cases instead of keeping them")] bool remove = false)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            var log = _context.Log!;
            // A null activity list counts as not found, so the method returns the error message
            // rather than throwing.
            if (log.ActivityNames == null || !log.ActivityNames.Contains(activityName))
            {
                return $"Error: Activity '{activityName}' not found. Use get_activities() to see available activities.";
            }

            // Parse search type
            DeadlineSearchType deadlineSearchType = searchType.ToLower() switch
            {
                "on_time" or "before" => DeadlineSearchType.ActivityTimeLessThan,
                "late" or "after" => DeadlineSearchType.ActivityTimeGreaterThan,
                "same_day" or "sameday" => DeadlineSearchType.ActivityTimeSameDay,
                _ => DeadlineSearchType.ActivityTimeGreaterThan
            };

            // The search type was lower-cased and mapped with aliases ('before', 'after',
            // 'sameday'). Any unrecognized text falls back to ActivityTimeGreaterThan, so for
            // example 'overdue' behaves exactly like 'late'.
            var filter = new FilterDeadline
            {
                ActivityName = activityName,
                AttributeTimeName = deadlineColumn,
                SearchType = deadlineSearchType,
                RemoveFilter = remove
            };

            var beforeCases = _context.ActiveCaseView.Rows.Count;
            // The label uses the caller's original searchType text, not the parsed enum. So
            // 'before' and 'on_time' give different labels for the same filter, and remove adds a
            // 'Not: ' prefix.
            var displayName = remove ? $"Not: {activityName} {searchType} {deadlineColumn}" : $"{activityName} {searchType} {deadlineColumn}";
            // The raw arguments are serialized as an anonymous object, e.g.
            // {"activityName":"Approve","deadlineColumn":"DueDate","searchType":"late","remove":false},
            // and passed to the context together with the filter and its label.
            var inputs = JsonConvert.SerializeObject(new { activityName, deadlineColumn, searchType, remove });
            var result = await _context.AddFilterBlockAsync(filter, displayName, inputs);

            return FormatBlockAddResult(result, displayName, "Filter");
        }
        catch (Exception ex)
        {
            // Any failure is reported as text, so the kernel invocation returns a message to the
            // caller instead of faulting.
            return $"Error adding deadline filter: {ex.Message}";
        }
    }

    /// <summary>
    /// Neither the column nor the value is validated against the log before the filter is built.
    /// keepSelected true keeps cases having a matching event; false excludes them.
    /// </summary>
    [KernelFunction("add_filter_event_attribute")]
    [Description("Filter cases by event-level attribute values.")]
    public async Task<string> AddFilterEventAttribute(
        [Description("Event column name to filter on")] string columnName,
        [Description("Value to filter by")] string value,
        [Description("If true, keep cases with matching events; if false, exclude them")] bool keepSelected = true)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            var filter = new FilterEventAttribute(columnName, value, keepSelected);

            var beforeCases = _context.ActiveCaseView.Rows.Count;
            // The label switches between = and != with keepSelected, e.g. Event Region = 'North'
            // or Event Region != 'North'.
            var displayName = keepSelected ? $"Event {columnName} = '{value}'" : $"Event {columnName} != '{value}'";
            var inputs = JsonConvert.SerializeObject(new { columnName, value, keepSelected });
            var result = await _context.AddFilterBlockAsync(filter, displayName, inputs);

            return FormatBlockAddResult(result, displayName, "Filter");
        }
        catch (Exception ex)
        {
            return $"Error adding event attribute filter: {ex.Message}";
        }
    }

    /// <summary>
    /// Takes no column argument. remove flips the filter from keeping only cases with same-day
    /// events to excluding them.
    /// </summary>
    [KernelFunction("add_filter_same_day")]
    [Description("Filter cases where multiple events occur on the same calendar day.")]
    public async Task<string> AddFilterSameDay(
        [Description("If true, exclude cases with same-day events; if false, keep only cases with same-day events")] bool remove = false)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            var filter = new FilterSameDayActivities
            {
                RemoveFilter = remove
            };

            var beforeCases = _context.ActiveCaseView.Rows.Count;
            var displayName = remove ? "Exclude cases with same-day events" : "Cases with same-day events";
            var inputs = JsonConvert.SerializeObject(new { remove });
            var result = await _context.AddFilterBlockAsync(filter, displayName, inputs);

            return FormatBlockAddResult(result, displayName, "Filter");
        }
        catch (Exception ex)
        {
            return $"Error adding same day filter: {ex.Message}";
        }
    }

    /// <summary>
    /// Same shape as the same-day filter, but the filter class targets identical timestamps rather
    /// than a shared calendar day.
    /// </summary>
    [KernelFunction("add_filter_same_time")]
    [Description("Filter cases where multiple events occur at exactly the same timestamp.")]
    public async Task<string> AddFilterSameTime(
        [Description("If true, exclude cases with same-time events; if false, keep only cases with same-time events")] bool remove = false)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            var filter = new FilterSameTimeActivities
            {
                RemoveFilter = remove
            };

            var beforeCases = _context.ActiveCaseView.Rows.Count;
            var displayName = remove ? "Exclude cases with same-time events" : "Cases with same-time events";
            var inputs = JsonConvert.SerializeObject(new { remove });
            var result = await _context.AddFilterBlockAsync(filter, displayName, inputs);

            return FormatBlockAddResult(result, displayName, "Filter");
        }
        catch (Exception ex)
        {
            return $"Error adding same time filter: {ex.Message}";
        }
    }

    [KernelFunction("add_filter_duplicates")]
    [Description("Find and filter to cases that have duplicate values across specified columns.")]
    public async Task<string> AddFilterDuplicates(
        [Description("JSON array of column names to check for duplicates (e.g., '[\"Amount\", \"Date\"]')")] string columnNamesJson)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            // Malformed JSON throws here and is turned into an error string by the catch. The JSON
            // literal null deserializes to null and is rejected by the check below.
            var columnNames = JsonConvert.DeserializeObject<string[]>(columnNamesJson);
            // Fewer than two names is rejected: '["Amount"]' returns the error, while
            // '["Amount","Date"]' proceeds. The names are not checked against the log's columns.
            if (columnNames == null || columnNames.Length < 2)
            {
                return "Error: At least 2 column names are required for duplicate detection.";
            }

            var filter = new FilterDuplicates
            {
                ColumnNames = columnNames
            };

            var beforeCases = _context.ActiveCaseView.Rows.Count;
            // Columns appear in the order given, e.g. Duplicate cases (Amount, Date).
            var displayName = $"Duplicate cases ({string.Join(", ", columnNames)})";
            var inputs = JsonConvert.SerializeObject(new { columnNames });
            var result = await _context.AddFilterBlockAsync(filter, displayName, inputs);

            return FormatBlockAddResult(result, displayName, "Filter");
        }
        catch (Exception ex)
        {
            return $"Error adding duplicates filter: {ex.Message}";
        }
    }

    [KernelFunction("add_filter_small_ends")]
    [Description("Remove cases from the beginning and end of the data where event frequency is unusually low (data quality trimming).")]
    public async Task<string> AddFilterSmallEnds(
        [Description("Factor for start threshold (e.g., 0.1 = 10% of mean daily events)")] double startFactor = 0.1,
        [Description("Factor for end threshold (e.g., 0.1 = 10% of mean daily events)")] double endFactor = 0.1)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            // The factors go to the engine unchanged; no range check is made here, so zero or
            // negative values are accepted.
            var filter = new FilterSmallEnds(startFactor, endFactor);

            var beforeCases = _context.ActiveCaseView.Rows.Count;
            // Factors are shown as whole percentages via F0, e.g. startFactor 0.1 and endFactor
            // 0.05 give (10%/5%).
            var displayName = $"Trim low-frequency ends ({startFactor * 100:F0}%/{endFactor * 100:F0}%)";
            var inputs = JsonConvert.SerializeObject(new { startFactor, endFactor });
            var result = await _context.AddFilterBlockAsync(filter, displayName, inputs);

            return FormatBlockAddResult(result, displayName, "Filter");
        }
        catch (Exception ex)
        {
            return $"Error adding small ends filter: {ex.Message}";
        }
    }

    [KernelFunction("add_filter_all_events_same")]
    [Description("Filter to cases where all events have the same value for a specified column.")]
    public async Task<string> AddFilterAllEventsSame(
        [Description("Event column name to check for consistent values")] string columnName)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            var filter = new FilterEventAttributesMustAllBeTheSame(columnName);

            var beforeCases = _context.ActiveCaseView.Rows.Count;
            var displayName = $"All events same: {columnName}";
            var inputs = JsonConvert.SerializeObject(new { columnName });
            var result = await _context.AddFilterBlockAsync(filter, displayName, inputs);

            return FormatBlockAddResult(result, displayName, "Filter");
        }
        catch (Exception ex)
        {
            return $"Error adding all events same filter: {ex.Message}";
        }
    }

    // Helper methods

    private static SuperColumn? GetColumn(SuperLog log, string columnName)
    {
        // Case columns are searched before event columns, so if both tables hold the same name,
        // ignoring case, the case column is returned. The result is null when neither matches or a
        // table or its column list is null.
        var caseColumn = ((SuperTable?)log.CaseTable)?.ColumnList?.FirstOrDefault(c =>
            string.Equals(c.ColumnName, columnName, StringComparison.OrdinalIgnoreCase));
        if (caseColumn != null) return caseColumn;

        var eventColumn = ((SuperTable?)log.EventTable)?.ColumnList?.FirstOrDefault(c =>
            string.Equals(c.ColumnName, columnName, StringComparison.OrdinalIgnoreCase));
        return eventColumn;
    }

    /// <summary>
    /// Parses text into the column's type using invariant culture. It falls back to the original
    /// string when there is no type, the parse fails, or the type has no branch. For example,
    /// "1,234.5" on a Double column becomes 1234.5 because NumberStyles.Any allows thousands
    /// separators, while "abc" stays a string. Callers therefore get either a typed value or the
    /// string.
    /// </summary>
    private static object ConvertValueToColumnType(string value, TypeEnum? columnType)
    {
        if (!columnType.HasValue)
            return value;

        try
        {
            return columnType switch
            {
                TypeEnum.Int32 => int.TryParse(value, System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture, out var intVal) ? intVal : value,
                TypeEnum.Int64 => long.TryParse(value, System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture, out var longVal) ? longVal : value,
                TypeEnum.Single => float.TryParse(value, System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture, out var floatVal) ? floatVal : value,
                TypeEnum.Double => double.TryParse(value, System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture, out var doubleVal) ? doubleVal : value,
                TypeEnum.DateTime => DateTime.TryParse(value, System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out var dateVal) ? dateVal : value,
                TypeEnum.Boolean => bool.TryParse(value, out var boolVal) ? boolVal : value,
                _ => value
            };
        }
        catch
        {
            // Any unexpected exception also degrades to the raw string, so callers get text rather
            // than an exception.
            return value;
        }
    }

    /// <summary>
    /// Picks a unit by size: under 1 hour as whole minutes (0.5 gives 30 min), under 24 as hours,
    /// under 168 (a week) as days (36 gives 1.5 days), otherwise weeks (336 gives 2.0 weeks).
    /// Negative input lands in the minutes branch.
    /// </summary>
    private static string FormatHours(double hours)
    {
        if (hours < 1) return $"{hours * 60:F0} min";
        if (hours < 24) return $"{hours:F1} hours";
        if (hours < 168) return $"{hours / 24:F1} days";
        return $"{hours / 24 / 7:F1} weeks";
    }

    /// <summary>
    /// Same ladder as FormatHours, driven by TimeSpan totals, with an extra seconds step. 45
    /// seconds gives 45 sec, 90 minutes gives 1.5 hours, and 10 days gives 1.4 weeks.
    /// </summary>
    private static string FormatTimeSpan(TimeSpan span)
    {
        if (span.TotalMinutes < 1) return $"{span.TotalSeconds:F0} sec";
        if (span.TotalHours < 1) return $"{span.TotalMinutes:F0} min";
        if (span.TotalDays < 1) return $"{span.TotalHours:F1} hours";
        if (span.TotalDays < 7) return $"{span.TotalDays:F1} days";
        return $"{span.TotalDays / 7:F1} weeks";
    }

    /// <summary>
    /// Gathers non-null names from case columns, then event columns. It keeps those that contain
    /// the query, are contained in it, or are within edit distance 3 after lower-casing. Distinct
    /// compares with case, so 'Amount' and 'amount' both survive. At most five names are returned,
    /// in table order. An empty query matches every column, since every string contains the empty
    /// string.
    /// </summary>
    private static List<string> GetSimilarColumnNames(SuperLog log, string columnName)
    {
        var allColumns = new List<string>();

        if (((SuperTable?)log.CaseTable)?.ColumnList != null)
            allColumns.AddRange(((SuperTable?)log.CaseTable)!.ColumnList!
                .Where(c => c.ColumnName != null)
                .Select(c => c.ColumnName!));

        if (((SuperTable?)log.EventTable)?.ColumnList != null)
            allColumns.AddRange(((SuperTable?)log.EventTable)!.ColumnList!
                .Where(c => c.ColumnName != null)
                .Select(c => c.ColumnName!));

        return allColumns
            .Where(c => c.Contains(columnName, StringComparison.OrdinalIgnoreCase) ||
                        columnName.Contains(c, StringComparison.OrdinalIgnoreCase) ||
                        ComputeLevenshteinDistance(c.ToLower(), columnName.ToLower()) <= 3)
            .Distinct()
            .Take(5)
            .ToList();
    }

    /// <summary>
    /// Dynamic-programming edit distance in which d[i, j] is the cost of turning the first i
    /// characters of s1 into the first j of s2. Insert, delete and substitute each cost 1, and
    /// memory grows as len1 times len2.
    /// </summary>
    private static int ComputeLevenshteinDistance(string s1, string s2)
    {
        var len1 = s1.Length;
        var len2 = s2.Length;
        var d = new int[len1 + 1, len2 + 1];

        // Fills the borders: i characters become the empty prefix with i deletions, and likewise
        // for j insertions. The loop bodies are empty because the assignment sits in the increment
        // clause, where d[i, 0] is indexed before i++ advances.
        for (var i = 0; i <= len1; d[i, 0] = i++) { }
        for (var j = 0; j <= len2; d[0, j] = j++) { }

        for (var j = 1; j <= len2; j++)
        {
            for (var i = 1; i <= len1; i++)
            {
                var cost = (s1[i - 1] == s2[j - 1]) ? 0 : 1;
                // Takes the cheapest of deletion, insertion, and match or substitution. For
                // example, 'kitten' to 'sitting' ends at 3.
                d[i, j] = Math.Min(Math.Min(d[i - 1, j] + 1, d[i, j - 1] + 1), d[i - 1, j - 1] + cost);
            }
        }

        return d[len1, len2];
    }

    /// <summary>
    /// Returns null when the method suits the column type, when the type is unknown, or when the
    /// method has no branch; otherwise it returns an explanatory message. For example, Contains on
    /// an Int32 column gives the string-only message, while Between on a DateTime column passes.
    /// </summary>
    private static string? ValidateCompareMethodForType(CompareMethodEnum method, TypeEnum? dataType)
    {
        if (!dataType.HasValue)
            return null;

        var columnType = dataType.Value;
        var isNumeric = columnType == TypeEnum.Int32 || columnType == TypeEnum.Int64 ||
                       columnType == TypeEnum.Single || columnType == TypeEnum.Double;
        var isString = columnType == TypeEnum.String;
        var isDateTime = columnType == TypeEnum.DateTime;

        return method switch
        {
            CompareMethodEnum.Contains => isString ? null : "Contains is only valid for string columns",
            CompareMethodEnum.BeginsWith => isString ? null : "BeginsWith is only valid for string columns",
            CompareMethodEnum.EndsWith => isString ? null : "EndsWith is only valid for string columns",
            CompareMethodEnum.GreaterThan => (isNumeric || isDateTime) ? null : "GreaterThan is only valid for numeric or datetime columns",
            CompareMethodEnum.GreaterThanOrEqual => (isNumeric || isDateTime) ? null : "GreaterThanOrEqual is only valid for numeric or datetime columns",
            CompareMethodEnum.LessThan => (isNumeric || isDateTime) ? null : "LessThan is only valid for numeric or datetime columns",
            CompareMethodEnum.LessThanOrEqual => (isNumeric || isDateTime) ? null : "LessThanOrEqual is only valid for numeric or datetime columns",
            CompareMethodEnum.Between => (isNumeric || isDateTime) ? null : "Between is only valid for numeric or datetime columns",
            CompareMethodEnum.DayEqual => isDateTime ? null : "DayEqual is only valid for datetime columns",
            CompareMethodEnum.DayGreaterThan => isDateTime ? null : "DayGreaterThan is only valid for datetime columns",
            CompareMethodEnum.DayGreaterThanOrEqual => isDateTime ? null : "DayGreaterThanOrEqual is only valid for datetime columns",
            CompareMethodEnum.DayLessThan => isDateTime ? null : "DayLessThan is only valid for datetime columns",
            CompareMethodEnum.DayLessThanOrEqual => isDateTime ? null : "DayLessThanOrEqual is only valid for datetime columns",
            CompareMethodEnum.Equal => null, // Valid for all types
            CompareMethodEnum.NotEqual => null, // Valid for all types
            CompareMethodEnum.IsOneOf => (isString || isNumeric) ? null : "IsOneOf is only valid for string or numeric columns",
            _ => null
        };
    }

    /// <summary>
    /// Lists method names that agree with ValidateCompareMethodForType for each named method. Equal
    /// and NotEqual are always present, plus type-specific ones. With no type, all sixteen names
    /// come back. Boolean and other unlisted types get just Equal and NotEqual.
    /// </summary>
    private static List<string> GetValidCompareMethodsForType(TypeEnum? dataType)
    {
        var methods = new List<string> { "Equal", "NotEqual" }; // Valid for all types

        if (!dataType.HasValue)
            return new List<string> { "Equal", "NotEqual", "Contains", "BeginsWith", "EndsWith", "GreaterThan", "GreaterThanOrEqual", "LessThan", "LessThanOrEqual", "Between", "IsOneOf", "DayEqual", "DayGreaterThan", "DayGreaterThanOrEqual", "DayLessThan", "DayLessThanOrEqual" };

        var columnType = dataType.Value; var isString = columnType == TypeEnum.String; var isNumeric = columnType == TypeEnum.Int32 || columnType == TypeEnum.Int64 || columnType == TypeEnum.Single || columnType == TypeEnum.Double; var isDateTime = columnType == TypeEnum.DateTime;

        if (isString)
        {
            methods.AddRange(new[] { "Contains", "BeginsWith", "EndsWith", "IsOneOf" });
        }
        else if (isNumeric)
        {
            methods.AddRange(new[] { "GreaterThan", "GreaterThanOrEqual", "LessThan", "LessThanOrEqual", "Between", "IsOneOf" });
        }
        else if (isDateTime)
        {
            methods.AddRange(new[] { "GreaterThan", "GreaterThanOrEqual", "LessThan", "LessThanOrEqual", "Between", "DayEqual", "DayGreaterThan", "DayGreaterThanOrEqual", "DayLessThan", "DayLessThanOrEqual" });
        }

        return methods;
    }

    /// <summary>
    /// Single and Double both read as decimal; null or any type without a branch gives unknown.
    /// </summary>
    private static string GetDataTypeDescription(TypeEnum? dataType)
    {
        return dataType switch
        {
            TypeEnum.String => "text",
            TypeEnum.Int32 => "integer",
            TypeEnum.Int64 => "long integer",
            TypeEnum.Single => "decimal",
            TypeEnum.Double => "decimal",
            TypeEnum.DateTime => "datetime",
            TypeEnum.Boolean => "boolean",
            TypeEnum.Guid => "identifier",
            TypeEnum.TimeSpan => "duration",
            _ => "unknown"
        };
    }

    /// <summary>
    /// Checks the case table only, ignoring case. A null table or column list gives false, so
    /// event-only columns and missing columns both return false.
    /// </summary>
    private static bool IsCaseColumn(SuperLog log, string columnName)
    {
        return ((SuperTable?)log.CaseTable)?.ColumnList?.Any(c =>
            string.Equals(c.ColumnName, columnName, StringComparison.OrdinalIgnoreCase)) ?? false;
    }
}
