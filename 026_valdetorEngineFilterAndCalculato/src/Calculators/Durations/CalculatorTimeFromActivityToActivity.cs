/*
 * Measures, for each case, the time between a "from" event and a "to" event, each found by its
 * value in one event column and picked by its selection type. Calculate walks the case rows twice.
 * The first pass builds a list of the slowest positive durations. The second pass collects every
 * non-negative duration, which feeds the summary statistics and a four-row table.
 * ValidateAndSuggest copies the settings into a fresh instance through a JSON round trip, then
 * corrects the column name and the from/to values against what the case view holds, and returns
 * the corrected settings as JSON.
 */
using valdetor.Engine.Discovery;
using valdetor.Engine.FilterAndCalculator.Helpers;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Calendar;
using valdetor.Engine.Model.English;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Durations
{
    public class CalculatorTimeFromActivityToActivity : Calculator.CalculatorBase, ICalculator<DurationStats>
    {
        public CalculatorTimeFromActivityToActivity()
        {
            // The parameterless instance gets the same default limit on the slowest list as the
            // full constructor; the other settings stay null or at their enum defaults.
            SlowestCount = 1000;
        }

        // Create a calculator that calculates activity durations for attributes
        public CalculatorTimeFromActivityToActivity(string columnName, dynamic fromEventValue, dynamic toEventValue, EventSelectionType fromSelectionType = EventSelectionType.First,
            EventSelectionType toSelectionType = EventSelectionType.First, int slowestCount = 1000)
        {
            ColumnName = columnName;
            // The dynamic arguments are assigned to string properties, so at run time they must be
            // strings or null, or the assignment throws.
            FromEventValue = fromEventValue;
            ToEventValue = toEventValue;

            FromSelectionType = fromSelectionType;
            ToSelectionType = toSelectionType;

            SlowestCount = slowestCount;
        }

        public string ColumnName { get; set; }
        public string FromEventValue { get; set; }
        public string ToEventValue { get; set; }

        /// <summary>
        /// Upper bound on how many of the longest durations are kept in DurationStats.Durations.
        /// </summary>
        public int SlowestCount { get; set; }

        public EventSelectionType FromSelectionType { get; set; }
        public EventSelectionType ToSelectionType { get; set; }

        /// <summary>
        /// gets or sets a value indicating whether to use the working calendar for duration calculations.
        /// </summary>
        public bool? UseWorkingCalendar { get; set; }

        public string[] RequiredAttributes
        {
            get
            {
                // With no column set, no attribute is reported as required; otherwise the one
                // event column named by ColumnName is required.
                if (ColumnName == null)
                    return null;
                else
                    return new string[] { ColumnName };
            }
        }

        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// No specific activities are required, because the from/to values may come from any
        /// column.
        /// </summary>
        public string[] RequiredActivities => null;

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            // No check is made here; bad settings are caught in ValidateAndSuggest or lead to
            // empty results in Calculate.
            return new CalculatorResult(BlockResultTypeEnum.Success);
        }

        public string ToEnglish(SuperCaseView caseView)
        {
            var actionText = "show";
            // The enum names are lowercased for the sentence, so EventSelectionType.First reads as
            // "first".
            var fromToType = $"{FromSelectionType.ToString().ToLower()}";
            var toToType = $"{ToSelectionType.ToString().ToLower()}";

            // On the activity column the values are rendered as activity names. For example: "show
            // times for Activity between the first Start and the last End".
            if (ColumnName == caseView.Log.EventTable.ActivityColumnName)
            {
                var fromEvent = ModelToEnglishHelper.ShowActivityName(caseView, FromEventValue);
                var toEvent = ModelToEnglishHelper.ShowActivityName(caseView, ToEventValue);
                return $"{actionText} times for {ColumnName} between the {fromToType} {fromEvent} and the {toToType} {toEvent}";
            }
            else
            {
                // Null values on other columns are rendered from an empty string, so the sentence
                // is still built.
                var fromEvent = ModelToEnglishHelper.ShowValue(FromEventValue ?? string.Empty);
                var toEvent = ModelToEnglishHelper.ShowValue(ToEventValue ?? string.Empty);
                return $"{actionText} times for {ColumnName} between the {fromToType} {fromEvent} and the {toToType} {toEvent}";
            }
        }

        #region Validation and Suggestion

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            // An empty column name stops validation at once, before any suggestion is tried.
            if (string.IsNullOrEmpty(ColumnName))
                return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings, "ColumnName cannot be empty");                

            var retVal = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);
            // The JSON round trip gives a separate copy of the settings. Suggestions change the
            // copy and never this instance.
            CalculatorTimeFromActivityToActivity suggestedOperator = new CalculatorTimeFromActivityToActivity();
            suggestedOperator.LoadSettingsFromText(SaveSettingsToString());

            // The column is suggested first, because the value suggestions read the copy's
            // ColumnName and are skipped when the column step set an error.
            SuggestColumnName(caseView, suggestedOperator, retVal);
            SuggestFromAndToValues(caseView, suggestedOperator, retVal);

            retVal.SuggestedOperatorSettings = suggestedOperator.SaveSettingsToString();

            return retVal;
        }

        private void SuggestFromAndToValues(SuperCaseView caseView, CalculatorTimeFromActivityToActivity suggestedCalculator,
                ValidationAndSuggestionReturn retVal)
        {
            if (!retVal.Success)
                return;

            string[] possibleValues;
            // Activity columns offer display names. Other columns offer their distinct values, and
            // the "as" cast yields null when those values are not a string array.
            if (suggestedCalculator.ColumnName == caseView.Log.EventTable.ActivityColumnName)
            {
                possibleValues = caseView.GetAllActivityDisplayNames();
            }
            else
            {
                possibleValues = caseView.GetDistinctValues(suggestedCalculator.ColumnName) as string[];
            }

            if (possibleValues == null)
            {
                retVal.ChangeResult(ValidationAndSuggestionResultEnum.UnknowResult, "Couldn't get the column values");
                return;
            }

            // SuggestToValue runs after SuggestFromValue without checking retVal, so both values
            // are looked at in one pass.
            SuggestFromValue(possibleValues, suggestedCalculator, retVal);
            SuggestToValue(possibleValues, suggestedCalculator, retVal);
        }

        private void SuggestColumnName(SuperCaseView caseView, CalculatorTimeFromActivityToActivity suggestedOperator,
                ValidationAndSuggestionReturn retVal)
        {
            // Only string event attributes are candidates, because the from/to values are compared
            // as strings.
            var eventColumns = SuperLog.GetStringAttributes(caseView, SourceEnum.Event);
            var columnResult = NameSuggestionHelper.SuggestColumn(ColumnName, eventColumns, "ColumnName");
            if (columnResult.HasError)
            {
                retVal.ChangeResult(columnResult.Result, columnResult.ErrorMessage);
                return;
            }
            else
            {
                if (columnResult.ValueWasChanged)
                    retVal.AddChangedText(columnResult.SuggestionText);
                // The suggested column is stored even when its name did not change, so the copy
                // holds the matched column's exact name.
                suggestedOperator.ColumnName = columnResult.SuggestedItem.ColumnName;
            }
        }

        private void SuggestToValue(string[] possibleValues, CalculatorTimeFromActivityToActivity suggestedOperator,
                ValidationAndSuggestionReturn retVal)
        {
            // The original ToEventValue is matched case-insensitively. When it is present, the
            // copy keeps it unchanged.
            if (!possibleValues.Contains(ToEventValue, StringComparer.OrdinalIgnoreCase))
            {
                // Null entries are dropped before they are offered as suggestions.
                var suggestions = possibleValues.Select(f => new { value = f }).Where(a => a.value != null).Select(a => a.value);
                var toEventResult = NameSuggestionHelper.SuggestValue(ToEventValue, suggestions.ToArray(), "ToEventValue");
                if (toEventResult.HasError)
                {
                    retVal.ChangeResult(toEventResult.Result, toEventResult.ErrorMessage);
                    return;
                }
                else
                {
                    if (toEventResult.ValueWasChanged)
                        retVal.AddChangedText(toEventResult.SuggestionText);
                    suggestedOperator.ToEventValue = toEventResult.SuggestedItem;
                }
            }
        }

        private void SuggestFromValue(string[] possibleValues, CalculatorTimeFromActivityToActivity suggestedOperator,
                ValidationAndSuggestionReturn retVal)
        {
            // Mirrors SuggestToValue for the from value. The check reads this instance's
            // FromEventValue, and the result is written to the copy.
            if (!possibleValues.Contains(FromEventValue, StringComparer.OrdinalIgnoreCase))
            {
                var suggestions = possibleValues.Select(f => new { value = f }).Where(a => a.value != null).Select(a => a.value);
                var fromEventResult = NameSuggestionHelper.SuggestValue(FromEventValue, suggestions.ToArray(), "FromEventValue");
                if (fromEventResult.HasError)
                {
                    retVal.ChangeResult(fromEventResult.Result, fromEventResult.ErrorMessage);
                    return;
                }
                else
                {
                    if (fromEventResult.ValueWasChanged)
                        retVal.AddChangedText(fromEventResult.SuggestionText);
                    suggestedOperator.FromEventValue = fromEventResult.SuggestedItem;
                }
            }
        }

        #endregion

        #region ICalculator

        public DurationStats Calculate(SuperCaseView caseView)
        {
            // A null case view throws rather than returning empty stats, so that an upstream
            // failure shows up.
            if (caseView == null)
                throw new InvalidOperationException("CalculatorTimeFromActivityToActivity cannot run: case view is null. Verify that the parent block executed successfully and emitted a populated case view.");

            // When the case view has no rows there are no activity pairs to compute,
            // so return an empty result without touching column access helpers.
            if (caseView.Rows.Count == 0)
                return new DurationStats();

            // The query is deferred, so its rows are evaluated only when the slowest list below is
            // built. A row is kept only when both the from and the to event are found; a null
            // ColumnName or value yields null and drops the row.
            var durations = caseView
                .Rows
                .Select(c => new
                {
                    c = c,
                    firstActivity = ColumnName != null && FromEventValue != null
                        ? c.GetFirstOrLastActivity(ColumnName, FromEventValue, FromSelectionType)
                        : null
                })
                .Select(a => new
                {
                    c = a,
                    lastActivity = ColumnName != null && ToEventValue != null
                        ? a.c.GetFirstOrLastActivity(ColumnName, ToEventValue, ToSelectionType)
                        : null
                })
                .Where(a => a.c.firstActivity != null && a.lastActivity != null)
                .Select(a => new EventsDuration()
                {
                    Case = a.c.c,
                    StartEvent = a.c.firstActivity,
                    EndEvent = a.lastActivity,
                    UseWorkingCalendar = this.UseWorkingCalendar
                });

            // Only strictly positive durations are ranked. With SlowestCount 2 and durations of
            // 5m, 0, 3h and 1h, Durations becomes [3h, 1h].
            var durationStats = new DurationStats()
            {
                Durations = durations
                    .Where(p => p.Duration.TotalSeconds > 0)
                    .OrderByDescending(p => p.Duration)
                    .Take(SlowestCount)
                    .ToArray()
            };

            var timeSpans = new List<TimeSpan>();
            // This pass recomputes the event lookups, but it takes its durations from
            // WorkingCalendarCalculator using the log and the calendar flag.
            foreach (var caseRow in caseView.Rows)
            {
                var firstActivity = ColumnName != null && FromEventValue != null
                    ? caseRow.GetFirstOrLastActivity(ColumnName, FromEventValue, FromSelectionType)
                    : null;
                var lastActivity = ColumnName != null && ToEventValue != null
                    ? caseRow.GetFirstOrLastActivity(ColumnName, ToEventValue, ToSelectionType)
                    : null;
                if (firstActivity != null && lastActivity != null)
                {
                    var duration = WorkingCalendarCalculator.CalculateDuration(
                        firstActivity.Time, lastActivity.Time, caseView.Log, this.UseWorkingCalendar);
                    // Negative durations, where the to event comes before the from event, are left
                    // out. Zero durations are kept here, unlike in the slowest list.
                    if (duration >= TimeSpan.Zero)
                    {
                        timeSpans.Add(duration);
                    }
                }
            }

            var timeSpanArray = timeSpans.ToArray();
            // The Mean, Median, Max and Stdev values read below are only used after this call.
            durationStats.CalculateStats(timeSpanArray);

            var statisticsTable = new DataTable("Duration Statistics");
            statisticsTable.Columns.Add("Name", typeof(string));
            // The Value column is typed TimeSpan, so each statistic added must be a TimeSpan or
            // the row assignment fails.
            statisticsTable.Columns.Add("Value", typeof(TimeSpan));

            AddRow(statisticsTable, "Average", durationStats.Mean);
            AddRow(statisticsTable, "Median", durationStats.Median);
            AddRow(statisticsTable, "Maximum", durationStats.Max);
            AddRow(statisticsTable, "Standard Deviation", durationStats.Stdev);

            try
            {
                // Completion is reported as 100 only after all the work is done. An exception from
                // a subscriber is logged instead of failing the calculation.
                ProgressEvent?.Invoke(100);
            }
            catch (Exception error)
            {
                Log.Error(error, error.Message ?? "");
            }

            // The table is attached last, so the returned stats hold both the statistics and their
            // table form.
            durationStats.Tables = new DataTable[] { statisticsTable };
            return durationStats;
        }

        private static void AddRow(DataTable table, string name, object value)
        {
            var row = table.NewRow();
            // Columns are set by position: 0 is Name and 1 is Value, matching the order used when
            // the table was built in Calculate.
            row[0] = name;
            row[1] = value;
            table.Rows.Add(row);
        }

        /// <summary>
        /// Returns the visible string columns of the event table of the selected log.
        /// </summary>
        /// <param name="caseView">is the input log whose event columns are returned.</param>
        /// <returns>the visible string event columns.</returns>
        public static valdetor.Engine.Model.Super.SuperColumn[] GetValidEventColumns(SuperCaseView caseView)
        {
            // The cast requires the log's event table to be a SuperTable; any other type throws
            // InvalidCastException. Only visible string columns are returned.
            return ((valdetor.Engine.Model.Super.SuperTable)caseView.CaseTable.Log.EventTable).ColumnList
                .Where(column => column.DataType == TypeEnum.String && !column.Hidden).ToArray();
        }

        /// <summary>
        /// Returns the values found in the specified event column of the selected log.
        /// </summary>
        /// <param name="caseView">is the input log on which to perform the calculations.</param>
        /// <returns>the values of the event column.</returns>
        public static string[] GetValidEventValues(SuperCaseView caseView, string eventColumnName)
        {
            // Null or empty column names return an empty array without running the frequency
            // calculator.
            if (string.IsNullOrEmpty(eventColumnName))
                return Array.Empty<string>();

            // The values are taken from the frequency calculator's output, so what is offered
            // matches what that calculator finds in the log.
            var calculator = new CalculatorEventFrequencyByEventColumn(eventColumnName, 100);
            var result = calculator.Calculate(caseView);

            // Get the first table (Event Frequency by Column) and extract event names from column 0
            var table = result.Tables?[0];
            // A null Tables collection yields a null table through the null-conditional index and
            // ends in an empty result.
            if (table == null)
                return Array.Empty<string>();

            return table.AsEnumerable()
                .Select(row => row.Field<string>(0))
                .Where(x => x != null)
                .ToArray();
        }

        /// <summary>
        /// Calculates the event attribute type to use in a value comparison.
        /// </summary>
        public static Type GetValidEventType(string eventColumnName, SuperCaseView caseView)
        {
            // The type comes from the event column's metadata, not from any stored value, so it is
            // the same for every case.
            return caseView.CaseTable.Log.EventTable.GetColumn(eventColumnName).GetLanguageType();
        }

        /// <summary>
        /// Converts a provided value into the data type defined by the event table column
        /// </summary>
        /// <param name="caseValue">is the value to be converted.</param>
        /// <param name="caseView">is the data table containing the attribute</param>
        /// <returns>the value stored as a value of the appropriate type.</returns>
        public static dynamic ConvertToValidType(string eventColumnName, dynamic caseValue, SuperCaseView caseView)
        {
            // Convert.ChangeType throws when the value cannot be converted to the column's type,
            // and also when a null is converted to a value type.
            var type = caseView.CaseTable.Log.EventTable.GetColumn(eventColumnName).GetLanguageType();

            return Convert.ChangeType(caseValue, type);
        }
        #endregion

        #region ValdetorJson Support

        public string SaveSettingsToString()
        {
            // The whole object is serialized, and LoadSettingsFromText reads back only the setting
            // properties.
            return ValdetorJson.SerializeObject(this);
        }

        public void LoadSettingsFromText(string text)
        {
            // Newtonsoft builds the settings object through the parameterless constructor, so
            // missing fields keep that constructor's defaults.
            var settings = JsonConvert.DeserializeObject<CalculatorTimeFromActivityToActivity>(text);
            // Text that deserializes to null, such as the JSON literal null, is rejected and the
            // current settings stay untouched.
            if (settings == null)
                throw new ArgumentException("Failed to deserialize CalculatorTimeFromActivityToActivity settings");
            ColumnName = settings.ColumnName;
            FromEventValue = settings.FromEventValue;
            ToEventValue = settings.ToEventValue;
            FromSelectionType = settings.FromSelectionType;
            ToSelectionType = settings.ToSelectionType;
            // SlowestCount is not among the copied settings, so it keeps the value this instance
            // already holds.
            UseWorkingCalendar = settings.UseWorkingCalendar;
        }

        #endregion
    }
}
