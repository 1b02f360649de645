/*
 * Measures, for each case, the time from its first event to the first or last event whose value in
 * a chosen column equals a chosen value, then summarises those times. ValidateAndSuggest copies
 * the settings into a new instance, corrects the column name and then the event value, and returns
 * the corrected settings as text. Calculate feeds every matching duration into the statistics but
 * keeps only the longest positive ones as detail rows. It also attaches a small table holding the
 * average, median, maximum and standard deviation. Settings round-trip through
 * SaveSettingsToString and LoadSettingsFromText.
 */
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;
using valdetor.Engine.Model.Calendar;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Helpers;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.English;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Durations
{
    public class CalculatorTimeToActivity : CalculatorBase, ICalculator<DurationStats>
    {
        /// <summary>
        /// Chooses whether Calculate ends each case at the earliest or the latest matching event.
        /// </summary>
        public EventSelectionType SelectionType { get; set; } = EventSelectionType.First;

        /// <summary>
        /// Only SlowestCount is given a value here; ColumnName and EventValue stay null until set
        /// or loaded.
        /// </summary>
        public CalculatorTimeToActivity()
        {
            SlowestCount = 1000;
        }

        public CalculatorTimeToActivity(string columnName, dynamic eventValue, EventSelectionType selectionType = EventSelectionType.First, int slowestCount = 1000)
        {
            ColumnName = columnName;
            EventValue = eventValue;
            SelectionType = selectionType;
            SlowestCount = slowestCount;
        }

        public string ColumnName { get; set; }
        public string EventValue { get; set; }
        public int SlowestCount { get; set; }
        public bool? UseWorkingCalendar { get; set; }

        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// No check is made on the view, so every view is accepted.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(BlockResultTypeEnum.Success);
        }

        /// <summary>
        /// Returns null when ColumnName is unset or the log has no such column. The activity column
        /// gets wording without an attribute name.
        /// </summary>
        public string ToEnglish(SuperCaseView caseView)
        {
            if (ColumnName == null)
            {
                return null;
            }
            var column = caseView.Log.GetColumn(ColumnName);
            if (column == null)
            {
                return null;
            }

            var showText = "show";
            // Yields "first" or "last" for the two selection types.
            var selectionType = SelectionType.ToString().ToLower();
            if (ColumnName == caseView.Log.EventTable.ActivityColumnName)
            {
                var eventValue = ModelToEnglishHelper.ShowActivityName(caseView, EventValue);
                return $"{showText} times from start of case to " +
                    $"the {selectionType} activity equal to {eventValue}";
            }

            var value = ModelToEnglishHelper.ShowActivityName(caseView, EventValue);
            var columnValue = ModelToEnglishHelper.ShowAttributeName(column);
            return $"{showText} times from start of case to " +
                $"the {selectionType} {columnValue} equal to {value}";
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            var retVal = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);
            // The copy is made through a JSON round trip, so the suggestions below change only the
            // copy and never this instance.
            var suggestedOperator = new CalculatorTimeToActivity();
            suggestedOperator.LoadSettingsFromText(SaveSettingsToString());

            // Must run before SuggestEventValue, which reads the corrected ColumnName from the
            // copy and stops if this step recorded an error.
            SuggestColumnName(caseView, suggestedOperator, retVal);

            SuggestEventValue(caseView, suggestedOperator, retVal);

            retVal.SuggestedOperatorSettings = suggestedOperator.SaveSettingsToString();
            return retVal;
        }

        private void SuggestColumnName(SuperCaseView caseView, CalculatorTimeToActivity suggestedOperator, ValidationAndSuggestionReturn retVal)
        {
            // Only visible string columns of the event table are offered as candidates.
            var validValues = GetValidEventSuperColumn(caseView);
            var suggestion = NameSuggestionHelper.SuggestColumn(ColumnName, validValues, "ColumnName");

            if (suggestion.HasError == false)
            {
                if (suggestion.ValueWasChanged)
                {
                    retVal.AddChangedText(suggestion.SuggestionText);
                }
                // A suggestion without a column name is treated as impossible and throws instead
                // of leaving the copy half-set.
                suggestedOperator.ColumnName = suggestion.SuggestedItem.ColumnName ?? throw new Exception("ColumnName can't be null at this point");
            }
            else
            {
                retVal.ChangeResult(suggestion.Result, suggestion.ErrorMessage);
                return;
            }
        }

        private void SuggestEventValue(SuperCaseView caseView, CalculatorTimeToActivity suggestedOperator, ValidationAndSuggestionReturn retVal)
        {
            // Skips value checks once the column step has failed, because the valid values depend
            // on a valid column.
            if (retVal.HasError)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(EventValue))
            {
                retVal.ChangeResult(ValidationAndSuggestionResultEnum.InvalidSettings, "EventValue must be not empty");
                return;
            }

            if (suggestedOperator.ColumnName == null)
            {
                retVal.ChangeResult(ValidationAndSuggestionResultEnum.InvalidSettings, "ColumnName cannot be null");
                return;
            }
            // Candidate values come from the frequency table of the already corrected column, not
            // from the column name as originally given.
            var validValues = GetValidEventValues(caseView, suggestedOperator.ColumnName);

            if (caseView.Log.IsActivityColumn(suggestedOperator.ColumnName))
            {
                // Activities qualify if either their internal name or their display name is among
                // the valid values. A changed suggestion stores the internal ActivityName, while
                // an unchanged one keeps EventValue exactly as entered.
                var suggestion = ActivitySuggestionHelper.GetBestActivity(caseView.GetAllActivityInfos().Where(p => validValues.Contains(p.ActivityName) || validValues.Contains(p.DisplayName)).ToArray(), EventValue, "EventValue");

                if (suggestion.HasError == false)
                {
                    if (suggestion.ValueWasChanged)
                    {
                        retVal.AddChangedText(suggestion.SuggestionText);
                        suggestedOperator.EventValue = suggestion.ActivityInfo?.ActivityName ?? throw new Exception("ActivityName can't be null at this point");
                    }
                    else
                    {
                        suggestedOperator.EventValue = EventValue;
                    }
                }
                else
                {
                    retVal.ChangeResult(suggestion.Result, suggestion.ErrorMessage);
                }
            }
            else
            {
                // Columns other than the activity column are matched by plain value suggestion
                // against the frequency list.
                var suggestion = NameSuggestionHelper.SuggestValue(EventValue, validValues, "EventValue");
                if (suggestion.HasError == false)
                {
                    if (suggestion.ValueWasChanged)
                    {
                        retVal.AddChangedText(suggestion.SuggestionText);
                    }
                    suggestedOperator.EventValue = suggestion.SuggestedItem;
                }
                else
                {
                    retVal.ChangeResult(suggestion.Result, suggestion.ErrorMessage);
                }
            }
        }

        public DurationStats Calculate(SuperCaseView caseView)
        {
            // An empty view returns stats with no tables, and no progress event is raised.
            if (caseView.Rows.Count == 0)
            {
                return new DurationStats();
            }

            TimeSpan[] result;
            var returnValue = new DurationStats();

            if (SelectionType == EventSelectionType.First)
            {
                // Find returns the earliest event in case order whose ColumnName value equals
                // EventValue. Cases without a match are dropped. For example, a case starting
                // 09:00 that matches at 09:30 and 11:00 gives 30 minutes here.
                result = caseView.Rows.Select(c => new { c, eventList = c.Events.ToList() }).Select(a => new { a, firstFound = a.eventList.Find(p => p.GetValue(ColumnName) == EventValue) }).Where(a => a.firstFound != null).Select(a => WorkingCalendarCalculator.CalculateDuration(a.a.c.Events.First().Time, a.firstFound.Time, caseView.Log, UseWorkingCalendar)).ToArray();

                // Repeats the same selection as EventsDuration objects for the detail list. The
                // query is lazy and only runs when Durations is built below.
                var data = caseView.Rows.Select(c => new { c, eventList = c.Events.ToList() }).Select(a => new { a, firstFound = a.eventList.Find(p => p.GetValue(ColumnName) == EventValue) }).Where(a => a.firstFound != null).Select(a => new EventsDuration
                {
                    Case = a.a.c,
                    StartEvent = a.a.c.Events.First(),
                    EndEvent = a.firstFound,
                    UseWorkingCalendar = UseWorkingCalendar,
                });
                // Zero and negative durations are left out of the detail list and at most
                // SlowestCount rows are kept, longest first. The statistics still use every
                // duration in result.
                returnValue.Durations = data.Where(p => p.Duration > TimeSpan.Zero).OrderByDescending(p => p.Duration).Take(SlowestCount).ToArray();
            }
            else
            {
                // FindLast picks the latest matching event. In the 09:00 example above, with
                // matches at 09:30 and 11:00, this gives 2 hours.
                result = caseView.Rows.Select(c => new { c, eventList = c.Events.ToList() }).Select(a => new { a, lastEvent = a.eventList.FindLast(p => p.GetValue(ColumnName) == EventValue) }).Where(a => a.lastEvent != null).Select(_ => WorkingCalendarCalculator.CalculateDuration(_.a.c.Events.First().Time, _.lastEvent.Time, caseView.Log, UseWorkingCalendar)).ToArray();

                // The last matching event is searched twice, once to filter the case and again to
                // set EndEvent.
                var data = caseView.Rows.Select(c => new { c, eventList = c.Events.ToList() }).Where(a => a.eventList.FindLast(p => p.GetValue(ColumnName) == EventValue) != null).Select(a => new EventsDuration
                {
                    Case = a.c,
                    StartEvent = a.c.Events.First(),
                    EndEvent = a.c.Events.ToList().FindLast(p => p.GetValue(ColumnName) == EventValue),
                    UseWorkingCalendar = UseWorkingCalendar,
                });
                returnValue.Durations = data.Where(p => p.Duration > TimeSpan.Zero).OrderByDescending(p => p.Duration).Take(SlowestCount).ToArray();
            }
            // Mean, median, maximum and standard deviation come from the full result array,
            // including cases with zero duration.
            returnValue.CalculateStats(result);

            // The table has one row per statistic, with the statistic's name in the first column
            // and its TimeSpan in the second.
            var table = new DataTable("Duration Statistics");
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Value", typeof(TimeSpan));

            AddRow(table, "Average", returnValue.Mean);
            AddRow(table, "Median", returnValue.Median);
            AddRow(table, "Maximum", returnValue.Max);
            AddRow(table, "Standard Deviation", returnValue.Stdev);

            // Errors thrown by a progress subscriber are logged and swallowed, so the computed
            // stats are still returned.
            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception exc)
            {
                Log.Error(exc, exc.Message ?? "");
            }

            returnValue.Tables = new DataTable[] { table };

            return returnValue;
        }

        /// <summary>
        /// Writes by position, so the name must go to the first column and the value to the second.
        /// </summary>
        private static void AddRow(DataTable table, string name, object value)
        {
            var newRow = table.NewRow();
            newRow[0] = name;
            newRow[1] = value;
            table.Rows.Add(newRow);
        }

        /// <summary>
        /// Uses the same visible-string filter as GetValidEventSuperColumn but returns only the
        /// names.
        /// </summary>
        public static string[] GetValidEventColumnNames(SuperCaseView caseView)
        {
            return caseView.CaseTable.Log.EventTable.ColumnList.Where(column => column.DataType == TypeEnum.String && column.Hidden == false).Select(column => column.ColumnName).ToArray();
        }

        public static SuperColumn[] GetValidEventSuperColumn(SuperCaseView caseView)
        {
            return caseView.CaseTable.Log.EventTable.ColumnList.Where(column => column.DataType == TypeEnum.String && column.Hidden == false).ToArray();
        }

        /// <summary>
        /// Builds the valid values from the first column of the frequency calculator's first table.
        /// </summary>
        public static string[] GetValidEventValues(SuperCaseView caseView, string eventColumnName)
        {
            var calculator = new CalculatorEventFrequencyByEventColumn(eventColumnName, 100);
            var result = calculator.Calculate(caseView).Tables?[0];

            if (result == null)
            {
                // With no table there is nothing to offer, so an empty array is returned.
                return Array.Empty<string>();
            }

            // Rows whose first field is null are dropped.
            return result.AsEnumerable().Select(row => row.Field<string>(0)).Where(x => x != null).Cast<string>().ToArray();
        }

        public static Type GetValidEventType(string eventColumnName, SuperCaseView caseView)
        {
            // The column lookup result is used directly, so the column is expected to exist.
            return caseView.CaseTable.Log.EventTable.GetColumn(eventColumnName).GetLanguageType();
        }

        public static object ConvertToValidType(string eventColumnName, dynamic caseValue, SuperCaseView caseView)
        {
            var validType = caseView.CaseTable.Log.EventTable.GetColumn(eventColumnName).GetLanguageType();
            // Convert.ChangeType throws when the value cannot be converted to the column's type.
            return Convert.ChangeType(caseValue, validType);
        }

        public string SaveSettingsToString()
        {
            // Serialises the whole instance, so every public setting, including SelectionType and
            // UseWorkingCalendar, goes into the text.
            return ValdetorJson.SerializeObject(this);
        }

        public void LoadSettingsFromText(string text)
        {
            // If the text deserialises to null, the current settings stay as they are.
            var setting = JsonConvert.DeserializeObject<CalculatorTimeToActivity>(text);
            if (setting != null)
            {
                // Only the five settings are copied; ProgressEvent subscribers of this instance
                // are kept.
                ColumnName = setting.ColumnName;
                EventValue = setting.EventValue;
                SelectionType = setting.SelectionType;
                SlowestCount = setting.SlowestCount;
                UseWorkingCalendar = setting.UseWorkingCalendar;
            }
        }
    }
}
