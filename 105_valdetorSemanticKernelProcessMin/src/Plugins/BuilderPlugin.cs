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
using valdetor.SemanticKernel.ProcessMining.Execution;
using valdetor.SemanticKernel.ProcessMining.Filters;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute.Time;
using valdetor.Engine.FilterAndCalculator.Filter.Time;
using valdetor.Engine.FilterAndCalculator.Filter.Activity;
using valdetor.Engine.FilterAndCalculator.Filter.Case;
using valdetor.Engine.FilterAndCalculator.Filter.Date;
using valdetor.Engine.FilterAndCalculator.Filter.Duration;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Filter;
using valdetor.Engine.Blocks.Calculator;
using valdetor.Engine.Blocks.Calculator.Duration;
using valdetor.Engine.Blocks.Calculator.Frequency;
using valdetor.Engine.Blocks.Calculator.SingleValue;
using CalculatorRework = valdetor.Engine.Blocks.Calculator.Rework.Rework;
using CalculatorDatasetInformation = valdetor.Engine.Blocks.Calculator.Information.DatasetInformation;
using CalculatorTimestampQuality = valdetor.Engine.Blocks.Calculator.Information.TimestampQuality;
using CalculatorConcurrentActivities = valdetor.Engine.Blocks.Calculator.Duration.ConcurrentActivities;
using CalculatorPivot = valdetor.Engine.Blocks.Calculator.Pivot.Pivot;
using CalculatorPivotOne = valdetor.Engine.Blocks.Calculator.Pivot.PivotOne;
using CalculatorVariantPerformance = valdetor.Engine.Blocks.Calculator.Performance.VariantPerformance;
using CalculatorResourceAllocation = valdetor.Engine.Blocks.Calculator.Performance.ResourceAllocation;
using CalculatorUtilization = valdetor.Engine.Blocks.Calculator.Performance.Utilization;
using CalculatorPerformanceMatrix = valdetor.Engine.Blocks.Calculator.Performance.PerformanceMatrix;
using CalculatorAttributeStatistics = valdetor.Engine.Blocks.Calculator.Statistics.AttributeStatistics;
using CalculatorTrend = valdetor.Engine.Blocks.Calculator.Statistics.Trend;
using CalculatorDuplicateCases = valdetor.Engine.Blocks.Calculator.Quality.DuplicateCases;
using CalculatorDateOutliers = valdetor.Engine.Blocks.Calculator.Quality.DateOutliers;
using CalculatorProcessMap = valdetor.Engine.Blocks.Calculator.Map.ProcessMap;
using valdetor.Engine.Blocks.Calculator.Frequency.ActivityInformation;
using valdetor.Engine.Blocks.Calculator.Frequency.EventsByDate;
using Microsoft.Extensions.Logging;

namespace valdetor.SemanticKernel.ProcessMining.Plugins
{
    /// <summary>
    /// Builder plugin - notebook construction and block management.
    /// These functions directly modify the notebook by adding validated blocks.
    /// </summary>
    public partial class BuilderPlugin
    {
        private readonly IProcessMiningContext _context;

        /// <summary>
        /// Shared by every BuilderPlugin instance. Once set, it is never reloaded, so edits to the
        /// registry file are only seen after a restart.
        /// </summary>
        private static JObject _filterRegistry;

        /// <summary>
        /// Create a new BuilderPlugin.
        /// </summary>
        /// <param name="context">The process mining context</param>
        public BuilderPlugin(IProcessMiningContext context)
        {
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
            // On error, no counts or block id are printed. When the engine gave no text, a generic
            // message is used instead.
            if (result.HasError)
            {
                return $"Error adding {blockType.ToLower()}: {result.ErrorMessage ?? "Unknown error during block execution"}";
            }

            var sb = new StringBuilder();
            sb.AppendLine($"[+] {blockType} added: {displayName}");
            // The "+#;-#;0" format gives an explicit sign on the change. For example, 1,200 -> 950
            // prints "-250", 950 -> 1,200 prints "+250", and no change prints "0" instead of an
            // empty string.
            sb.AppendLine($"    Cases: {result.CasesBefore:N0} -> {result.CasesAfter:N0} ({result.CasesAfter - result.CasesBefore:+#;-#;0})");
            sb.AppendLine($"    Block ID: {result.BlockId}");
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
            if (result.HasError)
            {
                return $"Error adding filter: {result.ErrorMessage ?? "Unknown error during block execution"}";
            }

            var sb = new StringBuilder();
            sb.AppendLine($"[+] Filter added: {displayName}");
            sb.AppendLine($"    Cases: {result.CasesBefore:N0} -> {result.CasesAfter:N0} ({result.CasesAfter - result.CasesBefore:+#;-#;0})");
            // Event counts are passed in by the caller because BlockAddResult carries only case
            // counts. Both values must be taken around the same block add for the difference to be
            // meaningful.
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
            // The order of these checks decides the category when a message matches several
            // groups. For example, "column Amount is null" becomes MISSING_REQUIRED_SETTING, not
            // INVALID_COLUMN_NAME, because the missing-setting test runs first. Null or empty
            // messages count as engine errors.
            if (string.IsNullOrEmpty(errorMessage))
                return "ENGINE_ERROR";

            // Matching is substring-based on the lower-cased text, so any message containing
            // "invalid" or "not found" anywhere falls into INVALID_COLUMN_NAME. Reordering or
            // adding keywords changes the FIX and RETRYABLE advice the caller receives.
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
                return "INVALID_COLUMN_NAME";
            }

