/*
 * Exposes kernel functions that each turn loosely typed arguments (numbers, keywords, JSON text)
 * into one engine filter object, a readable display name and a JSON config string. Each function
 * then appends these as a filter block through the shared _context.AddFilterBlockAsync. All of
 * them need _context to already hold a loaded log: each checks IsLogLoaded first and otherwise
 * returns an error string. Replies go back as text; most functions pass the wording to
 * FormatBlockAddResult, while the selected-variants and period functions write their own summary.
 * Exceptions raised while building or adding a filter are caught and returned as "Error ..."
 * messages instead of being thrown on.
 */
using Microsoft.SemanticKernel;
using Newtonsoft.Json;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Duration;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.FilterAndCalculator.Filter.Text;
using valdetor.Engine.FilterAndCalculator.Filter.Case;
using valdetor.Engine.FilterAndCalculator.Filter.Activity;
using valdetor.Engine.FilterAndCalculator.Filter.Variant;
using valdetor.Engine.FilterAndCalculator.Filter.Time;
using valdetor.Engine.FilterAndCalculator.Filter.Frequency;
using System.Text;
using System.ComponentModel;

namespace valdetor.SemanticKernel.ProcessMining.Plugins;

/// <summary>
/// Plugin for adding filter blocks to the process pipeline.
/// Provides functions for filtering by variants, times, durations, and text search.
/// </summary>
public partial class BuilderPlugin
{
    #region Variant Filters

    /// <summary>
    /// Keeps the most common variants, or drops them when remove is true. count is passed on
    /// unchanged, so any range check on it, such as for zero or negative values, is left to the
    /// filter and the block pipeline.
    /// </summary>
    [KernelFunction("add_filter_top_variants")]
    [Description("Filter to keep only the most common process variants.")]
    public async Task<string> AddFilterTopVariants(
        [Description("Number of top variants to keep")]
        int count = 5,
        [Description("If true, exclude the top variants instead of keeping them")]
        bool remove = false)
    {
        // Every function in this class uses this guard. Without a loaded log there is no case view
        // or activity list to read, so the call returns a message before touching _context any
        // further.
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        // Everything from building the filter to running the block sits inside the try, so any
        // exception becomes a returned message that names the filter kind.
        try
        {
            // In VariantCount mode ThresholdValue is read as a number of variants, not as a share, so
            // count 5 means the five most common variants.
            var filter = new FilterTopVariants
            {
                FilterMode = FilterTopVariantsModeEnum.VariantCount,
                ThresholdValue = count,
                RemoveFilter = remove
            };

            var caseCountBefore = _context.ActiveCaseView.Rows.Count;
            // With remove the label is worded as an exclusion: count 5 gives "Exclude top 5
            // variants" instead of "Top 5 variants".
            var displayName = remove ? $"Exclude top {count} variants" : $"Top {count} variants";
            // The member names of the anonymous object become the JSON keys, so count 5 without
            // remove serializes as {"count":5,"remove":false}. This config is handed to the block
            // together with the filter object.
            var config = JsonConvert.SerializeObject(new { count, remove });

            // Adds the block and awaits its outcome; the returned result is what the reply text is
            // built from.
            var result = await _context.AddFilterBlockAsync(filter, displayName, config);

            // FormatBlockAddResult turns the result into the reply, labelled with the display name
            // and the block kind "Filter".
            return FormatBlockAddResult(result, displayName, "Filter");
        }
        catch (System.Exception ex)
        {
            return $"Error adding top variants filter: {ex.Message}";
        }
    }

    #endregion

    #region Time and Duration Filters

    /// <summary>
    /// Keeps or removes cases by the time that passes between two named activities. Both names must
    /// exist in the loaded log, and the hour bounds decide which comparison the filter runs.
    /// </summary>
    [KernelFunction("add_filter_time_between")]
    [Description("Filter cases by time between two activities.")]
    public async Task<string> AddFilterTimeBetween(
        [Description("First activity")]
        string fromActivity,
        [Description("Second activity")]
        string toActivity,
        [Description("Minimum hours between activities (0 for no minimum)")]
        double minHours = 0,
        [Description("Maximum hours between activities (-1 for no maximum)")]
        double maxHours = -1,
        [Description("If true, exclude matching cases")]
        bool remove = false)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            var log = _context.Log;

