/*
 * Sums a numeric or duration column over only the events of one activity and returns the total as
 * a single value. Calculate keeps the events whose Activity equals ActivityValue and whose cell is
 * non-null, then adds their values. Number columns are added as they are, and TimeSpan cells are
 * first converted to the unit chosen by DurationType. ValidateAndSuggest works on a JSON
 * round-trip copy and repairs the column first and then the activity, stopping at the first error.
 * The static Get* helpers supply the choices a settings editor can offer, and they use the same
 * type filter that the column suggestion uses.
 */
using System;
using System.Data;
using Newtonsoft.Json;
using System.Linq;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Model.English;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Helpers;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Calculators.SingleValue
{
    public class CalculatorSumEventColumnWithValue : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// Used only for TimeSpan columns, where it sets the unit of every summed value. Default
        /// Day means 36 hours adds 1.5.
        /// </summary>
        public TimeSpanDurationTypeEnum DurationType { get; set; } = TimeSpanDurationTypeEnum.Day;

        public CalculatorSumEventColumnWithValue()
        {
        }

        public CalculatorSumEventColumnWithValue(string eventColumnName, string activityValue)
        {
            this.EventColumnName = eventColumnName;
            this.ActivityValue = activityValue;
        }

        public string EventColumnName { get; set; }
        public string ActivityValue { get; set; }

        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Looks the name up only in the event table, so a case-level column of the same name
        /// counts as missing. A null name is checked as empty.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var retVal = new CalculatorResult(BlockResultTypeEnum.Success);
            if (!caseView.Log.EventTable.HasColumn(EventColumnName ?? string.Empty))
                return retVal.AddWarningMessage("Attribute " + EventColumnName + " doesn't exist");
            return retVal;
        }

        /// <summary>
        /// Returns null when a name is set but the event table lacks it. A null name or activity
        /// leaves its slot empty in the text.
        /// </summary>
        public string ToEnglish(SuperCaseView caseView)
        {
            const string action = "show";
            string columnName = null;
            if (EventColumnName != null)
            {
                var hasEventColumn = caseView.Log.EventTable.HasColumn(EventColumnName);
                if (hasEventColumn)
                {
                    var column = caseView.Log.EventTable.GetColumn(EventColumnName);
                    if (column != null)
                        columnName = ModelToEnglishHelper.ShowAttributeName(column);
                }
                else
                {
                    return null;
                }
            }

            string activity = null;
            if (ActivityValue != null)
            {
                activity = ModelToEnglishHelper.ShowActivityName(caseView, ActivityValue);
            }

            return $"{action} total {columnName} for activity {activity}";
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            // Unlike the single-column calculator, this rejects both null and empty names before
            // making any suggestion.
            if (string.IsNullOrEmpty(EventColumnName))
                return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings, "EventColumnName cannot be empty");

            var retVal = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);
            // The copy is made by round-tripping this instance's settings, so repairs touch only
            // the copy, and DurationType is kept too.
            var suggestedCalculator = new CalculatorSumEventColumnWithValue();
            suggestedCalculator.LoadSettingsFromText(this.SaveSettingsToString());

            // The column is fixed before the activity, and each step can set an error that ends
            // the method before later work is done.
            SuggestForAttributeColumnName(caseView, retVal, suggestedCalculator);
            if (retVal.HasError)
                return retVal;

            SuggestActivityValue(caseView, retVal, suggestedCalculator);
            if (retVal.HasError)
                return retVal;

            // The repaired settings are attached only when both suggestion steps pass without
            // error.
            retVal.SuggestedOperatorSettings = suggestedCalculator.SaveSettingsToString();
            return retVal;
        }

        private void SuggestForAttributeColumnName(SuperCaseView caseView, ValidationAndSuggestionReturn retVal, CalculatorSumEventColumnWithValue suggestedOperator)
        {
            var attributeNames = GetValidEventSuperColumns(caseView);

            // Candidates come from GetValidEventSuperColumns, which includes TimeSpan columns, so
            // a duration column is never replaced by a numeric one.
            var result = AttributeSuggestionHelper.SuggestAttribute(EventColumnName, attributeNames, "Activity Attribute");
            if (result.HasError)
            {
                retVal.ChangeResult(result.Result, result.ErrorMessage);
                return;
            }

            suggestedOperator.EventColumnName = result.SuggestedColumn.ColumnName ?? string.Empty;
            if (result.ValueWasChanged)
                retVal.AddChangedText(result.SuggestionText);
        }

        private void SuggestActivityValue(SuperCaseView caseView, ValidationAndSuggestionReturn retVal, CalculatorSumEventColumnWithValue suggestedFilter)
        {
            // A null activity is left as it is, and no suggestion is made for it.
            if (ActivityValue != null)
            {
                var activityNames = GetValidActivityInfos(caseView);

                var activityResult = ActivitySuggestionHelper.GetBestActivity(activityNames, ActivityValue, "Activity name");
                if (activityResult.HasError)
                {
                    retVal.ChangeResult(activityResult.Result, activityResult.ErrorMessage);
                    return;
                }
                // The activity is overwritten only when the helper reports a change, so an exact
                // match leaves the loaded value untouched.
                if (activityResult.ValueWasChanged)
                {
                    suggestedFilter.ActivityValue = activityResult.ActivityInfo.ActivityName;
                    retVal.AddChangedText(activityResult.SuggestionText);
                }
            }
        }

        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            if (caseView == null)
                throw new System.InvalidOperationException(
                    "CalculatorSumEventColumnWithValue cannot run: case view is null. Verify that the parent block executed successfully and emitted a populated case view.");
            if (caseView.CaseTable == null)
                throw new System.InvalidOperationException(
                    "CalculatorSumEventColumnWithValue cannot run: case view has no CaseTable. The parent block emitted an incomplete case view - re-run the parent block and verify it produced data.");
            if (caseView.Log == null)
                throw new System.InvalidOperationException(
                    "CalculatorSumEventColumnWithValue cannot run: case view has no Log reference. The parent block emitted an incomplete case view - re-run the parent block and verify it produced data.");
            if (caseView.Log.EventTable == null)
                throw new System.InvalidOperationException(
                    "CalculatorSumEventColumnWithValue cannot run: case view's Log has no EventTable. The dataset appears malformed - rebuild the event log and re-run.");

            // A failed validation returns EmptyResult, which carries the validation result along
            // with the zero value.
            var isValid = IsCaseViewValid(caseView);
            if (!isValid.IsOk)
                return EmptyResult(isValid);

            double totalValue = 0;
            // After validation the event table is known to have this name, so GetColumn has a
            // column to return here.
            var column = caseView.CaseTable.Log.EventTable.GetColumn(EventColumnName ?? string.Empty);
            switch (column.DataType)
            {
                case TypeEnum.Int32:
                case TypeEnum.Double:
                case TypeEnum.Int64:
                    var events = caseView.GetAllEvents();
                    // Events of other activities and events with a null cell are dropped before
                    // the sum. For example, matching values 4, null and 6 give 10.
                    totalValue = events.Where(e => e.Activity == ActivityValue && e.GetValue(EventColumnName) != null).Select(e => (double)e.GetValue(EventColumnName)).Sum();
                    break;

                case TypeEnum.TimeSpan:
                    var eventTimeSpans = caseView.GetAllEvents();
                    // The as cast turns any cell that isn't a TimeSpan into null, so HasValue
                    // drops it along with empty cells before conversion.
                    totalValue = eventTimeSpans.Select(e => new { e, eventValue = e.GetValue(EventColumnName) as TimeSpan? })
                        .Where(a => a.e.Activity == ActivityValue && a.eventValue.HasValue)
                        .Select(a => TimePeriod(a.eventValue.Value)).Sum();
                    break;
            }

            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message ?? "");
            }

            return new CalculatorOutputBase("CalculatorSumEventColumnWithValue", totalValue, null);
        }

        /// <summary>
        /// Seconds through Week use the fractional Total properties. Month and Year read only the
        /// whole Days part, so 36 hours counts as 1 day, and 73 days gives 0.2 of a year or 2.4
        /// months. An unlisted unit gives 0.
        /// </summary>
        private double TimePeriod(TimeSpan eventValue)
        {
            switch (DurationType)
            {
                case TimeSpanDurationTypeEnum.Seconds: return eventValue.TotalSeconds;

                case TimeSpanDurationTypeEnum.Minutes: return eventValue.TotalMinutes;
                case TimeSpanDurationTypeEnum.Hours: return eventValue.TotalHours;

                case TimeSpanDurationTypeEnum.Day: return eventValue.TotalDays;

                case TimeSpanDurationTypeEnum.Week: return eventValue.TotalDays / 7;

                case TimeSpanDurationTypeEnum.Month: return 12 * (eventValue.Days / 365.0);

                case TimeSpanDurationTypeEnum.Year: return (eventValue.Days / 365.0);
            }
            return 0;
        }

        private static CalculatorOutputBase EmptyResult(CalculatorResult result)
        {
            return new CalculatorOutputBase()
            { OperatorName = "CalculatorSumEventColumnWithValue", SingleValue = (float)0, Result = result };
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Text that deserializes to null leaves all three settings unchanged.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            CalculatorSumEventColumnWithValue calculatorAttributeSum = JsonConvert.DeserializeObject<CalculatorSumEventColumnWithValue>(text);
            if (calculatorAttributeSum != null)
            {
                this.ActivityValue = calculatorAttributeSum.ActivityValue;
                this.EventColumnName = calculatorAttributeSum.EventColumnName;
                this.DurationType = calculatorAttributeSum.DurationType;
            }
        }

        /// <summary>
        /// Same filter as GetValidEventSuperColumns, but it returns the names only, for lists that
        /// show text.
        /// </summary>
        public static string[] GetValidEventColumns(SuperCaseView caseView)
        {
            return caseView.CaseTable.Log.EventTable.ColumnList
                .Where(column => (column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.Int64 || column.DataType == TypeEnum.TimeSpan) && !column.Hidden)
                .Select(column => column.ColumnName)
                .ToArray();
        }

        public static SuperColumn[] GetValidEventSuperColumns(SuperCaseView caseView)
        {
            return caseView.CaseTable.Log.EventTable.ColumnList
                .Where(column => (column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.Int64 || column.DataType == TypeEnum.TimeSpan) && !column.Hidden)
                .ToArray();
        }

        /// <summary>
        /// Lists the seven units that TimePeriod converts, in order from smallest to largest.
        /// </summary>
        public static TimeSpanDurationTypeEnum[] GetValidDurationTypes()
        {
            return new TimeSpanDurationTypeEnum[] {
                TimeSpanDurationTypeEnum.Seconds,
                TimeSpanDurationTypeEnum.Minutes,
                TimeSpanDurationTypeEnum.Hours,
                TimeSpanDurationTypeEnum.Day,
                TimeSpanDurationTypeEnum.Week,
                TimeSpanDurationTypeEnum.Month,
                TimeSpanDurationTypeEnum.Year };
        }

        public static SuperActivityInfo[] GetValidActivityInfos(SuperCaseView caseView)
        {
            return caseView.GetAllActivityInfos();
        }

        /// <summary>
        /// Runs the activity frequency calculator over the view and returns its first table. A null
        /// result or null Tables gives an empty DataTable.
        /// </summary>
        public static DataTable GetValidActivityValues(SuperCaseView caseView)
        {
            CalculatorActivityFrequency activityFrequency = new CalculatorActivityFrequency();
            var set = activityFrequency.Calculate(caseView);
            return set?.Tables?[0] ?? new DataTable();
        }
    }
}
