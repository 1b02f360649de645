using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.SemanticKernel;
using Newtonsoft.Json;
using valdetor.SemanticKernel.ProcessMining.Context;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Activity;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Helpers;

namespace valdetor.SemanticKernel.ProcessMining.Plugins
{
    /// <summary>
    /// Semantic Kernel plugin for filter and calculator building operations.
    /// These are write operations that add blocks to the context based on user intent.
    /// </summary>
    public partial class BuilderPlugin
    {
        /// <summary>
        /// Add an activity frequency filter to keep only activities that occur within a frequency range.
        /// </summary>
        /// <param name="minPercent">Minimum percentage of cases that must contain the activity. Use 0.10 for 10%.</param>
        /// <param name="maxPercent">Maximum percentage of cases that can contain the activity. Use 0.90 for 90%.</param>
        /// <returns>Confirmation message</returns>
        [KernelFunction("add_activity_frequency_filter")]
        public async Task<string> AddActivityFrequencyFilter(
            double minPercent,
            double maxPercent)
        {
            // Every tool returns a readable string instead of throwing, so the caller always gets
            // either a result or an "Error:" message.
            if (!_context.IsLogLoaded)
                return "Error: No data loaded. Load a CSV file first.";

            try
            {
                var filter = new FilterActivityFrequency
                {
                    MinimumPercent = minPercent,
                    MaximumPercent = maxPercent
                };

                // The counts must be taken before AddFilterBlockAsync, because adding the block
                // changes ActiveCaseView.
                var caseCountBefore = _context.ActiveCaseView.Rows.Count;
                var eventCountBefore = _context.ActiveCaseView.GetAllEvents().Count();
                // The fractions are shown as whole percentages. For example, 0.10 and 0.90 give
                // "10% to 90%". 0.125 rounds to "13%".
                var filterDescription = $"Activity frequency: {minPercent * 100:F0}% to {maxPercent * 100:F0}%";

                // The raw fractions are stored unscaled, as 0.10 rather than 10.
                var parametersJson = JsonConvert.SerializeObject(new { minPercent, maxPercent });
                var blockResult = await _context.AddFilterBlockAsync(filter, filterDescription, parametersJson);

                var view = _context.ActiveCaseView;
                // A null view after adding counts as zero events, so the reported change becomes
                // the full before count.
                var eventCountAfter = view?.GetAllEvents().Count() ?? 0;

                return FormatBlockAddResultWithEvents(blockResult, filterDescription, eventCountBefore, eventCountAfter);
            }
            catch (Exception ex)
            {
                return $"Error adding activity frequency filter: {ex.Message}";
            }
        }

        /// <summary>
        /// Add an activity loops filter to remove repeated activities.
        /// </summary>
        /// <param name="method">How to identify loops: "directly_follows" (consecutive duplicates) or "global" (all duplicates)</param>
        /// <returns>Confirmation message</returns>
        [KernelFunction("add_activity_loops_filter")]
        public async Task<string> AddActivityLoopsFilter(
            string method)
        {
            if (!_context.IsLogLoaded)
                return "Error: No data loaded. Load a CSV file first.";

            try
            {
                var filter = new FilterActivityLoops();

                // Aliases are matched case-insensitively. Any unrecognised method falls back to
                // DirectlyFollows instead of returning an error, so a typo silently gives the
                // consecutive-duplicate behaviour. A null method throws here and is reported
                // through the catch.
                switch (method.ToLower())
                {
                    case "directly_follows":
                    case "directly":
                    case "consecutive":
                        filter.DeduplicationMethod = DeduplicationMethodEnum.DirectlyFollowsDeduplication;
                        break;
                    case "global":
                    case "all":
                        filter.DeduplicationMethod = DeduplicationMethodEnum.GlobalDeduplication;
                        break;
                    default:
                        filter.DeduplicationMethod = DeduplicationMethodEnum.DirectlyFollowsDeduplication;
                        break;
                }

                var caseCountBefore = _context.ActiveCaseView.Rows.Count;
                var eventCountBefore = _context.ActiveCaseView.GetAllEvents().Count();
                var filterDescription = filter.DeduplicationMethod == DeduplicationMethodEnum.DirectlyFollowsDeduplication
                    ? "Remove consecutive duplicate activities"
                    : "Remove all duplicate activities";

                // Both the caller's raw text and the resolved enum name are stored, so a fallback
                // to DirectlyFollows stays visible in the saved parameters.
                var parametersJson = JsonConvert.SerializeObject(new { method = method, deduplicationMethod = filter.DeduplicationMethod.ToString() });
                var blockResult = await _context.AddFilterBlockAsync(filter, filterDescription, parametersJson);

                var view = _context.ActiveCaseView;
                var eventCountAfter = view?.GetAllEvents().Count() ?? 0;

                return FormatBlockAddResultWithEvents(blockResult, filterDescription, eventCountBefore, eventCountAfter);
            }
            catch (Exception ex)
            {
                return $"Error adding activity loops filter: {ex.Message}";
            }
        }