            // A null activity list counts as "not found". The check for toActivity below can skip
            // the null test because this branch has already returned in that case.
            if (log.ActivityNames == null || !log.ActivityNames.Contains(fromActivity))
            {
                return $"Error: Activity '{fromActivity}' not found. Use get_activities() to see available activities.";
            }

            if (!log.ActivityNames.Contains(toActivity))
            {
                return $"Error: Activity '{toActivity}' not found. Use get_activities() to see available activities.";
            }

            // RemoveFilter reverses the selection, so matching cases are dropped instead of kept.
            var filter = new FilterTimeBetweenActivities
            {
                ActivityName1 = fromActivity,
                ActivityName2 = toActivity,
                RemoveFilter = remove
            };

            // Set compare method based on min/max values
            if (minHours > 0 && maxHours > 0)
            {
                // A bound only counts as set when it is positive, so the defaults 0 and -1 mean
                // "no limit". With both bounds positive, for example 2 and 8 hours, the filter
                // checks the span against MinTimeSpan and MaxTimeSpan as a range.
                filter.CompareMethod = valdetor.Engine.FilterAndCalculator.Filter.CompareMethodEnum.Between;
                filter.MinTimeSpan = TimeSpan.FromHours(minHours);
                filter.MaxTimeSpan = TimeSpan.FromHours(maxHours);
            }
            else if (minHours > 0)
            {
                // Only the minimum is positive, for example minHours 4 with maxHours -1: the
                // filter compares against a CompareValue of 4 hours using GreaterThanOrEqual.
                filter.CompareMethod = valdetor.Engine.FilterAndCalculator.Filter.CompareMethodEnum.GreaterThanOrEqual;
                filter.CompareValue = TimeSpan.FromHours(minHours);
            }
            else if (maxHours > 0)
            {
                // Only the maximum is positive, for example maxHours 24: the comparison is a
                // strict LessThan against 24 hours, so a span of exactly 24 hours does not match.
                filter.CompareMethod = valdetor.Engine.FilterAndCalculator.Filter.CompareMethodEnum.LessThan;
                filter.CompareValue = TimeSpan.FromHours(maxHours);
            }
            else
            {
                // Neither bound is positive, so the filter compares GreaterThanOrEqual against
                // zero as the open-range fallback.
                filter.CompareMethod = valdetor.Engine.FilterAndCalculator.Filter.CompareMethodEnum.GreaterThanOrEqual;
                filter.CompareValue = TimeSpan.Zero;
            }

            var caseCountBefore = _context.ActiveCaseView.Rows.Count;

            // Build display name
            var rangeStr = "";
            // The label follows the same four cases as the comparison above. Both bounds set gives
            // "<min> to <max>" formatted by FormatHours, and no bounds gives "any time".
            if (minHours > 0 && maxHours > 0)
            {
                rangeStr = $"{FormatHours(minHours)} to {FormatHours(maxHours)}";
            }
            else if (minHours > 0)
            {
                rangeStr = $"> {FormatHours(minHours)}";
            }
            else if (maxHours > 0)
            {
                rangeStr = $"< {FormatHours(maxHours)}";
            }
            else
            {
                rangeStr = "any time";
            }

            // For activities A and B with no bounds, the label is "Time between 'A' and 'B' any
            // time"; remove adds the prefix "Not: ".
            var displayName = remove
                ? $"Not: Time between '{fromActivity}' and '{toActivity}' {rangeStr}"
                : $"Time between '{fromActivity}' and '{toActivity}' {rangeStr}";
            // The config stores the caller's raw arguments, including the -1 default, not the
            // compare method chosen above.
            var config = JsonConvert.SerializeObject(new { fromActivity, toActivity, minHours, maxHours, remove });

            var result = await _context.AddFilterBlockAsync(filter, displayName, config);