            // Data error
            if (lowerError.Contains("no data") || lowerError.Contains("empty") ||
                lowerError.Contains("filtered") || lowerError.Contains("no cases") ||
                lowerError.Contains("no rows"))
            {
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
            // The category returned here must equal one of the switch labels below. An unmatched
            // category would print no FIX or RETRYABLE lines.
            var category = CategorizeError(errorMessage);
            var sb = new StringBuilder();

            sb.AppendLine($"ERROR adding '{calculatorType}': {category}");
            sb.AppendLine($"Message: {errorMessage ?? "Unknown error during block execution"}");

            if (!string.IsNullOrEmpty(settingsError))
            {
                sb.AppendLine($"Settings Issue: {settingsError}");
            }

            switch (category)
            {
                case "MISSING_REQUIRED_SETTING":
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
                    sb.AppendLine("RETRYABLE: No - do not try different calculator types");
                    break;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Lazily loads the registry once per process with double-checked locking. The unlocked
        /// read returns the cached object without taking the lock after the first load, and the
        /// second check inside the lock stops two threads from both parsing the file.
        /// </summary>
        private static JObject GetFilterRegistry()
        {
            if (_filterRegistry != null) return _filterRegistry;
            lock (_registryLock)
            {
                if (_filterRegistry != null) return _filterRegistry;

                var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? ".", "Data", "FilterRegistry.json");
                // The first candidate is the Data folder beside the executing assembly. If the
                // assembly location has no directory, "." is used instead.
                if (!File.Exists(path))
                {
                    // Fallback to repo root relative path (for development)
                    path = Path.Combine("Data", "FilterRegistry.json");
                }

                if (File.Exists(path))
                {
                    var json = File.ReadAllText(path);
                    _filterRegistry = JObject.Parse(json);
                }
                else
                {
                    // A missing file yields an empty object rather than an exception. Every
                    // "filters" or "calculators" lookup then returns null, so every attribute
                    // filter is reported as an unknown comparison method, and the calculator
                    // registry check is skipped.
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
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded. Load a CSV file first.";
            }

            try
            {
                // Build the engine filter
                TimeSpan minDuration = TimeSpan.FromHours(minHours);
                // Any negative maxHours means no upper bound and maps to TimeSpan.MaxValue. Very
                // large hour values make TimeSpan.FromHours throw, which the catch below turns
                // into an error string.
                TimeSpan maxDuration = maxHours < 0
                    ? TimeSpan.MaxValue
                    : TimeSpan.FromHours(maxHours);

                var filter = new FilterCaseDuration(minDuration, maxDuration);

                // Get counts before (for calculating change)
                int casesBefore = _context.ActiveCaseView.Rows.Count;

                // Create description
                string maxStr = maxHours < 0 ? "unlimited" : FormatHours(maxHours);
                // Examples: min 2, max 10 gives "Duration: 2h to 10h" (via FormatHours). Min 2,
                // max -1 gives "Duration > 2h". Min 0, max 5 gives "Duration < 5h". Min 0, max -1
                // gives "Duration < unlimited". A zero max with a positive min falls into the
                // "Duration >" form.
                string displayName = minHours > 0 && maxHours > 0
                    ? $"Duration: {FormatHours(minHours)} to {maxStr}"
                    : minHours > 0
                        ? $"Duration > {FormatHours(minHours)}"
                        : $"Duration < {maxStr}";

                // Create settings for AddCalculatorSettings tracking with old parameters
                string settingsJson = JsonConvert.SerializeObject(new { MinHours = minHours, MaxHours = maxHours});

                // Add filter directly to notebook with settings
                var result = await _context.AddFilterBlockAsync(filter, displayName, settingsJson);

                return FormatBlockAddResult(result, displayName);
            }
            catch (Exception ex)
            {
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

            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded. Load a CSV file first.";
            }

            // Get the filter registry for proper mapping
            var registry = GetFilterRegistry();

            // Find the filter type for this compare method
            string filterType = null;
            // The comparison name is matched case-sensitively against each registry entry's
            // "matchType". The first match wins, and its registry key, not compareMethod, selects
            // the switch case below.
            var filtersObj = registry["filters"] as JObject;
            if (filtersObj != null)
            {
                foreach (var filter in filtersObj)
                {
                    if (filter.Value["matchType"]?.ToString() == compareMethod)
                    {
                        filterType = filter.Key;
                        break;
                    }
                }
            }

            // Reached when the registry has no "filters" section, no entry has this matchType, or
            // the file was missing. The message lists every matchType the registry offers.
            if (string.IsNullOrEmpty(filterType))
            {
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

                // Switch labels must equal registry keys exactly. A registry key without a case
                // here falls to the default and is reported as unsupported, even though the
                // registry accepted the method.
                switch (filterType)
                {
                    // Basic comparison filters
                    case "Equal":
                        filter = FilterAttribute.CreateEqual(attributeName, value, remove);
                        displayName = $"{attributeName} = '{value}'";
                        break;

                    case "NotEqual":
                        filter = FilterAttribute.CreateNotEqual(attributeName, value, remove);
                        displayName = $"{attributeName} != '{value}'";
                        break;

                    case "Contains":
                        filter = FilterAttribute.CreateContains(attributeName, value, remove);
                        displayName = $"{attributeName} contains '{value}'";
                        break;

                    case "BeginsWith":
                        filter = FilterAttribute.CreateBeginsWith(attributeName, value, remove);
                        displayName = $"{attributeName} begins with '{value}'";
                        break;

                    case "EndsWith":
                        filter = FilterAttribute.CreateEndsWith(attributeName, value, remove);
                        displayName = $"{attributeName} ends with '{value}'";
                        break;

                    // Numeric comparison filters - use AttributeTypeValue<decimal?>
                    case "GreaterThan":
                        {
                            var compareValue = new valdetor.Engine.FilterAndCalculator.Filter.AttributeValue.AttributeTypeValue<decimal?>();
                            // Parsing uses the current culture. If the text does not parse,
                            // DefaultObject is left unset and the filter is still created and
                            // added.
                            if (decimal.TryParse(value, out decimal decimalVal))
                                compareValue.DefaultObject = decimalVal;
                            filter = valdetor.Engine.FilterAndCalculator.Filter.AttributeValue.Number.CaseAttributeValueFilterGreaterThan.Create(attributeName, compareValue, remove);
                            displayName = $"{attributeName} > {value}";
                        }
                        break;

                    case "GreaterThanOrEqual":
                        {
                            var compareValue = new valdetor.Engine.FilterAndCalculator.Filter.AttributeValue.AttributeTypeValue<decimal?>();
                            if (decimal.TryParse(value, out decimal decimalVal))
                                compareValue.DefaultObject = decimalVal;
                            filter = valdetor.Engine.FilterAndCalculator.Filter.AttributeValue.Number.CaseAttributeValueFilterGreaterThanOrEqual.Create(attributeName, compareValue, remove);
                            displayName = $"{attributeName} >= {value}";
                        }
                        break;

                    case "LessThan":
                        {
                            var compareValue = new valdetor.Engine.FilterAndCalculator.Filter.AttributeValue.AttributeTypeValue<decimal?>();
                            if (decimal.TryParse(value, out decimal decimalVal))
                                compareValue.DefaultObject = decimalVal;
                            filter = valdetor.Engine.FilterAndCalculator.Filter.AttributeValue.Number.CaseAttributeValueFilterLessThan.Create(attributeName, compareValue, remove);
                            displayName = $"{attributeName} < {value}";
                        }
                        break;

                    case "LessThanOrEqual":
                        {
                            var compareValue = new valdetor.Engine.FilterAndCalculator.Filter.AttributeValue.AttributeTypeValue<decimal?>();
                            if (decimal.TryParse(value, out decimal decimalVal))
                                compareValue.DefaultObject = decimalVal;
                            filter = valdetor.Engine.FilterAndCalculator.Filter.AttributeValue.Number.CaseAttributeValueFilterLessThanOrEqual.Create(attributeName, compareValue, remove);
                            displayName = $"{attributeName} <= {value}";
                        }
                        break;

                    case "Between":
                        {
                            // Between is rejected up front without an upper bound. A null
                            // upperValue never reaches the engine.
                            if (upperValue == null)
                                return "Error: 'Between' filter requires an upperValue parameter.";

                            var attributeValue = new valdetor.Engine.FilterAndCalculator.Filter.AttributeValue.AttributeTypeValue<decimal>();
                            // Each bound is parsed on its own. A bound that fails to parse leaves
                            // that side's DefaultObject unset, while the other side still applies.
                            if (decimal.TryParse(value, out decimal lowerVal))
                                attributeValue.DefaultObject = lowerVal;

                            var value2 = new valdetor.Engine.FilterAndCalculator.Filter.AttributeValue.AttributeTypeValue<decimal>();
                            if (decimal.TryParse(upperValue, out decimal upperVal))
                                value2.DefaultObject = upperVal;

                            filter = valdetor.Engine.FilterAndCalculator.Filter.AttributeValue.Number.FilterAttributeValueBetween.Create(attributeName, attributeValue, value2, remove);
                            displayName = $"{attributeName} between {value} and {upperValue}";
                        }
                        break;

                    case "IsOneOf":
                        {
                            // The primary value always comes first. The extra values are split on
                            // commas and trimmed, so "A, B ,C" adds "A","B","C". An input like
                            // "A,,B" also adds an empty entry.
                            var valueList = new System.Collections.Generic.List<string> { value };
                            if (!string.IsNullOrEmpty(additionalValues))
                            {
                                var additional = additionalValues.Split(',').Select(v => v.Trim()).ToList();
                                valueList.AddRange(additional);
                            }
                            filter = FilterAttribute.CreateIsOneOf(attributeName, valueList, remove);
                            // Example display name: value "Open", additional "Closed, Hold" gives
                            // "Status in [Open, Closed, Hold]".
                            displayName = $"{attributeName} in [{string.Join(", ", valueList)}]";
                        }
                        break;

                    // Date comparison filters (day-based - work on both cases and events)
                    case "GetAttributeValueDayEqual":
                        filter = valdetor.Engine.FilterAndCalculator.Filter.Attribute.Time.FilterAttributeValueDayEqual.Create(attributeName, value, remove);
                        displayName = $"{attributeName} day = {value}";
                        break;

                    case "CaseAttributeValueDayGreaterThan":
                        filter = valdetor.Engine.FilterAndCalculator.Filter.Attribute.Time.FilterAttributeValueDayGreaterThan.Create(attributeName, value, remove);
                        displayName = $"{attributeName} day > {value}";
                        break;

                    case "CaseAttributeValueDayGreaterThanOrEqual":
                        filter = valdetor.Engine.FilterAndCalculator.Filter.Attribute.Time.FilterAttributeValueDayGreaterThanOrEqual.Create(attributeName, value, remove);
                        displayName = $"{attributeName} day >= {value}";
                        break;

                    case "CaseAttributeValueDayLessThan":
                        filter = valdetor.Engine.FilterAndCalculator.Filter.Attribute.Time.FilterAttributeValueDayLessThan.Create(attributeName, value, remove);
                        displayName = $"{attributeName} day < {value}";
                        break;

                    case "CaseAttributeValueDayLessThanOrEqual":
                        filter = valdetor.Engine.FilterAndCalculator.Filter.Attribute.Time.FilterAttributeValueDayLessThanOrEqual.Create(attributeName, value, remove);
                        displayName = $"{attributeName} day <= {value}";
                        break;

                    default:
                        return $"Error: Unsupported filter type '{filterType}' from registry.";
                }

                // Add the filter (with isTimeBasedFilter flag if this is an event-level filter)
                var result = await _context.AddFilterBlockAsync(filter, displayName, settingsJson, isTimeBasedFilter);

                return FormatBlockAddResult(result, displayName);
            }
            catch (Exception ex)
            {
                // Store settings for error recovery - Claude can retry with corrected values
                var category = CategorizeError(ex.Message);
                // The JSON text is built by interpolation, with null upperValue and
                // additionalValues written as empty strings.
                var errorContext = $@"{{""filterType"":""{filterType}"",""columnName"":""{attributeName}"",""operator"":""{compareMethod}"",""value"":""{value}"",""upperValue"":""{upperValue ?? ""}"",""additionalValues"":""{additionalValues ?? ""}"",""errorCategory"":""{category}""}}";
                _context.LastBlockSettings = errorContext;
                _context.LastError = ex.Message;
                _context.LastErrorType = "FILTER_ERROR";
                _context.LastErrorBlockId = null;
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
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded. Load a CSV file first.";
            }

            try
            {
                // Validate activity exists
                var log = _context.Log;
                // The name must already exist in the loaded log. A null ActivityNames list also
                // rejects every name, before any filter is built.
                if (log.ActivityNames == null || !log.ActivityNames.Contains(activityName))
                {
                    return $"Error: Activity '{activityName}' not found. Use get_activities() to see available activities.";
                }

                // Get counts before
                int casesBefore = _context.ActiveCaseView.Rows.Count;

                // Create the appropriate filter
                IFilter filter;
                string displayName;

                // Only "must_not_contain", compared case-insensitively, selects exclusion. Any
                // other mode text, including misspellings, keeps cases that contain the activity.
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
                    return $"Error: Invalid start date format '{startDate}'. Use YYYY-MM-DD format.";
                }
                if (!DateTime.TryParse(endDate, out DateTime endDt))
                {
                    return $"Error: Invalid end date format '{endDate}'. Use YYYY-MM-DD format.";
                }

                // Determine filter type - values match ETimeFilterType enum:
                // Contained=1, Active=2, Started=3, Completed=4
                ETimeFilterType timeFilter;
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
                    // "intersecting" and "active" are aliases for the same engine mode.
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

                // The label uses the caller's original text, not the parsed dates, so it matches
                // what was asked for.
                string displayName = $"Date {filterType}: {startDate} to {endDate}";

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

                string displayName = hasRework ? "Cases with rework" : "Cases without rework";

                string settingsJson = JsonConvert.SerializeObject(new { Mode = mode });

                // Add filter directly to notebook with settings
                var result = await _context.AddFilterBlockAsync(filter, displayName, settingsJson);

                return FormatBlockAddResult(result, displayName);
            }
            catch (Exception ex)
            {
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
            // This tool never adds a block. It only returns guidance text, and the delay keeps the
            // method asynchronous.
            await Task.Delay(1);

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
        /// Add any calculator block to the notebook by type.
        /// This is the preferred way to add calculators programmatically.
        /// </summary>
        [KernelFunction("add_calculator_block")]
        [Description("Add any calculator block to the notebook by specifying the calculator type. Duration: case_duration, time_between_activities, time_to_activity, pair_performance, concurrent_activities, main_duration_pairs. Frequency: start_activities, end_activities, activity_frequency, activity_info, variant_frequency, case_frequency_by_column, event_frequency_by_column, histogram, events_by_day, events_by_month. Single Value: case_count, event_count, sum, sum_for_activity, average, min, max, median. Analysis: rework, dataset_info, timestamp_quality, pivot, pivot_one, process_map. Performance: variant_performance, resource_allocation, utilization, performance_matrix. Statistics: attribute_statistics, trend. Quality: duplicate_cases, date_outliers, data_info. Other: rate")]

        public async Task<string> AddCalculatorBlock(
            [Description("Calculator type (e.g., 'case_duration', 'start_activities', 'histogram', 'rework')")]
            string calculatorType,
            [Description("Optional settings as JSON string (e.g., '{\"ColumnName\":\"Amount\"}' for histogram)")]
            string settingsJson = null,
            [Description("Optional custom title for the block")]
            string title = null)
        {
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded. Load a CSV file first.";
            }

            // Check if calculator type is known in registry
            var registry = GetFilterRegistry();
            var calculatorsObj = registry["calculators"] as JObject;

            // When the registry has a calculators section and the type is not listed, this returns
            // early and nothing is added. When the section is absent, every type goes straight to
            // the class mapping.
            if (calculatorsObj != null && calculatorsObj[calculatorType] == null)
            {
                // Unknown calculator - provide helpful message
                var availableTypes = calculatorsObj.Properties().Select(p => p.Name).Take(10);
                return $@"Warning: Calculator type '{calculatorType}' is not in the registry.
Available types include: {string.Join(", ", availableTypes)}

You can still try to add it - the engine will attempt to create it dynamically.
For best results, use one of the registered calculator types.";
            }

            // Map calculator type to engine class (extended for all registered types)
            var calculatorClass = GetEngineCalculatorClass(calculatorType);

            // A null class means GetEngineCalculatorClass has no mapping for this name. The
            // registry check above does not guarantee a mapping exists.
            if (calculatorClass == null)
            {
                return $"Error: Unknown calculator type '{calculatorType}'. Use a valid type from the Calculator Types list.";
            }

            try
            {

                // Get counts before
                var activeDataView = _context.ActiveDataView;
                var casesBefore = activeDataView.CaseView.Rows.Count;

                // Create the calculator instance and name it
                var instance = Activator.CreateInstance(calculatorClass);
                var instanceName = $"AIAssistant: Added {calculatorType} calculator";
                var namedInstance = instance as valdetor.Engine.FilterAndCalculator.NamedWork;
                // The default name is only applied to NamedWork types. The duration-pair cases
                // below replace it with a settings-specific name.
                if (namedInstance != null)
                {
                    namedInstance.Name = instanceName;
                }

                ICalculator calculator;
                string displayName = title ?? $"{calculatorType}";

                // Create calculator based on type - set ActiveLog and ActiveDataView directly
                // (SetContext has engine bugs that cause "Sequence contains no matching element")
                var debugLog = new DebugLog();

                // Each calculator is executed here, before the notebook add. An exception from
                // Execute skips the add entirely and is reported through the catch.
                switch (instance)
                {
                    // Duration calculators
                    case CaseDuration cd:
                        cd.ActiveLog = _context.Log;
                        cd.ActiveDataView = activeDataView;
                        calculator = cd;
                        cd.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case TimeBetweenActivities tba:
                        {
                            var fromActivity = "";
                            var toActivity = "";

                            // Malformed JSON makes JObject.Parse throw, which is reported through
                            // the catch. Both "FromActivity" and "fromActivity" are accepted, and
                            // missing keys become empty strings.
                            if (!string.IsNullOrEmpty(settingsJson))
                            {
                                var parsed = JObject.Parse(settingsJson);
                                fromActivity = parsed["FromActivity"]?.ToString() ?? parsed["fromActivity"]?.ToString() ?? "";
                                toActivity = parsed["ToActivity"]?.ToString() ?? parsed["toActivity"]?.ToString() ?? "";
                            }

                            // Store settings in AddCalculatorSettings for v1.0 compatibility
                            instanceName = $"Time from {fromActivity} to {toActivity}";
                            tba.Name = instanceName;
                            var settings = new valdetor.Engine.Blocks.Calculator.Duration.TimeBetweenActivitiesSettings()
                            {
                                fromActivity = fromActivity,
                                toActivity = toActivity,
                                SelectedActivity = fromActivity
                            };
                            // Settings must be stored before Execute runs, because the calculator
                            // reads them by its name.
                            AddCalculatorSettings.SetSettings(instanceName, settings);

                            tba.ActiveLog = _context.Log;
                            tba.ActiveDataView = activeDataView;
                            calculator = tba;
                            tba.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        }
                        break;
                    case TimeToActivity tta:
                        {
                            var activityName = "";
                            if (!string.IsNullOrEmpty(settingsJson))
                            {
                                var parsed = JObject.Parse(settingsJson);
                                // Only the PascalCase "ActivityName" key is read here, unlike the
                                // From/To cases, which also accept camelCase.
                                activityName = parsed["ActivityName"]?.ToString() ?? "";
                            }

                            // Store settings in AddCalculatorSettings for v1.0 compatibility
                            instanceName = $"Time to {activityName}";
                            tta.Name = instanceName;
                            var settings = new valdetor.Engine.Blocks.Calculator.Duration.TimeToActivitySettings()
                            {
                                ActivityName = activityName
                            };
                            AddCalculatorSettings.SetSettings(instanceName, settings);

                            tta.ActiveLog = _context.Log;
                            tta.ActiveDataView = activeDataView;
                            calculator = tta;
                            tta.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        }
                        break;
                    case PairPerformance pp:
                        {
                            var fromActivity = "";
                            var toActivity = "";

                            if (!string.IsNullOrEmpty(settingsJson))
                            {
                                var parsed = JObject.Parse(settingsJson);
                                fromActivity = parsed["FromActivity"]?.ToString() ?? parsed["fromActivity"]?.ToString() ?? "";
                                toActivity = parsed["ToActivity"]?.ToString() ?? parsed["toActivity"]?.ToString() ?? "";
                            }

                            // Store settings in AddCalculatorSettings for v1.0 compatibility
                            instanceName = $"Pair Performance: {fromActivity} to {toActivity}";
                            pp.Name = instanceName;
                            var settings = new valdetor.Engine.Blocks.Calculator.Duration.PairPerformanceSettings()
                            {
                                fromActivity = fromActivity,
                                toActivity = toActivity
                            };
                            AddCalculatorSettings.SetSettings(instanceName, settings);

                            pp.ActiveLog = _context.Log;
                            pp.ActiveDataView = activeDataView;
                            calculator = pp;
                            pp.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        }
                        break;
                    case CalculatorConcurrentActivities ca:
                        ca.ActiveLog = _context.Log;
                        ca.ActiveDataView = activeDataView;
                        calculator = ca;
                        ca.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;

                    // Frequency calculators
                    case StartActivities sa:
                        sa.ActiveLog = _context.Log;
                        sa.ActiveDataView = activeDataView;
                        calculator = sa;
                        sa.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case EndActivities ea:
                        ea.ActiveLog = _context.Log;
                        ea.ActiveDataView = activeDataView;
                        calculator = ea;
                        ea.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case ActivityFrequency af:
                        af.ActiveLog = _context.Log;
                        af.ActiveDataView = activeDataView;
                        calculator = af;
                        af.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case ActivityInformation ai:
                        ai.ActiveLog = _context.Log;
                        ai.ActiveDataView = activeDataView;
                        calculator = ai;
                        ai.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case VariantFrequency vf:
                        vf.ActiveLog = _context.Log;
                        vf.ActiveDataView = activeDataView;
                        calculator = vf;
                        vf.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case CaseFrequencyByColumn cfc:
                        cfc.ActiveLog = _context.Log;
                        cfc.ActiveDataView = activeDataView;
                        calculator = cfc;
                        cfc.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case EventFrequencyByColumn efc:
                        efc.ActiveLog = _context.Log;
                        efc.ActiveDataView = activeDataView;
                        calculator = efc;
                        efc.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case Histogram h:
                        h.ActiveLog = _context.Log;
                        h.ActiveDataView = activeDataView;
                        calculator = h;
                        h.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        // Histogram reports failure through a property instead of throwing. In
                        // that case the method returns before any notebook block is added, and the
                        // submitted settings are echoed back for a retry.
                        if (h.HistogramException != null)
                        {
                            var histErrorType = CategorizeError(h.HistogramException.Message);
                            return $@"ERROR in histogram calculator: {h.HistogramException.Message}

Error Type: {histErrorType}
Settings Attempted: {settingsJson ?? "null"}

FIX OPTIONS:
- MISSING_REQUIRED_SETTING: Provide ColumnName in settings: {{""ColumnName"":""ColumnName""}}
- INVALID_COLUMN_NAME: Check column name with get_available_columns()
- DATA_ERROR: Column may be empty or non-numeric
- ENGINE_ERROR: Report to user (retrying won't help)";
                        }
                        break;
                    case EventsByDate ebd:
                        ebd.ActiveLog = _context.Log;
                        ebd.ActiveDataView = activeDataView;
                        calculator = ebd;
                        ebd.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;

                    // Single Value calculators
                    case CaseCount cc:
                        cc.ActiveLog = _context.Log;
                        cc.ActiveDataView = activeDataView;
                        calculator = cc;
                        cc.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case EventCount ec:
                        ec.ActiveLog = _context.Log;
                        ec.ActiveDataView = activeDataView;
                        calculator = ec;
                        ec.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case Sum sum:
                        sum.ActiveLog = _context.Log;
                        sum.ActiveDataView = activeDataView;
                        calculator = sum;
                        sum.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case SumForActivity sfa:
                        sfa.ActiveLog = _context.Log;
                        sfa.ActiveDataView = activeDataView;
                        calculator = sfa;
                        sfa.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case Average avg:
                        avg.ActiveLog = _context.Log;
                        avg.ActiveDataView = activeDataView;
                        calculator = avg;
                        avg.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case Minimum min:
                        min.ActiveLog = _context.Log;
                        min.ActiveDataView = activeDataView;
                        calculator = min;
                        min.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case Maximum max:
                        max.ActiveLog = _context.Log;
                        max.ActiveDataView = activeDataView;
                        calculator = max;
                        max.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case Median med:
                        med.ActiveLog = _context.Log;
                        med.ActiveDataView = activeDataView;
                        calculator = med;
                        med.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;


                    // Analysis calculators
                    case CalculatorRework rw:
                        rw.ActiveLog = _context.Log;
                        rw.ActiveDataView = activeDataView;
                        calculator = rw;
                        rw.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case CalculatorDatasetInformation di:
                        di.ActiveLog = _context.Log;
                        di.ActiveDataView = activeDataView;
                        calculator = di;
                        di.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case CalculatorTimestampQuality tq:
                        tq.ActiveLog = _context.Log;
                        tq.ActiveDataView = activeDataView;
                        calculator = tq;
                        tq.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    // PivotOne is tested before Pivot. Keep this order if PivotOne derives from
                    // Pivot.
                    case CalculatorPivotOne pitone:
                        pitone.ActiveLog = _context.Log;
                        pitone.ActiveDataView = activeDataView;
                        calculator = pitone;
                        pitone.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case CalculatorPivot pit:
                        pit.ActiveLog = _context.Log;
                        pit.ActiveDataView = activeDataView;
                        calculator = pit;
                        pit.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case CalculatorVariantPerformance vp:
                        vp.ActiveLog = _context.Log;
                        vp.ActiveDataView = activeDataView;
                        calculator = vp;
                        vp.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case CalculatorResourceAllocation ra:
                        ra.ActiveLog = _context.Log;
                        ra.ActiveDataView = activeDataView;
                        calculator = ra;
                        ra.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case CalculatorUtilization ru:
                        ru.ActiveLog = _context.Log;
                        ru.ActiveDataView = activeDataView;
                        calculator = ru;
                        ru.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case CalculatorPerformanceMatrix pm:
                        pm.ActiveLog = _context.Log;
                        pm.ActiveDataView = activeDataView;
                        calculator = pm;
                        pm.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case CalculatorAttributeStatistics astats:
                        astats.ActiveLog = _context.Log;
                        astats.ActiveDataView = activeDataView;
                        calculator = astats;
                        astats.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case CalculatorTrend tr:
                        tr.ActiveLog = _context.Log;
                        tr.ActiveDataView = activeDataView;
                        calculator = tr;
                        tr.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case CalculatorDuplicateCases dc:
                        dc.ActiveLog = _context.Log;
                        dc.ActiveDataView = activeDataView;
                        calculator = dc;
                        dc.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    case CalculatorDateOutliers doo:
                        doo.ActiveLog = _context.Log;
                        doo.ActiveDataView = activeDataView;
                        calculator = doo;
                        doo.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;
                    // ExtendActivityTable is deprecated - skip it

                    case CalculatorProcessMap pm:
                        pm.ActiveLog = _context.Log;
                        pm.ActiveDataView = activeDataView;
                        calculator = pm;
                        pm.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;

                    case Rate rate:
                        rate.ActiveLog = _context.Log;
                        rate.ActiveDataView = activeDataView;
                        calculator = rate;
                        rate.Execute(new valdetor.Engine.FilterAndCalculator.CalculatorParameters(), debugLog, null);
                        break;

                    // Reached when the mapped class is not one of the cases above. Its instance
                    // was created and named but never executed or added.
                    default:
                        return $"Error: Calculator type '{calculatorType}' is not supported for direct addition.";
                }

                // Add calculator block directly to notebook
                var result = await _context.AddCalculatorBlockAsync(calculator, displayName, instanceName);

                if (result.HasError)
                {
                    // The result's warning text is shown as the settings issue in the formatted
                    // error.
                    var formattedError = FormatCalculatorError(calculatorType, result.ErrorMessage, result.WarningMessage);
                    return formattedError;
                }

                var sb = new StringBuilder();
                sb.AppendLine($"[+] Calculator added: {displayName}");
                sb.AppendLine($"    Block ID: {result.BlockId}");
                if (result.HasWarning)
                {
                    sb.AppendLine($"    WARNING: {result.WarningMessage}");
                }

                // Add activity alert based on calculator type
                string activityAlert = GetCalculatorActivityAlert(calculatorType);
                if (!string.IsNullOrEmpty(activityAlert))
                {
                    sb.AppendLine($"    Activity: {activityAlert}");
                }

                string result2 = sb.ToString();
                return result2;
            }
            catch (Exception ex)
            {
                // Enhanced categorized error message
                var category = CategorizeError(ex.Message);
                // Uses the same categories as FormatCalculatorError, but prints only a FIX line
                // with no RETRYABLE guidance.
                return $@"ERROR adding '{calculatorType}': {category}
Message: {ex.Message}

FIX: {(category == "MISSING_REQUIRED_SETTING" ? "Use get_calculator_schema() to see required settings" :
      category == "INVALID_COLUMN_NAME" ? "Use get_available_columns() to find valid column names" :
      category == "DATA_ERROR" ? "Check data quality and filters" : "Report to user")}";
            }
        }

        /// <summary>
        /// List all available calculator types.
        /// </summary>
        [KernelFunction("list_calculator_types")]
        [Description("List all available calculator types that can be added with add_calculator_block.")]
        public string ListCalculatorTypes()
        {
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

            foreach (var category in categories)
            {
                sb.AppendLine($"{category.Key}:");
                foreach (var ct in category.Value)
                {
                    // Names with no CalculatorTypeMap entry are skipped silently, so a category
                    // heading can print with no items under it.
                    if (CalculatorTypeMap.TryGetValue(ct, out var info))
                    {
                        sb.AppendLine($"  - {ct}: {info.Description}");
                    }
                }
                sb.AppendLine();
            }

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
            // Lookup is against CalculatorTypeMap, not the JSON registry, so the two sources can
            // disagree about which types exist.
            if (!CalculatorTypeMap.TryGetValue(calculatorType, out var info))
            {
                // Sorted so the list reads the same on every call, whatever the map's order.
                var availableTypes = string.Join(", ", CalculatorTypeMap.Keys.OrderBy(k => k));
                return $"Unknown calculator type: '{calculatorType}'.\nAvailable types: {availableTypes}";
            }

            // Get schema from known settings
            var schema = GetKnownCalculatorSchema(calculatorType);

            return $@"Calculator: {calculatorType} ({info.Class})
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

                // The calculator name is interpolated into the example call, so the text always
                // names the type that was asked for.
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
                    return $@"NO REQUIRED SETTINGS
This calculator works without any settings.
Just call: add_calculator_block(""{calculatorType}"")";

                default:
                    return @"Schema not available for this calculator type.
Try adding without settings first, or use list_calculator_types() to see available calculators.";
            }
        }
        #endregion
    }
}