        /// <summary>
        /// Add an attribute value filter to filter cases/events by attribute values.
        /// </summary>
        /// <param name="attributeName">Name of the attribute/column to filter by (case-sensitive, use get_attributes to see available)</param>
        /// <param name="compareMethod">Comparison type: Equal, NotEqual, Contains, BeginsWith, EndsWith, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual, Between, IsOneOf, DayEqual, DayGreaterThan, DayGreaterThanOrEqual, DayLessThan, DayLessThanOrEqual. For date comparisons, use Day* methods (e.g., DayEqual) to ignore time components.</param>
        /// <param name="value">Value to compare against (for Between, this is the lower bound)</param>
        /// <param name="upperValue">Upper bound for Between comparison (required only for Between)</param>
        /// <param name="remove">True to exclude matching cases (NOT filter), False to keep only matching cases</param>
        /// <param name="additionalValues">For 'IsOneOf' compare method: comma-separated list of additional values (e.g., "Springfield,Shelbyville" when comparing to "Chicago")</param>
        /// <returns>Confirmation message</returns>
        [KernelFunction("add_attribute_value_filter")]
        public async Task<string> AddAttributeValueFilter(
            string attributeName,
            string compareMethod,
            string value,
            string? upperValue = null,
            bool remove = false,
            string? additionalValues = null)
        {
            if (!_context.IsLogLoaded)
                return "Error: No data loaded. Load a CSV file first.";

            try
            {
                // Look up the column first for validation
                var column = GetColumn(_context.Log, attributeName);
                // An unknown column is reported as an error message rather than thrown, with
                // suggestions when any similar names exist.
                if (column == null)
                {
                    var similarColumns = GetSimilarColumnNames(_context.Log, attributeName);
                    if (similarColumns.Any())
                        return $"Error: Column '{attributeName}' not found. Did you mean: {string.Join(", ", similarColumns)}?";

                    return $"Error: Column '{attributeName}' not found. Use get_attributes() to see available columns.";
                }

                // Parse the compare method
                if (!Enum.TryParse<CompareMethodEnum>(compareMethod, ignoreCase: true, out var compareMethodEnum))
                    return $"Error: Invalid compare method '{compareMethod}'. Use: Equal, NotEqual, Contains, BeginsWith, EndsWith, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual, Between, IsOneOf, DayEqual, DayGreaterThan, DayGreaterThanOrEqual, DayLessThan, DayLessThanOrEqual";

                // Validate the compare method is appropriate for the column's data type
                var validationError = ValidateCompareMethodForType(compareMethodEnum, column.DataType);
                if (validationError != null)
                {
                    var validMethods = GetValidCompareMethodsForType(column.DataType);
                    return $"Error: '{compareMethod}' is not valid for {GetDataTypeDescription(column.DataType)} columns. " +
                           $"Valid options: {string.Join(", ", validMethods)}";
                }

                // Convert value to correct type
                var convertedValue = ConvertValueToColumnType(value, column.DataType);
                // The upper value is converted only when it is given. Other methods ignore it, but
                // it still appears in the Comparison line of the response.
                object? convertedUpperValue = upperValue != null
                    ? ConvertValueToColumnType(upperValue, column.DataType)
                    : null;

                // Determine if this is a case or event level attribute
                var isCaseAttribute = IsCaseColumn(_context.Log, attributeName);
                var levelDescription = isCaseAttribute ? "Case" : "Event";

                // Create the filter
                var attributeFilter = new FilterAttribute
                {
                    ColumnName = attributeName,
                    CompareMethod = compareMethodEnum,
                    CompareValue = convertedValue,
                    RemoveFilter = remove
                };

                // Handle Between comparison with two values
                if (compareMethodEnum == CompareMethodEnum.Between)
                {
                    // Between uses the lower and upper bounds, so CompareValue is cleared below.
                    // If upperValue is missing, UpperValue stays null here.
                    attributeFilter.LowerValue = convertedValue;
                    attributeFilter.UpperValue = convertedUpperValue;
                    attributeFilter.CompareValue = null;
                }

                // Handle IsOneOf comparison with array of values
                if (compareMethodEnum == CompareMethodEnum.IsOneOf)
                {
                    // IsOneOf compares against the raw strings, not the converted value. The array
                    // is marked String whatever the column's data type. The first value always
                    // leads the list.
                    var valueList = new List<string> { value };
                    if (!string.IsNullOrEmpty(additionalValues))
                    {
                        // Each extra value is trimmed, so "A, B" yields "A" and "B". Empty entries
                        // from ",," or a trailing comma are kept as empty strings.
                        var additionalList = additionalValues.Split(',').Select(v => v.Trim());
                        valueList.AddRange(additionalList);
                    }
                    attributeFilter.CompareArray = valueList.ToArray();
                    attributeFilter.CompareArrayType = DynamicJsonTypeEnum.String;
                }

                var caseCountBefore = _context.ActiveCaseView.Rows.Count;
                var eventCountBefore = _context.ActiveCaseView.GetAllEvents().Count();
                var excludeText = remove ? "Exclude" : "Keep";

                // Build detailed description for display
                string valueDescription;
                if (compareMethodEnum == CompareMethodEnum.Between)
                    valueDescription = $"{attributeName} between '{value}' and '{upperValue}'";
                else if (compareMethodEnum == CompareMethodEnum.IsOneOf)
                {
                    // The additional values are shown exactly as the caller passed them, untrimmed
                    // and unquoted. For example, value "Chicago" with "Springfield,Shelbyville"
                    // shows as 'Chicago', Springfield,Shelbyville.
                    var valuesList = string.IsNullOrEmpty(additionalValues)
                        ? $"'{value}'"
                        : $"'{value}', {additionalValues}";
                    valueDescription = $"{attributeName} is one of [{valuesList}]";
                }
                else
                    valueDescription = $"{attributeName} {GetCompareMethodDisplay(compareMethodEnum)} '{value}'";

                // The Not: prefix is added last, so it wraps every form of the description,
                // including Between and IsOneOf.
                if (remove)
                    valueDescription = $"Not: {valueDescription}";

                // The original, unconverted arguments are stored so the block's parameters match
                // what the caller sent.
                var parametersJson = JsonConvert.SerializeObject(new { attributeName, compareMethod, value, upperValue, additionalValues, remove });
                var blockResult = await _context.AddFilterBlockAsync(attributeFilter, valueDescription, parametersJson);

                // Check for execution errors
                if (blockResult.HasError)
                {
                    return $"Error adding filter: {blockResult.ErrorMessage ?? "Unknown error during block execution"}";
                }

                // The after counts are read only once the block has been added, so they reflect
                // the view with this filter applied. If no view remains, they fall back to 0.
                var caseCountAfter = _context.ActiveCaseView?.Rows.Count ?? 0;
                var eventCountAfter = _context.ActiveCaseView?.GetAllEvents().Count() ?? 0;

                // Format response with impact details
                var response = new System.Text.StringBuilder();
                response.AppendLine($"[+] Filter applied: {valueDescription}");
                response.AppendLine($"    Column: {attributeName} ({levelDescription}-level, {GetDataTypeDescription(column.DataType)})");
                response.AppendLine($"    Comparison: {GetCompareMethodDisplay(compareMethodEnum)} {value}{(upperValue != null ? $" to {upperValue}" : "")}");
                response.AppendLine($"    Mode: {excludeText} matching cases");
                response.AppendLine();
                response.AppendLine($"    Results:");
                // The format "+#;-#;0" signs the difference. For example, 1,200 -> 950 cases
                // prints "(-250)", and no change prints "(0)".
                response.AppendLine($"    - Cases: {caseCountBefore:N0} -> {caseCountAfter:N0} ({caseCountAfter - caseCountBefore:+#;-#;0})");
                response.AppendLine($"    - Events: {eventCountBefore:N0} -> {eventCountAfter:N0} ({eventCountAfter - eventCountBefore:+#;-#;0})");
                response.AppendLine();
                response.AppendLine($"    Block ID: {blockResult.BlockId}");
                if (blockResult.HasWarning)
                {
                    response.AppendLine($"    WARNING: {blockResult.WarningMessage}");
                }

                return response.ToString();
            }
            catch (Exception ex)
            {
                return $"Error adding attribute filter: {ex.Message}";
            }
        }