            return FormatBlockAddResult(result, displayName, "Filter");
        }
        catch (System.Exception ex)
        {
            return $"Error adding time between filter: {ex.Message}";
        }
    }

    #endregion

    #region Text Search

    /// <summary>
    /// Builds a text filter that searches both case and event attributes and ignores letter case;
    /// remove turns it into a "does not contain" filter.
    /// </summary>
    [KernelFunction("add_filter_text_search")]
    [Description("Search for text across all case and event attributes.")]
    public async Task<string> AddFilterTextSearch(
        [Description("Text to search for")]
        string searchText,
        [Description("If true, exclude matching cases")]
        bool remove = false)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            // searchText is passed on as given. With CaseSensitive false, "abc" and "ABC" are the
            // same search.
            var filter = new FilterSuperText
            {
                SearchText = searchText,
                SearchSource = SearchSourceEnum.CasesAndEvent,
                RemoveFilter = remove,
                CaseSensitive = false
            };

            var caseCountBefore = _context.ActiveCaseView.Rows.Count;
            // For example, the label is "Containing: 'late'", or "Not containing: 'late'" when
            // remove is set.
            var displayName = remove ? $"Not containing: '{searchText}'" : $"Containing: '{searchText}'";
            var config = JsonConvert.SerializeObject(new { searchText, remove });

            var result = await _context.AddFilterBlockAsync(filter, displayName, config);

            return FormatBlockAddResult(result, displayName, "Filter");
        }
        catch (System.Exception ex)
        {
            return $"Error adding text search filter: {ex.Message}";
        }
    }

    #endregion

    #region Event Count Filter

    /// <summary>
    /// Limits cases by how many events they contain; a maxEvents below zero means there is no upper
    /// bound.
    /// </summary>
    [KernelFunction("add_filter_event_count")]
    [Description("Filter cases by the number of events (steps) they contain.")]
    public async Task<string> AddFilterEventCount(
        [Description("Minimum number of events in a case (1 or more)")]
        int minEvents = 1,
        [Description("Maximum number of events in a case (-1 for no maximum)")]
        int maxEvents = -1)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            // Any negative max, not only -1, becomes int.MaxValue, which no event count can
            // exceed. minEvents is passed to the filter unchanged.
            var max = maxEvents < 0 ? int.MaxValue : maxEvents;
            var filter = new FilterEventCountPerCase(minEvents, max);

            var caseCountBefore = _context.ActiveCaseView.Rows.Count;
            var maxStr = maxEvents < 0 ? "unlimited" : maxEvents.ToString();
            // Label cases traced through the conditions: min 2 and max 10 give "Event count: 2 to
            // 10"; min 3 and max -1 give "Event count >= 3". Any other combination, such as min 1
            // and max 10, uses the "<=" form with maxStr.
            var displayName = minEvents > 1 && maxEvents > 0
                ? $"Event count: {minEvents} to {maxStr}"
                : minEvents > 1
                    ? $"Event count >= {minEvents}"
                    : $"Event count <= {maxStr}";
            // The config keeps the caller's maxEvents, so -1 stays -1 here even though the filter
            // received int.MaxValue.
            var config = JsonConvert.SerializeObject(new { minEvents, maxEvents });

            var result = await _context.AddFilterBlockAsync(filter, displayName, config);

            return FormatBlockAddResult(result, displayName, "Filter");
        }
        catch (System.Exception ex)
        {
            return $"Error adding event count filter: {ex.Message}";
        }
    }

    #endregion

    #region Event Filters

    /// <summary>
    /// Takes no arguments because the filter has a fixed meaning. The config therefore records only
    /// a type tag, {"type":"RemoveSingleEventCases"}.
    /// </summary>
    [KernelFunction("add_filter_remove_single_events")]
    [Description("Remove cases that have only one event (single-step cases). Useful for cleaning up incomplete or trivial cases.")]
    public async Task<string> AddFilterRemoveSingleEvents()
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            var filter = new FilterRemoveSingleEventCases();

            var caseCountBefore = _context.ActiveCaseView.Rows.Count;
            var displayName = "Remove single-event cases";
            var config = JsonConvert.SerializeObject(new { type = "RemoveSingleEventCases" });

            var result = await _context.AddFilterBlockAsync(filter, displayName, config);

            return FormatBlockAddResult(result, displayName, "Filter");
        }
        catch (System.Exception ex)
        {
            return $"Error adding remove single events filter: {ex.Message}";
        }
    }

    /// <summary>
    /// Has the same shape as the single-event function: no arguments, a fixed label, and a type-tag
    /// config {"type":"RemoveZeroDurationCases"}.
    /// </summary>
    [KernelFunction("add_filter_remove_zero_duration")]
    [Description("Remove cases that have zero duration (instant cases where all events happen at the same time). Useful for cleaning up invalid or timestamp-issue cases.")]
    public async Task<string> AddFilterRemoveZeroDuration()
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            var filter = new FilterRemoveZeroDurationCases();

            var caseCountBefore = _context.ActiveCaseView.Rows.Count;
            var displayName = "Remove zero-duration cases";
            var config = JsonConvert.SerializeObject(new { type = "RemoveZeroDurationCases" });

            var result = await _context.AddFilterBlockAsync(filter, displayName, config);

            return FormatBlockAddResult(result, displayName, "Filter");
        }
        catch (System.Exception ex)
        {
            return $"Error adding remove zero duration filter: {ex.Message}";
        }
    }

    #endregion

    #region Additional Single-Event Filters

    /// <summary>
    /// Checks the activity name against the loaded log before building the filter. A misspelled
    /// name returns the "not found" message and no block is added.
    /// </summary>
    [KernelFunction("add_filter_activity_once")]
    [Description("Filter to cases where a specific activity occurs exactly once (no repetition/rework).")]
    public async Task<string> AddFilterActivityOnce(
        [Description("The activity name that must occur exactly once")]
        string activityName)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            var log = _context.Log;

            // A log with no activity list is handled the same way as a missing name.
            if (log.ActivityNames == null || !log.ActivityNames.Contains(activityName))
            {
                return $"Error: Activity '{activityName}' not found. Use get_activities() to see available activities.";
            }

            var filter = new FilterActivityOnce(activityName);

            var caseCountBefore = _context.ActiveCaseView.Rows.Count;
            var displayName = $"Activity once: '{activityName}'";
            var config = JsonConvert.SerializeObject(new { activityName });

            var result = await _context.AddFilterBlockAsync(filter, displayName, config);

            return FormatBlockAddResult(result, displayName, "Filter");
        }
        catch (System.Exception ex)
        {
            return $"Error adding activity once filter: {ex.Message}";
        }
    }

    /// <summary>
    /// Keeps a fixed number of cases, given by count.
    /// </summary>
    [KernelFunction("add_filter_first_cases")]
    [Description("Keep only the first N cases ordered by their start time. Useful for sampling or focusing on early cases.")]
    public async Task<string> AddFilterFirstCases(
        [Description("Number of first cases to keep")]
        int count = 100)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            // This check comes after the log check, so with no log loaded the "No data loaded"
            // message is returned even for count 0. A zero or negative count never reaches the
            // filter constructor.
            if (count <= 0)
            {
                return "Error: Count must be greater than 0.";
            }

            var filter = new FilterFirstCases(count);

            var caseCountBefore = _context.ActiveCaseView.Rows.Count;
            // For example, count 100 gives the label "First 100 cases" and the config
            // {"count":100}.
            var displayName = $"First {count} cases";
            var config = JsonConvert.SerializeObject(new { count });

            var result = await _context.AddFilterBlockAsync(filter, displayName, config);

            return FormatBlockAddResult(result, displayName, "Filter");
        }
        catch (System.Exception ex)
        {
            return $"Error adding first cases filter: {ex.Message}";
        }
    }

    /// <summary>
    /// variantPath is passed to the filter exactly as received. Unlike the activity functions,
    /// nothing here checks that the variant exists in the log.
    /// </summary>
    [KernelFunction("add_filter_selected_variant")]
    [Description("Filter to cases that match a specific process variant (sequence of activities).")]
    public async Task<string> AddFilterSelectedVariant(
        [Description("The variant path/pattern to filter on (e.g., 'Activity1 -> Activity2 -> Activity3')")]
        string variantPath)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            var filter = new FilterSelectedVariant
            {
                Variant = variantPath
            };

            var caseCountBefore = _context.ActiveCaseView.Rows.Count;
            var displayName = $"Variant: '{variantPath}'";
            var config = JsonConvert.SerializeObject(new { variantPath });

            var result = await _context.AddFilterBlockAsync(filter, displayName, config);

            return FormatBlockAddResult(result, displayName, "Filter");
        }
        catch (System.Exception ex)
        {
            return $"Error adding selected variant filter: {ex.Message}";
        }
    }

    /// <summary>
    /// The variants arrive as a JSON array inside one string. This function parses it, then writes
    /// its own summary that lists some of the variants.
    /// </summary>
    [KernelFunction("add_filter_selected_variants")]
    [Description("Filter to cases that match any of the specified process variants.")]
    public async Task<string> AddFilterSelectedVariants(
        [Description("JSON array of variant paths to filter on (e.g., '[\"A -> B\", \"A -> C -> B\"]')")]
        string variantPathsJson)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            // Malformed JSON makes DeserializeObject throw, and the catch below reports it. The
            // literal "null" gives null and "[]" gives an empty array; the next check rejects
            // both.
            var variantPaths = JsonConvert.DeserializeObject<string[]>(variantPathsJson);
            if (variantPaths == null || variantPaths.Length == 0)
            {
                return "Error: variantPathsJson must be a JSON array of variant paths.";
            }

            var filter = new FilterSelectedVariants
            {
                VariantNames = variantPaths
            };

            var caseCountBefore = _context.ActiveCaseView.Rows.Count;
            // The label shows only how many variants were chosen: three paths give "Selected
            // variants (3)".
            var displayName = $"Selected variants ({variantPaths.Length})";
            var config = JsonConvert.SerializeObject(new { variantPaths });

            var result = await _context.AddFilterBlockAsync(filter, displayName, config);

            // Check for error first
            if (result.HasError)
            {
                // A failed block run returns early, so the summary lines below are only written on
                // success. If there is no error message, a generic text is used instead.
                return $"Error adding filter: {result.ErrorMessage ?? "Unknown error during block execution"}";
            }

            var sb = new StringBuilder();
            sb.AppendLine($"[+] Filter added: {displayName}");
            // Shows at most three paths, joined with ", ", and adds "..." when there are more;
            // with five paths the reply lists the first three followed by "...".
            sb.AppendLine($"    Variants: {string.Join(", ", variantPaths.Take(3))}{(variantPaths.Length > 3 ? "..." : "")}");
            // N0 adds group separators to the counts, and the custom format "+#;-#;0" signs the
            // change. Going from 1,200 to 950 prints "-250", a gain of 5 prints "+5", and no
            // change prints "0".
            sb.AppendLine($"    Cases: {result.CasesBefore:N0} -> {result.CasesAfter:N0} ({result.CasesAfter - result.CasesBefore:+#;-#;0})");
            sb.AppendLine($"    Block ID: {result.BlockId}");
            // A warning does not stop the block; it is added as an extra line after the block ID.
            if (result.HasWarning)
            {
                sb.AppendLine($"    WARNING: {result.WarningMessage}");
            }
            return sb.ToString();
        }
        catch (System.Exception ex)
        {
            return $"Error adding selected variants filter: {ex.Message}";
        }
    }

    /// <summary>
    /// Keeps cases whose variant frequency lies between the two fractions. Both values are passed
    /// to the filter unchanged, as fractions of 1.
    /// </summary>
    [KernelFunction("add_filter_variant_frequency")]
    [Description("Filter cases by their variant frequency. Keeps cases with variants within the specified frequency range.")]
    public async Task<string> AddFilterVariantFrequency(
        [Description("Minimum variant frequency as percentage (0.0 to 1.0, e.g., 0.05 = 5%)")]
        double minPercent = 0.0,
        [Description("Maximum variant frequency as percentage (0.0 to 1.0, e.g., 1.0 = 100%)")]
        double maxPercent = 1.0)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            var filter = new FilterVariantFrequency
            {
                MinimumPercent = minPercent,
                MaximumPercent = maxPercent
            };

            var caseCountBefore = _context.ActiveCaseView.Rows.Count;
            // The fractions are multiplied by 100 for the label and printed without decimals, so
            // 0.05 and 1.0 give "Variant frequency: 5% to 100%".
            var displayName = $"Variant frequency: {minPercent * 100:F0}% to {maxPercent * 100:F0}%";
            var config = JsonConvert.SerializeObject(new { minPercent, maxPercent });

            var result = await _context.AddFilterBlockAsync(filter, displayName, config);

            return FormatBlockAddResult(result, displayName, "Filter");
        }
        catch (System.Exception ex)
        {
            return $"Error adding variant frequency filter: {ex.Message}";
        }
    }

    /// <summary>
    /// Turns the period and filter-type keywords into engine enums. Unknown keywords do not cause
    /// an error; they fall back to defaults.
    /// </summary>
    [KernelFunction("add_filter_period")]
    [Description("Filter cases by a business time period (days, weeks, months, or years).")]
    public async Task<string> AddFilterPeriod(
        [Description("Period type: 'day', 'week', 'month', or 'year'")]
        string periodType = "month",
        [Description("Number of periods to include")]
        int numberOfPeriods = 3,
        [Description("Filter type: 'started', 'completed', 'contained', or 'intersecting'")]
        string filterType = "started",
        [Description("If true, only include completed periods")]
        bool onlyCompletedPeriods = false,
        [Description("If true, exclude matching cases instead of keeping them")]
        bool remove = false)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        // Keywords are lower-cased before matching, so "Week" and "WEEKS" both map to PeriodWeek.
        // Any other period word becomes PeriodMonth. For the filter type, "active" is accepted as
        // another name for intersecting, and anything outside the listed names becomes Started. A
        // null keyword makes ToLower throw, and the catch below reports it.
        try
        {
            // Parse filter period type
            var periodTypeEnum = periodType.ToLower() switch
            {
                "day" or "days" => FilterPeriodEnum.PeriodDay,
                "week" or "weeks" => FilterPeriodEnum.PeriodWeek,
                "month" or "months" => FilterPeriodEnum.PeriodMonth,
                "year" or "years" => FilterPeriodEnum.PeriodYear,
                _ => FilterPeriodEnum.PeriodMonth
            };

            // Parse filter type
            var filterTypeEnum = filterType.ToLower() switch
            {
                "started" => ETimeFilterType.Started,
                "completed" => ETimeFilterType.Completed,
                "contained" => ETimeFilterType.Contained,
                "intersecting" or "active" => ETimeFilterType.Intersecting,
                _ => ETimeFilterType.Started
            };

            // numberOfPeriods is not range-checked here, unlike the months argument of
            // AddFilterPastMonths.
            var filter = new FilterPeriod
            {
                PeriodType = periodTypeEnum,
                NumberOfPeriods = numberOfPeriods,
                FilterType = filterTypeEnum,
                OnlyCompletedPeriods = onlyCompletedPeriods,
                RemoveFilter = remove
            };

            var caseCountBefore = _context.ActiveCaseView.Rows.Count;
            // The label uses the caller's raw periodType text, not the parsed enum. "month" with 3
            // gives "Last 3 month(s)", and an unrecognised word still appears in the label even
            // though the filter uses months.
            var displayName = remove ? $"Not: Last {numberOfPeriods} {periodType}(s)" : $"Last {numberOfPeriods} {periodType}(s)";
            // The config keeps the raw keyword strings rather than the enums they were mapped to.
            var config = JsonConvert.SerializeObject(new { periodType, numberOfPeriods, filterType, onlyCompletedPeriods, remove });

            var result = await _context.AddFilterBlockAsync(filter, displayName, config);

            // Check for error first
            if (result.HasError)
            {
                return $"Error adding filter: {result.ErrorMessage ?? "Unknown error during block execution"}";
            }

            var sb = new StringBuilder();
            sb.AppendLine($"[+] Filter added: {displayName}");
            // Echoes filterType as the caller gave it, before any fallback, above the case-count
            // and block ID lines.
            sb.AppendLine($"    Filter type: {filterType}");
            sb.AppendLine($"    Cases: {result.CasesBefore:N0} -> {result.CasesAfter:N0} ({result.CasesAfter - result.CasesBefore:+#;-#;0})");
            sb.AppendLine($"    Block ID: {result.BlockId}");
            if (result.HasWarning)
            {
                sb.AppendLine($"    WARNING: {result.WarningMessage}");
            }
            return sb.ToString();
        }
        catch (System.Exception ex)
        {
            return $"Error adding period filter: {ex.Message}";
        }
    }

    /// <summary>
    /// A narrower form of the period filter that always works in months. Contained is both the
    /// default and the fallback filter type.
    /// </summary>
    [KernelFunction("add_filter_past_months")]
    [Description("Filter cases from the past N months.")]
    public async Task<string> AddFilterPastMonths(
        [Description("Number of past months to include")]
        int months = 3,
        [Description("If true, only include completed months")]
        bool onlyCompletedMonths = false,
        [Description("Filter type: 'started', 'completed', 'contained', or 'intersecting'")]
        string filterType = "contained")
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            // Month counts of zero or less are rejected before the filter is built.
            if (months <= 0)
            {
                return "Error: months must be greater than 0.";
            }

            // Parse filter type
            var filterTypeEnum = filterType.ToLower() switch
            {
                "started" => ETimeFilterType.Started,
                "completed" => ETimeFilterType.Completed,
                "contained" => ETimeFilterType.Contained,
                "intersecting" => ETimeFilterType.Intersecting,
                _ => ETimeFilterType.Contained
            };

            // Unlike AddFilterPeriod, "active" is not a keyword here, so it falls back to
            // Contained along with any other unknown text.
            var filter = new FilterPastMonths(months, onlyCompletedMonths, filterTypeEnum);

            var caseCountBefore = _context.ActiveCaseView.Rows.Count;
            // For example, months 6 gives "Past 6 month(s)". The config records the raw filterType
            // string.
            var displayName = $"Past {months} month(s)";
            var config = JsonConvert.SerializeObject(new { months, onlyCompletedMonths, filterType });

            var result = await _context.AddFilterBlockAsync(filter, displayName, config);

            return FormatBlockAddResult(result, displayName, "Filter");
        }
        catch (System.Exception ex)
        {
            return $"Error adding past months filter: {ex.Message}";
        }
    }

    /// <summary>
    /// Filters by how often a value of columnName occurs. threshold is read as a fraction or as a
    /// count depending on thresholdType, and the comparison is chosen by name.
    /// </summary>
    [KernelFunction("add_filter_value_frequency")]
    [Description("Filter cases by how frequently a specific attribute value occurs.")]
    public async Task<string> AddFilterValueFrequency(
        [Description("The column/attribute name to check")]
        string columnName,
        [Description("Minimum frequency threshold (as count or percentage based on thresholdType)")]
        double threshold = 0.05,
        [Description("Threshold type: 'percent' (0.0 to 1.0) or 'count' (absolute number)")]
        string thresholdType = "percent",
        [Description("Comparison method: 'GreaterThanOrEqual', 'GreaterThan', 'LessThanOrEqual', 'LessThan', 'Equal'")]
        string compareMethod = "GreaterThanOrEqual")
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        // "count" maps to Count. Every other thresholdType, including "percent", "percentage" and
        // typos, maps to Percent. columnName is passed to the filter unchecked.
        try
        {
            // Parse threshold type
            var thresholdTypeEnum = thresholdType.ToLower() switch
            {
                "count" => ThresholdTypeEnum.Count,
                "percent" or "percentage" => ThresholdTypeEnum.Percent,
                _ => ThresholdTypeEnum.Percent
            };

            // Parse compare method
            if (!Enum.TryParse<CompareMethodEnum>(compareMethod, true, out var compareMethodEnum))
            {
                // Enum.TryParse with ignoreCase set accepts "lessthan" for LessThan. Any name it
                // cannot parse leaves GreaterThanOrEqual in place.
                compareMethodEnum = CompareMethodEnum.GreaterThanOrEqual;
            }

            var filter = new FilterValueFrequency
            {
                ColumnName = columnName,
                CompareThreshold = threshold,
                ThresholdType = thresholdTypeEnum,
                CompareMethod = compareMethodEnum
            };

            var caseCountBefore = _context.ActiveCaseView.Rows.Count;
            // Percent thresholds are scaled for display, so 0.05 shows as "5%". Counts use N0, so
            // 1500 shows as "1,500" under an en-US style culture.
            var thresholdStr = thresholdTypeEnum == ThresholdTypeEnum.Percent
                ? $"{threshold * 100:F0}%"
                : $"{threshold:N0}";
            // The label repeats the caller's compareMethod text rather than the parsed enum, for
            // example "Value frequency: Region GreaterThanOrEqual 5%".
            var displayName = $"Value frequency: {columnName} {compareMethod} {thresholdStr}";
            var config = JsonConvert.SerializeObject(new { columnName, threshold, thresholdType, compareMethod });

            var result = await _context.AddFilterBlockAsync(filter, displayName, config);

            return FormatBlockAddResult(result, displayName, "Filter");
        }
        catch (System.Exception ex)
        {
            return $"Error adding value frequency filter: {ex.Message}";
        }
    }

    #endregion
}
