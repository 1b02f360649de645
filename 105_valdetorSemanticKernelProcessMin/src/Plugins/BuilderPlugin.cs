/*
 * Gives a chat model kernel functions for building a process-mining notebook: the filter functions
 * add filter blocks, and the calculator functions only return guidance text. Each filter function
 * first checks that a log is loaded. It then builds an engine filter from its arguments,
 * serializes those arguments as settings JSON and hands both to the shared context's
 * AddFilterBlockAsync. The outcome is turned into chat text. The attribute filter first maps its
 * comparison name to a filter type through a registry JSON file, which is parsed once and cached
 * in a static field shared by all instances. Failures come back as strings, not exceptions, and
 * error messages are sorted by keyword into categories that tell the model whether and how to
 * retry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.SemanticKernel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using valdetor.SemanticKernel.ProcessMining.Context;
using valdetor.SemanticKernel.ProcessMining.Filters;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.FilterAndCalculator.Filter.Time;
using valdetor.Engine.FilterAndCalculator.Filter.Activity;
using valdetor.Engine.FilterAndCalculator.Filter.Case;
using valdetor.Engine.FilterAndCalculator.Filter.Date;
using valdetor.Engine.FilterAndCalculator.Filter.Duration;
using valdetor.Engine.Blocks;
using Microsoft.Extensions.Logging;

namespace valdetor.SemanticKernel.ProcessMining.Plugins
{
    /// <summary>
    /// Builder plugin - notebook construction and block management.
    /// These functions directly modify the notebook by adding validated blocks.
    /// </summary>
    public partial class BuilderPlugin
    {
        /// <summary>
        /// Shared state for every kernel function: it reports whether a log is loaded and exposes
        /// the log and the active case view. It receives new filter blocks and holds the last-error
        /// fields written by the attribute filter's catch block.
        /// </summary>
        private readonly IProcessMiningContext _context;

        /// <summary>
        /// Static cache of the parsed FilterRegistry.json, shared by every BuilderPlugin instance.
        /// It is null until the first GetFilterRegistry call and then stays set for the life of the
        /// process, even when it was filled with an empty object because the file was missing.
        /// </summary>
        private static JObject _filterRegistry;

        /// <summary>
        /// Create a new BuilderPlugin.
        /// </summary>
        /// <param name="context">The process mining context</param>
        public BuilderPlugin(IProcessMiningContext context)
        {
            // The context is stored without a null check, so a null context only fails when the
            // first kernel function reads IsLogLoaded.
            _context = context;
        }

        /// <summary>
        /// Formats a block add result for chat display.
        /// </summary>
        /// <param name="result">The block add result</param>
        /// <param name="displayName">Display name for the block</param>
        /// <param name="blockType">Type of block (Filter or Calculator)</param>
        private static string FormatBlockAddResult(BlockAddResult result, string displayName, string blockType = "Filter")
        {
            // An error result skips the counts entirely; only the message, or a fallback text when
            // it is null, is returned.
            if (result.HasError)
            {
                // The block type is lowercased for the sentence, so the default gives "Error
                // adding filter: ..." and "Calculator" gives "Error adding calculator: ...".
                return $"Error adding {blockType.ToLower()}: {result.ErrorMessage ?? "Unknown error during block execution"}";
            }

            var sb = new StringBuilder();
            sb.AppendLine($"[+] {blockType} added: {displayName}");
            // N0 adds group separators, and the custom format "+#;-#;0" signs the change. For
            // example, 1200 to 950 cases prints "1,200 -> 950 (-250)", growth of 10 prints
            // "(+10)", and no change prints "(0)".
            sb.AppendLine($"    Cases: {result.CasesBefore:N0} -> {result.CasesAfter:N0} ({result.CasesAfter - result.CasesBefore:+#;-#;0})");
            sb.AppendLine($"    Block ID: {result.BlockId}");
            // A warning is appended to an otherwise successful result, so the block was still
            // added.
            if (result.HasWarning)
            {
                sb.AppendLine($"    WARNING: {result.WarningMessage}");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Formats a block add result with event changes (for time filters that affect events).
        /// </summary>
        private static string FormatBlockAddResultWithEvents(BlockAddResult result, string displayName, int eventsBefore, int eventsAfter)
        {
            // Same output as FormatBlockAddResult with an extra Events line and the block type
            // fixed to Filter. The event counts come from the caller's arguments, not from the
            // result.
            if (result.HasError)
            {
                return $"Error adding filter: {result.ErrorMessage ?? "Unknown error during block execution"}";
            }

            var sb = new StringBuilder();
            sb.AppendLine($"[+] Filter added: {displayName}");
            sb.AppendLine($"    Cases: {result.CasesBefore:N0} -> {result.CasesAfter:N0} ({result.CasesAfter - result.CasesBefore:+#;-#;0})");
            // Uses the same signed-change format as the Cases line, so 5,000 to 4,200 events
            // prints "(-800)".
            sb.AppendLine($"    Events: {eventsBefore:N0} -> {eventsAfter:N0} ({eventsAfter - eventsBefore:+#;-#;0})");
            sb.AppendLine($"    Block ID: {result.BlockId}");
            if (result.HasWarning)
            {
                sb.AppendLine($"    WARNING: {result.WarningMessage}");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Categorizes an error message to help Claude choose the right fix.
        /// </summary>
        private static string CategorizeError(string errorMessage)
        {
            // A null or empty message falls into ENGINE_ERROR, the one category whose guidance
            // says not to retry.
            if (string.IsNullOrEmpty(errorMessage))
                return "ENGINE_ERROR";

            // Matching is by substring on the lowercased text, and the groups are tested in order
            // with the first hit winning. "Column 'Amount' is required" therefore becomes
            // MISSING_REQUIRED_SETTING even though it also contains "column".
            var lowerError = errorMessage.ToLower();

            // Missing required setting
            if (lowerError.Contains("null") || lowerError.Contains("required") ||
                lowerError.Contains("missing") || lowerError.Contains("must be set") ||
                lowerError.Contains("not specified"))
            {
                return "MISSING_REQUIRED_SETTING";
            }

            // Invalid column name
            if (lowerError.Contains("column") || lowerError.Contains("not found") ||
                lowerError.Contains("invalid") || lowerError.Contains("does not exist") ||
                lowerError.Contains("unknown attribute"))
            {
                // Reached only when none of the missing-setting words matched. Broad words such as
                // "invalid" and "not found" send many messages here, e.g. "Column Cost not found".
                return "INVALID_COLUMN_NAME";
            }

            // Data error
            if (lowerError.Contains("no data") || lowerError.Contains("empty") ||
                lowerError.Contains("filtered") || lowerError.Contains("no cases") ||
                lowerError.Contains("no rows"))
            {
                // Only messages that mention no missing-setting or column words reach this group,
                // such as "No rows left in view".
                return "DATA_ERROR";
            }

            // Internal engine error
            return "ENGINE_ERROR";
        }

        /// <summary>
        /// Formats a calculator error with categorization and actionable guidance.
        /// </summary>
        private static string FormatCalculatorError(string calculatorType, string errorMessage, string settingsError = null)
        {
            // The category chosen here decides which FIX and RETRYABLE lines follow.
            var category = CategorizeError(errorMessage);
            var sb = new StringBuilder();

            // Example first line: "ERROR adding 'histogram': MISSING_REQUIRED_SETTING".
            sb.AppendLine($"ERROR adding '{calculatorType}': {category}");
            sb.AppendLine($"Message: {errorMessage ?? "Unknown error during block execution"}");

            // settingsError is optional and adds a line only when the caller supplies a non-empty
            // value.
            if (!string.IsNullOrEmpty(settingsError))
            {
                sb.AppendLine($"Settings Issue: {settingsError}");
            }

            // The four labels cover every value CategorizeError can return, so a guidance block is
            // always appended.
            switch (category)
            {
                case "MISSING_REQUIRED_SETTING":
                    // The guidance refers to tools by their kernel function names, e.g.
                    // get_calculator_schema below, so renaming a function means updating these
                    // strings too.
                    sb.AppendLine("FIX: Use get_calculator_schema(calculatorType) to see required settings");
                    sb.AppendLine("     Then retry with the correct settings JSON");
                    sb.AppendLine("RETRYABLE: Yes - provide the missing setting");
                    break;

                case "INVALID_COLUMN_NAME":
                    sb.AppendLine("FIX: Use get_available_columns() to find valid column names");
                    sb.AppendLine("RETRYABLE: Yes - use a valid column name");
                    break;

                case "DATA_ERROR":
                    sb.AppendLine("FIX: Data may be too filtered or missing required values");
                    sb.AppendLine("RETRYABLE: Maybe - try resetting filters first");
                    break;

                case "ENGINE_ERROR":
                    sb.AppendLine("FIX: This is an internal error - report to user");
                    // Tells the model to stop rather than cycle through other calculator types
                    // after an internal failure.
                    sb.AppendLine("RETRYABLE: No - do not try different calculator types");
                    break;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Double-checked locking: the first test avoids taking the lock once the cache is filled.
        /// The second test, inside the lock, stops a thread that waited on the lock from parsing
        /// the file again.
        /// </summary>
        private static JObject GetFilterRegistry()
        {
            if (_filterRegistry != null) return _filterRegistry;
            lock (_registryLock)
            {
                if (_filterRegistry != null) return _filterRegistry;

                // Looks first for Data/FilterRegistry.json beside the executing assembly. If the
                // directory cannot be determined, the current directory is used instead.
                var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? ".", "Data", "FilterRegistry.json");
                // The fallback path is relative, so it resolves against the process's current
                // working directory.
                if (!File.Exists(path))
                {
                    // Fallback to repo root relative path (for development)
                    path = Path.Combine("Data", "FilterRegistry.json");
                }

                if (File.Exists(path))
                {
                    var json = File.ReadAllText(path);
                    // A parse failure throws out of this method with the cache still null, so the
                    // next call tries again. AddFilterByAttribute calls this outside its try
                    // block, so such an exception reaches the kernel caller.
                    _filterRegistry = JObject.Parse(json);
                }
                else
                {
                    // When neither path exists, an empty object is cached permanently.
                    // registry["filters"] is then null, and every attribute filter call reports an
                    // unknown comparison method.
                    _filterRegistry = new JObject();
                }
            }

            return _filterRegistry;
        }
        #region Filter Functions

        /// <summary>
        /// Add a duration filter using engine filter.
        /// </summary>
        [KernelFunction("add_filter_by_duration")]
        [Description("Add a filter to keep only cases within a duration range. Updates the notebook.")]
        public async Task<string> AddFilterByDuration(
            [Description("Minimum duration in hours (0 for no minimum)")]
            double minHours = 0,
            [Description("Maximum duration in hours (-1 for no maximum)")]
            double maxHours = -1)
        {
            // Checked before anything reads ActiveCaseView, which the code treats as available
            // only once a log is loaded.
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded. Load a CSV file first.";
            }

            try
            {
                // Build the engine filter
                TimeSpan minDuration = TimeSpan.FromHours(minHours);
                // A negative maxHours means no upper bound and becomes TimeSpan.MaxValue; minHours
                // 0 with maxHours 48 gives a range of zero to two days. TimeSpan.FromHours throws
                // OverflowException for very large values, which the catch turns into an error
                // string.
                TimeSpan maxDuration = maxHours < 0
                    ? TimeSpan.MaxValue
                    : TimeSpan.FromHours(maxHours);

                // The engine filter receives both bounds as TimeSpans; the hour values are kept
                // only for the display name and settings JSON.
                var filter = new FilterCaseDuration(minDuration, maxDuration);

                // Get counts before (for calculating change)
                int casesBefore = _context.ActiveCaseView.Rows.Count;

                // Create description
                string maxStr = maxHours < 0 ? "unlimited" : FormatHours(maxHours);
                // Both bounds positive gives a range label; otherwise a positive minimum gives
                // "Duration > min". Anything else gives "Duration < max". Example: min 0 and max
                // -1 yields "Duration < unlimited".
                string displayName = minHours > 0 && maxHours > 0
                    ? $"Duration: {FormatHours(minHours)} to {maxStr}"
                    : minHours > 0
                        ? $"Duration > {FormatHours(minHours)}"
                        : $"Duration < {maxStr}";

                // Create settings for AddCalculatorSettings tracking with old parameters
                string settingsJson = JsonConvert.SerializeObject(new { MinHours = minHours, MaxHours = maxHours});

                // Add filter directly to notebook with settings
                var result = await _context.AddFilterBlockAsync(filter, displayName, settingsJson);

                // The shared formatter produces the chat text from the context's result, including
                // any warning.
                return FormatBlockAddResult(result, displayName);
            }
            catch (Exception ex)
            {
                // Exceptions become text so the model gets an explanation instead of a failed
                // function call.
                return $"Error adding duration filter: {ex.Message}";
            }
        }

        /// <summary>
        /// Add an attribute filter using engine filter.
        /// </summary>
        [KernelFunction("add_filter_by_attribute")]
        [Description("Add a filter by any attribute value. Supports: Equal, NotEqual, Contains (strings), BeginsWith/EndsWith (strings), GreaterThan/LessThan (numbers/dates), Between (numbers/dates), IsOneOf (multiple values), DayEqual/DayGreaterThan/etc (dates). Updates the notebook.")]
        public async Task<string> AddFilterByAttribute(
            [Description("The attribute/column name to filter on")]
            string attributeName,
            [Description("Comparison method: 'Equal', 'NotEqual', 'Contains', 'BeginsWith', 'EndsWith', 'GreaterThan', 'GreaterThanOrEqual', 'LessThan', 'LessThanOrEqual', 'Between', 'IsOneOf', 'DayEqual', 'DayGreaterThan', 'DayGreaterThanOrEqual', 'DayLessThan', 'DayLessThanOrEqual'")]
            string compareMethod,
            [Description("The value to compare against (for Between: lower bound)")]
            string value,
            [Description("Upper value for Between comparison")]
            string upperValue = null,
            [Description("Additional values for IsOneOf comparison (comma-separated)")]
            string additionalValues = null,
            [Description("If true, exclude matching cases instead of keeping them")]
            bool remove = false)
        {
            // Declared outside try for catch block access
            string displayName = null;
            // The settings JSON holds the raw argument strings, so unparsed values such as "12.5"
            // or a bad date are stored as typed. It is built before the log check and is what
            // AddFilterBlockAsync later receives.
            string settingsJson = null;

            // Build the settings JSON early so it's available in catch block for error recovery
            settingsJson = JsonConvert.SerializeObject(new
            {
                ColumnName = attributeName,
                MatchType = compareMethod,
                Value = value,
                UpperValue = upperValue,
                AdditionalValues = additionalValues,
                Remove = remove
            });

            // Same guard as the other filter functions, but here it runs after the settings JSON
            // was serialized.
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded. Load a CSV file first.";
            }

            // Get the filter registry for proper mapping
            var registry = GetFilterRegistry();

            // Find the filter type for this compare method
            string filterType = null;
            // The registry is expected to hold a "filters" object whose keys are filter types and
            // whose entries carry a "matchType". A missing "filters" property yields null here and
            // leads to the unknown-method error.
            var filtersObj = registry["filters"] as JObject;
            if (filtersObj != null)
            {
                foreach (var filter in filtersObj)
                {
                    // String equality is exact and case-sensitive, so "equal" does not match
                    // "Equal". The first entry whose matchType matches wins.
                    if (filter.Value["matchType"]?.ToString() == compareMethod)
                    {
                        filterType = filter.Key;
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(filterType))
            {
                // Lists every matchType in the registry as the valid options. With no "filters"
                // object the list is empty.
                return $"Error: Unknown comparison method '{compareMethod}'. Valid options: {string.Join(", ", filtersObj?.Properties().Select(p => p.Value["matchType"]) ?? Enumerable.Empty<JToken>())}";
            }

            var filterInfo = filtersObj[filterType];

            try
            {
                // Get counts before
                int casesBefore = _context.ActiveCaseView.Rows.Count;

                // Create the appropriate filter based on type
                IFilter filter = null;
                bool isTimeBasedFilter = false;

                // The switch is on the registry key, not on compareMethod, so the key names in
                // FilterRegistry.json must match these case labels. A registry entry with no label
                // here falls to the default error.
                switch (filterType)
                {
                    // Basic comparison filters
                    case "Equal":
                        // The text-based methods pass the value as a string; only the numeric and
                        // day-based cases convert it first.
                        filter = new FilterAttribute { ColumnName = attributeName, CompareMethod = CompareMethodEnum.Equal, CompareValue = value, RemoveFilter = remove };
                        displayName = $"{attributeName} = '{value}'";
                        break;

                    case "NotEqual":
                        filter = new FilterAttribute { ColumnName = attributeName, CompareMethod = CompareMethodEnum.NotEqual, CompareValue = value, RemoveFilter = remove };
                        displayName = $"{attributeName} != '{value}'";
                        break;

                    case "Contains":
                        filter = new FilterAttribute { ColumnName = attributeName, CompareMethod = CompareMethodEnum.Contains, CompareValue = value, RemoveFilter = remove };
                        displayName = $"{attributeName} contains '{value}'";
                        break;

                    case "BeginsWith":
                        filter = new FilterAttribute { ColumnName = attributeName, CompareMethod = CompareMethodEnum.BeginsWith, CompareValue = value, RemoveFilter = remove };
                        displayName = $"{attributeName} begins with '{value}'";
                        break;

                    case "EndsWith":
                        filter = new FilterAttribute { ColumnName = attributeName, CompareMethod = CompareMethodEnum.EndsWith, CompareValue = value, RemoveFilter = remove };
                        displayName = $"{attributeName} ends with '{value}'";
                        break;

                    // Numeric comparison filters - compare against the parsed decimal
                    case "GreaterThan":
                        {
                            decimal? compareValue = null;
                            // Parsing uses the current culture. If the text does not parse,
                            // compareValue is left null and the filter is still created and
                            // added.
                            if (decimal.TryParse(value, out decimal decimalVal))
                                compareValue = decimalVal;
                            // The display name shows the original text, so a value that failed to
                            // parse is still shown, e.g. "Amount > abc".
                            filter = new FilterAttribute { ColumnName = attributeName, CompareMethod = CompareMethodEnum.GreaterThan, CompareValue = compareValue, RemoveFilter = remove };
                            displayName = $"{attributeName} > {value}";
                        }
                        break;

                    case "GreaterThanOrEqual":
                        {
                            decimal? compareValue = null;
                            if (decimal.TryParse(value, out decimal decimalVal))
                                compareValue = decimalVal;
                            filter = new FilterAttribute { ColumnName = attributeName, CompareMethod = CompareMethodEnum.GreaterThanOrEqual, CompareValue = compareValue, RemoveFilter = remove };
                            displayName = $"{attributeName} >= {value}";
                        }
                        break;

                    case "LessThan":
                        {
                            decimal? compareValue = null;
                            if (decimal.TryParse(value, out decimal decimalVal))
                                compareValue = decimalVal;
                            filter = new FilterAttribute { ColumnName = attributeName, CompareMethod = CompareMethodEnum.LessThan, CompareValue = compareValue, RemoveFilter = remove };
                            displayName = $"{attributeName} < {value}";
                        }
                        break;

                    case "LessThanOrEqual":
                        {
                            decimal? compareValue = null;
                            if (decimal.TryParse(value, out decimal decimalVal))
                                compareValue = decimalVal;
                            filter = new FilterAttribute { ColumnName = attributeName, CompareMethod = CompareMethodEnum.LessThanOrEqual, CompareValue = compareValue, RemoveFilter = remove };
                            displayName = $"{attributeName} <= {value}";
                        }
                        break;

                    case "Between":
                        {
                            // Only a null upper value is rejected; an empty string passes this
                            // check and, failing to parse, leaves the upper bound null.
                            if (upperValue == null)
                                return "Error: 'Between' filter requires an upperValue parameter.";

                            decimal? attributeValue = null;
                            // Each bound is parsed on its own. A bound that fails to parse leaves
                            // that side null, while the other side still applies.
                            if (decimal.TryParse(value, out decimal lowerVal))
                                attributeValue = lowerVal;

                            decimal? value2 = null;
                            if (decimal.TryParse(upperValue, out decimal upperVal))
                                value2 = upperVal;

                            // Example: value "10" and upperValue "abc" give LowerValue 10 and
                            // UpperValue null, while the display still reads "between 10 and abc".
                            filter = new FilterAttribute { ColumnName = attributeName, CompareMethod = CompareMethodEnum.Between, LowerValue = attributeValue, UpperValue = value2, RemoveFilter = remove };
                            displayName = $"{attributeName} between {value} and {upperValue}";
                        }
                        break;

                    case "IsOneOf":
                        {
                            // The main value always comes first, followed by the comma-split,
                            // trimmed extras. Value "Open" with additionalValues "Closed, Hold"
                            // gives ["Open", "Closed", "Hold"] and the display "Status in [Open,
                            // Closed, Hold]". A value containing a comma cannot be passed as one
                            // item.
                            var valueList = new System.Collections.Generic.List<string> { value };
                            if (!string.IsNullOrEmpty(additionalValues))
                            {
                                var additional = additionalValues.Split(',').Select(v => v.Trim()).ToList();
                                valueList.AddRange(additional);
                            }
                            filter = new FilterAttribute { ColumnName = attributeName, CompareMethod = CompareMethodEnum.IsOneOf, CompareArray = valueList.ToArray(), RemoveFilter = remove };
                            displayName = $"{attributeName} in [{string.Join(", ", valueList)}]";
                        }
                        break;

                    // Date comparison filters (day-based - work on both cases and events)
                    case "GetAttributeValueDayEqual":
                        // DateTime.TryParse uses the current culture. If it fails, the raw string
                        // is passed instead, so CompareValue holds either a DateTime or a string.
                        // This label uses a different prefix from the other day-based keys, and
                        // the registry keys must match it exactly.
                        filter = new FilterAttribute { ColumnName = attributeName, CompareMethod = CompareMethodEnum.DayEqual, CompareValue = DateTime.TryParse(value, out var dayEqual) ? (object)dayEqual : value, RemoveFilter = remove };
                        displayName = $"{attributeName} day = {value}";
                        break;

                    case "CaseAttributeValueDayGreaterThan":
                        filter = new FilterAttribute { ColumnName = attributeName, CompareMethod = CompareMethodEnum.DayGreaterThan, CompareValue = DateTime.TryParse(value, out var dayGreaterThan) ? (object)dayGreaterThan : value, RemoveFilter = remove };
                        displayName = $"{attributeName} day > {value}";
                        break;

                    case "CaseAttributeValueDayGreaterThanOrEqual":
                        filter = new FilterAttribute { ColumnName = attributeName, CompareMethod = CompareMethodEnum.DayGreaterThanOrEqual, CompareValue = DateTime.TryParse(value, out var dayGreaterThanOrEqual) ? (object)dayGreaterThanOrEqual : value, RemoveFilter = remove };
                        displayName = $"{attributeName} day >= {value}";
                        break;

                    case "CaseAttributeValueDayLessThan":
                        filter = new FilterAttribute { ColumnName = attributeName, CompareMethod = CompareMethodEnum.DayLessThan, CompareValue = DateTime.TryParse(value, out var dayLessThan) ? (object)dayLessThan : value, RemoveFilter = remove };
                        displayName = $"{attributeName} day < {value}";
                        break;

                    case "CaseAttributeValueDayLessThanOrEqual":
                        filter = new FilterAttribute { ColumnName = attributeName, CompareMethod = CompareMethodEnum.DayLessThanOrEqual, CompareValue = DateTime.TryParse(value, out var dayLessThanOrEqual) ? (object)dayLessThanOrEqual : value, RemoveFilter = remove };
                        displayName = $"{attributeName} day <= {value}";
                        break;

                    // Returned from inside the try, so no block is added and the error fields on
                    // the context are left untouched.
                    default:
                        return $"Error: Unsupported filter type '{filterType}' from registry.";
                }

                // Add the filter
                var result = await _context.AddFilterBlockAsync(filter, displayName, settingsJson);

                // On success the context's result decides the text; a reported error comes back as
                // a normal "Error adding filter" line, not through the catch below.
                return FormatBlockAddResult(result, displayName);
            }
            catch (Exception ex)
            {
                // Store settings for error recovery - Claude can retry with corrected values
                var category = CategorizeError(ex.Message);
                // filterType is always resolved here because the lookup happens before the try.
                // Null upperValue and additionalValues become empty strings, and the category
                // comes from the same keyword rules used for calculators.
                var errorContext = $@"{{""filterType"":""{filterType}"",""columnName"":""{attributeName}"",""operator"":""{compareMethod}"",""value"":""{value}"",""upperValue"":""{upperValue ?? ""}"",""additionalValues"":""{additionalValues ?? ""}"",""errorCategory"":""{category}""}}";
                // These context fields record the failure for the retry tools named in the message
                // below; the block id is cleared because this error is not tied to a block.
                _context.LastBlockSettings = errorContext;
                _context.LastError = ex.Message;
                _context.LastErrorType = "FILTER_ERROR";
                _context.LastErrorBlockId = null;
                // The reply repeats the attempted settings and lists fix options so the model can
                // correct a single argument and call again.
                return $@"ERROR adding filter: {ex.Message}

Attempted settings (for retry):
{errorContext}

FIX OPTIONS:
- INVALID_COLUMN_NAME: Check column name with get_available_columns()
- INVALID_OPERATOR: Use retry_with_column(""{attributeName}"") to see valid operators
- INVALID_VALUE: Verify value format matches column type
- RETRYABLE: Use retry_with_feedback(""value"", ""corrected_value"") to retry";
            }
        }

        /// <summary>
        /// Add a filter by activity presence.
        /// </summary>
        [KernelFunction("add_filter_by_activity")]
        [Description("Add a filter to keep only cases that contain (or don't contain) a specific activity.")]
        public async Task<string> AddFilterByActivity(
            [Description("The activity name")]
            string activityName,
            [Description("Filter mode: 'must_contain' (cases with this activity) or 'must_not_contain' (cases without this activity)")]
            string mode = "must_contain")
        {
            // Same guard as the other filter functions.
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded. Load a CSV file first.";
            }

            try
            {
                // Validate activity exists
                var log = _context.Log;
                // The activity name must be in the log's ActivityNames; otherwise the call returns
                // early and points the model to get_activities.
                if (log.ActivityNames == null || !log.ActivityNames.Contains(activityName))
                {
                    return $"Error: Activity '{activityName}' not found. Use get_activities() to see available activities.";
                }

                // Get counts before
                int casesBefore = _context.ActiveCaseView.Rows.Count;

                // Create the appropriate filter
                IFilter filter;
                string displayName;

                // Only "must_not_contain", in any letter case, selects the exclusion filter. Every
                // other mode, including a misspelling, keeps cases with the activity, and a null
                // mode throws inside the try and is returned as an error.
                if (mode.ToLower() == "must_not_contain")
                {
                    // Filter cases WITHOUT this activity
                    filter = new FilterActivityNotPresent(activityName);
                    displayName = $"Without activity: '{activityName}'";
                }
                else
                {
                    // Filter cases WITH this activity (at least once)
                    filter = new FilterActivityMoreThan(activityName, 0, true);
                    displayName = $"With activity: '{activityName}'";
                }

                // Create settings for tracking
                string settingsJson = JsonConvert.SerializeObject(new { ActivityName = activityName, Mode = mode });

                // Add filter directly to notebook with settings
                var result = await _context.AddFilterBlockAsync(filter, displayName, settingsJson);

                // Both branches share this formatter, so the reply differs only in the display
                // name.
                return FormatBlockAddResult(result, displayName);
            }
            catch (Exception ex)
            {
                return $"Error adding activity filter: {ex.Message}";
            }
        }

        /// <summary>
        /// Add a date filter using engine filter.
        /// </summary>
        [KernelFunction("add_filter_by_date_range")]
        [Description("Add a filter to keep only cases within a specific date range.")]
        public async Task<string> AddFilterByDateRange(
            [Description("Start date in format YYYY-MM-DD")]
            string startDate,
            [Description("End date in format YYYY-MM-DD")]
            string endDate,
            [Description("Filter type: 'started', 'completed', 'contained', or 'intersecting'")]
            string filterType = "started")
        {
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded. Load a CSV file first.";
            }

            try
            {
                // Parse dates
                if (!DateTime.TryParse(startDate, out DateTime startDt))
                {
                    // Parsing accepts any form DateTime.TryParse understands in the current
                    // culture; YYYY-MM-DD is only suggested by the message.
                    return $"Error: Invalid start date format '{startDate}'. Use YYYY-MM-DD format.";
                }
                if (!DateTime.TryParse(endDate, out DateTime endDt))
                {
                    return $"Error: Invalid end date format '{endDate}'. Use YYYY-MM-DD format.";
                }

                // Determine filter type - values match ETimeFilterType enum:
                // Contained=1, Active=2, Started=3, Completed=4
                ETimeFilterType timeFilter;
                // Letter case is ignored, and "intersecting" and "active" map to the same Active
                // type. A null filterType throws and ends in the catch.
                switch (filterType.ToLower())
                {
                    case "started":
                        timeFilter = ETimeFilterType.Started;
                        break;
                    case "completed":
                        timeFilter = ETimeFilterType.Completed;
                        break;
                    case "contained":
                        timeFilter = ETimeFilterType.Contained;
                        break;
                    case "intersecting":
                    case "active":
                        timeFilter = ETimeFilterType.Active;
                        break;
                    default:
                        return $"Error: Invalid filter type '{filterType}'. Use: started, completed, contained, or intersecting";
                }

                // Create date filter using object initialization
                var filter = new FilterDate
                {
                    StartDateSelection = new DateSelection { Time = startDt },
                    EndDateSelection = new DateSelection { Time = endDt },
                    FilterType = timeFilter
                };

                // Get counts before
                int casesBefore = _context.ActiveCaseView.Rows.Count;

                // The display name uses the filterType and date strings as typed, so
                // "Intersecting" appears with a capital letter if given that way.
                string displayName = $"Date {filterType}: {startDate} to {endDate}";

                // The settings keep the original date strings and filter type, not the parsed
                // values or the enum.
                string settingsJson = JsonConvert.SerializeObject(new
                {
                    StartDate = startDate,
                    EndDate = endDate,
                    FilterType = filterType
                });

                // Add filter directly to notebook with settings
                var result = await _context.AddFilterBlockAsync(filter, displayName, settingsJson);

                return FormatBlockAddResult(result, displayName);
            }
            catch (Exception ex)
            {
                return $"Error adding date filter: {ex.Message}";
            }
        }

        /// <summary>
        /// Add a rework filter using engine filter.
        /// </summary>
        [KernelFunction("add_filter_by_rework")]
        [Description("Add a filter to keep only cases with or without repeated activities (rework).")]
        public async Task<string> AddFilterByRework(
            [Description("Filter mode: 'with_rework' (cases that have repeated activities) or 'without_rework' (cases with no repetitions)")]
            string mode = "with_rework")
        {
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded. Load a CSV file first.";
            }

            try
            {
                // Get counts before
                int casesBefore = _context.ActiveCaseView.Rows.Count;

                // Determine filter mode
                bool hasRework = mode.ToLower() == "with_rework";

                // Use SimpleReworkFilter to avoid the ReworkCaseDetailRetriever dependency
                var filter = new SimpleReworkFilter(hasRework);

                // hasRework is true only for "with_rework" in any letter case. Every other mode
                // string, including typos, selects the cases-without-rework filter.
                string displayName = hasRework ? "Cases with rework" : "Cases without rework";

                string settingsJson = JsonConvert.SerializeObject(new { Mode = mode });

                // Add filter directly to notebook with settings
                var result = await _context.AddFilterBlockAsync(filter, displayName, settingsJson);

                // The reply text is built by the same shared formatter as the other filter
                // functions.
                return FormatBlockAddResult(result, displayName);
            }
            catch (Exception ex)
            {
                // A null mode fails at ToLower above and is returned through this message.
                return $"Error adding rework filter: {ex.Message}";
            }
        }
        #endregion
        #region Calculator Functions

        /// <summary>
        /// Add a calculator block to the notebook.
        /// </summary>
        [KernelFunction("add_calculator")]
        [Description("Add a calculator block to analyze the current filtered view.")]
        public async Task<string> AddCalculator(
            [Description("Calculator type: 'bottlenecks', 'rework', 'variants', 'duration', 'frequency'")]
            string calculatorType)
        {
            // This is the method's only await. It adds no block and, after the log check, always
            // returns the same guidance text.
            await Task.Delay(1);

            // Without a loaded log, the error is returned in place of the guidance text.
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded. Load a CSV file first.";
            }

            // Engine calculators are complex and depend on the current filtered view
            // Natural language: 'Add calculator {type}'

            return $"Note: To add calculators, use the natural language command 'Add calculator {calculatorType}' through the notebook execution engine.\n\n" +
                   $"Calculators analyze the current filtered view and include results in the generated notebook.";
        }

        /// <summary>
        /// List all available calculator types.
        /// </summary>
        [KernelFunction("list_calculator_types")]
        [Description("List all available calculator types that can be added with add_calculator_block.")]
        public string ListCalculatorTypes()
        {
            // Builds a fixed, grouped list of calculator type names, each with its description.
            var sb = new StringBuilder();
            sb.AppendLine("=== AVAILABLE CALCULATOR TYPES ===");
            sb.AppendLine();

            // Group by category
            var categories = new Dictionary<string, List<string>>
            {
                ["Duration Analysis"] = new List<string> { "case_duration", "time_between_activities", "time_to_activity", "pair_performance", "concurrent_activities" },
                ["Frequency Analysis"] = new List<string> { "start_activities", "end_activities", "activity_frequency", "variant_frequency", "case_frequency_by_column", "event_frequency_by_column", "histogram" },
                ["Single Values"] = new List<string> { "case_count", "event_count", "sum", "sum_for_activity", "average", "min", "max", "median" },
                ["Quality & Analysis"] = new List<string> { "rework", "dataset_info", "timestamp_quality", "pivot", "process_map" }
            };

            // A type named in these groups is printed only if CalculatorTypeMap also holds it.
            // Names without a map entry are skipped silently, and the category heading is still
            // printed.
            foreach (var category in categories)
            {
                sb.AppendLine($"{category.Key}:");
                foreach (var ct in category.Value)
                {
                    if (CalculatorTypeMap.TryGetValue(ct, out var info))
                    {
                        sb.AppendLine($"  - {ct}: {info.Description}");
                    }
                }
                sb.AppendLine();
            }

            // The usage lines point to add_calculator_block with optional settings JSON and title,
            // not to add_calculator above.
            sb.AppendLine("Use: add_calculator_block(calculatorType, settingsJson?, title?)");
            sb.AppendLine("Example: add_calculator_block('histogram', '{\"ColumnName\":\"Amount\"}', 'Amount Distribution')");

            return sb.ToString();
        }

        /// <summary>
        /// Get the required/optional settings for a specific calculator type.
        /// </summary>
        [KernelFunction("get_calculator_schema")]
        [Description("Get the required and optional settings for a calculator type. Call this BEFORE add_calculator_block when you get a MISSING_REQUIRED_SETTING error, to understand what settings are needed.")]
        public string GetCalculatorSchema(
            [Description("Calculator type (e.g., 'histogram', 'case_duration', 'time_between_activities')")]
            string calculatorType)
        {
            // The type must be an exact key of CalculatorTypeMap. Otherwise every key is listed in
            // sorted order so the model can pick a valid one.
            if (!CalculatorTypeMap.TryGetValue(calculatorType, out var info))
            {
                var availableTypes = string.Join(", ", CalculatorTypeMap.Keys.OrderBy(k => k));
                return $"Unknown calculator type: '{calculatorType}'.\nAvailable types: {availableTypes}";
            }

            // Get schema from known settings
            var schema = GetKnownCalculatorSchema(calculatorType);

            // Combines the map entry's engine class and description with the fixed schema text for
            // the type.
            return $@"Calculator: {calculatorType} ({info.EngineClass})
Description: {info.Description}

{schema}";
        }

        /// <summary>
        /// Get known settings schema for common calculators.
        /// </summary>
        private static string GetKnownCalculatorSchema(string calculatorType)
        {
            // Common settings schemas for known calculators
            switch (calculatorType)
            {
                // Labels match exact type strings. GetCalculatorSchema calls this only after a
                // CalculatorTypeMap hit, so a label here is returned only for types the map also
                // holds.
                case "histogram":
                    return @"REQUIRED SETTINGS:
- ColumnName (string): Numeric column to analyze
  Examples: ~calc~CaseDuration, Amount, Cost
  Use get_available_columns() to find numeric columns

OPTIONAL SETTINGS:
- NumberOfBins (int): Number of histogram bins. Default: 16

EXAMPLE:
add_calculator_block(""histogram"", '{""ColumnName"":""~calc~CaseDuration""}')
add_calculator_block(""histogram"", '{""ColumnName"":""~calc~CaseDuration"",""NumberOfBins"":20}')";

                case "time_between_activities":
                    return @"REQUIRED SETTINGS:
- FromActivity (string): Start activity name
- ToActivity (string): End activity name
  Use get_available_activities() to find valid activity names

OPTIONAL SETTINGS: None

EXAMPLE:
add_calculator_block(""time_between_activities"", '{""FromActivity"":""Start"",""ToActivity"":""End""}')";

                case "time_to_activity":
                    return @"REQUIRED SETTINGS:
- ActivityName (string): Target activity name
  Use get_available_activities() to find valid activity names

OPTIONAL SETTINGS: None

EXAMPLE:
add_calculator_block(""time_to_activity"", '{""ActivityName"":""Approval""}')";

                // sum_for_activity shares the plain sum text, which names only ColumnName.
                case "sum_for_activity":
                case "sum":
                    return @"REQUIRED SETTINGS:
- ColumnName (string): Numeric column to sum
  Use get_available_columns() to find numeric columns

OPTIONAL SETTINGS: None

EXAMPLE:
add_calculator_block(""sum"", '{""ColumnName"":""Amount""}')";

                case "min":
                case "max":
                case "average":
                case "median":
                    return @"REQUIRED SETTINGS:
- ColumnName (string): Numeric column to analyze
  Use get_available_columns() to find numeric columns

OPTIONAL SETTINGS: None

EXAMPLE:
add_calculator_block(""average"", '{""ColumnName"":""Cost""}')";

                // pivot_one and pivot return the same schema text.
                case "pivot_one":
                case "pivot":
                    return @"REQUIRED SETTINGS:
- ColumnName (string): Column to pivot on
  Use get_available_columns() to find columns

OPTIONAL SETTINGS:
- AggregationType (string): How to aggregate (Count, Sum, Average). Default: Count

EXAMPLE:
add_calculator_block(""pivot"", '{""ColumnName"":""Department""}')";

                case "case_frequency_by_column":
                case "event_frequency_by_column":
                    return @"REQUIRED SETTINGS:
- ColumnName (string): Column to group by
  Use get_available_columns() to find columns

OPTIONAL SETTINGS: None

EXAMPLE:
add_calculator_block(""case_frequency_by_column"", '{""ColumnName"":""Region""}')";

                case "pair_performance":
                    return @"REQUIRED SETTINGS:
- FromActivity (string): Start activity name
- ToActivity (string): End activity name
  Use get_available_activities() to find valid activity names

OPTIONAL SETTINGS: None

EXAMPLE:
add_calculator_block(""pair_performance"", '{""FromActivity"":""Receive"",""ToActivity"":""Ship""}')";

                // Every type in this group gets the same text with its own name inserted into the
                // example call.
                case "data_info":
                case "start_activities":
                case "rework":
                case "trend":
                case "case_duration":
                case "activity_info":
                case "date_outliers":
                case "events_by_day":
                case "case_count":
                case "event_count":
                case "process_map":
                case "utilization":
                case "end_activities":
                case "activity_frequency":
                case "performance_matrix":
                case "variant_frequency":
                case "timestamp_quality":
                case "dataset_info":
                case "concurrent_activities":
                case "variant_performance":
                case "resource_allocation":
                case "main_duration_pairs":
                case "attribute_statistics":
                case "duplicate_cases":
                case "events_by_month":
                case "rate":
                    // In this interpolated verbatim string, doubled quotes become literal quotes,
                    // so "rework" yields add_calculator_block("rework").
                    return $@"NO REQUIRED SETTINGS
This calculator works without any settings.
Just call: add_calculator_block(""{calculatorType}"")";

                // Reached by map types with no entry above; the text suggests trying the
                // calculator without settings.
                default:
                    return @"Schema not available for this calculator type.
Try adding without settings first, or use list_calculator_types() to see available calculators.";
            }
        }
        #endregion
    }
}