        /// <summary>
        /// Add an event-attribute-same-as-case filter to select/remove events based on case column values.
        /// </summary>
        /// <param name="eventColumnName">Name of the event column (attribute name in events)</param>
        /// <param name="caseColumnName">Name of the case column to match (object/notification name)</param>
        /// <param name="keepIfNull">True to keep events where attribute is null</param>
        /// <returns>Confirmation message</returns>
        [KernelFunction("add_event_matches_case_filter")]
        public async Task<string> AddEventMatchesCaseFilter(
            string eventColumnName,
            string caseColumnName,
            bool keepIfNull = false)
        {
            if (!_context.IsLogLoaded)
                return "Error: No data loaded. Load a CSV file first.";

            try
            {
                // KeepEventIfNull decides whether events with a null event attribute survive. The
                // column names are not validated here, so an unknown name fails inside the filter
                // or the block.
                var filter = new FilterEventAttributeSameAsCaseAttribute
                {
                    EventColumnName = eventColumnName,
                    CaseColumnName = caseColumnName,
                    KeepEventIfNull = keepIfNull
                };

                var caseCountBefore = _context.ActiveCaseView.Rows.Count;
                var eventCountBefore = _context.ActiveCaseView.GetAllEvents().Count();
                var filterDescription = $"Event {eventColumnName} = Case {caseColumnName}";

                var parametersJson = JsonConvert.SerializeObject(new { eventColumnName, caseColumnName, keepIfNull });
                var blockResult = await _context.AddFilterBlockAsync(filter, filterDescription, parametersJson);

                var view = _context.ActiveCaseView;
                var eventCountAfter = view?.GetAllEvents().Count() ?? 0;

                return FormatBlockAddResultWithEvents(blockResult, filterDescription, eventCountBefore, eventCountAfter);
            }
            catch (Exception ex)
            {
                return $"Error adding event matches case filter: {ex.Message}";
            }
        }

        /// <summary>
        /// Add an events before/after activity filter to select or remove events relative to an activity.
        /// </summary>
        /// <param name="activityName">The anchor activity name</param>
        /// <param name="position">Position: before, after, between, before_including, after_including</param>
        /// <param name="secondActivityName">Second activity for 'between' position (optional)</param>
        /// <param name="removeEvents">True to remove matched events, False to keep only matched events</param>
        /// <returns>Confirmation message</returns>
        [KernelFunction("add_events_before_after_filter")]
        public async Task<string> AddEventsBeforeAfterFilter(
            string activityName,
            string position,
            string? secondActivityName = null,
            bool removeEvents = true)
        {
            if (!_context.IsLogLoaded)
                return "Error: No data loaded. Load a CSV file first.";

            try
            {
                var log = _context.Log;

                // Validate activity exists
                if (log.ActivityNames == null || !log.ActivityNames.Contains(activityName))
                {
                    return $"Error: Activity '{activityName}' not found. Use get_activities() to see available activities.";
                }

                // Parse position
                var posLower = position.ToLower();
                // Unknown positions fall back to After instead of being rejected. The description
                // below still shows the caller's original text.
                BeforeOrAfterEnum beforeOrAfter = posLower switch
                {
                    "before" => BeforeOrAfterEnum.Before,
                    "before_including" or "beforeincluding" => BeforeOrAfterEnum.BeforeAndIncluding,
                    "after" => BeforeOrAfterEnum.After,
                    "after_including" or "afterincluding" => BeforeOrAfterEnum.AfterAndIncluding,
                    "between" => BeforeOrAfterEnum.Between,
                    "betweenincluding" or "between_including" => BeforeOrAfterEnum.BetweenAndIncluding,
                    _ => BeforeOrAfterEnum.After
                };

                // Validate 'between' requires second activity
                if ((beforeOrAfter == BeforeOrAfterEnum.Between || beforeOrAfter == BeforeOrAfterEnum.BetweenAndIncluding)
                    && string.IsNullOrEmpty(secondActivityName))
                {
                    return "Error: secondActivityName is required for 'between' positions.";
                }

                var filter = new FilterEventsBeforeOrAfterActivity
                {
                    ActivityName = activityName,
                    ActivityName2 = secondActivityName,
                    BeforeOrAfterSelection = beforeOrAfter,
                    RemoveEvents = removeEvents
                };

                var caseCountBefore = _context.ActiveCaseView.Rows.Count;
                var eventCountBefore = _context.ActiveCaseView.GetAllEvents().Count();
                // Remove is the default, because removeEvents defaults to true.
                var action = removeEvents ? "Remove" : "Select";
                string filterDescription;
                if (beforeOrAfter == BeforeOrAfterEnum.Between || beforeOrAfter == BeforeOrAfterEnum.BetweenAndIncluding)
                    filterDescription = $"{action} events {position} '{activityName}' and '{secondActivityName}'";
                else
                    filterDescription = $"{action} events {position} '{activityName}'";

                var parametersJson = JsonConvert.SerializeObject(new { activityName, position, secondActivityName, removeEvents });
                var blockResult = await _context.AddFilterBlockAsync(filter, filterDescription, parametersJson);

                var view = _context.ActiveCaseView;
                var eventCountAfter = view?.GetAllEvents().Count() ?? 0;

                return FormatBlockAddResultWithEvents(blockResult, filterDescription, eventCountBefore, eventCountAfter);
            }
            catch (Exception ex)
            {
                return $"Error adding events before/after filter: {ex.Message}";
            }
        }

    }
}
