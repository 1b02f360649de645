using System;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Helpers;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.English;
using valdetor.Engine.Model.Super;
using valdetor.Types;
using Newtonsoft.Json;
using Log = valdetor.SuperLogging.Log;

namespace valdetor.Engine.FilterAndCalculator.Filter.Event
{
    public class FilterEndsWith : IFilter
    {
        public event FilterProgressChangedEventHandler ProgressEvent;

        public string ColumnName { get; set; } = null;

        public string[] ColumnValues { get; set; } = null;

        public bool RemoveFilter { get; set; } = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="columnName">The Column Name on which to operate</param>
        /// <param name="columnValues">An array of values as an "or" condition</param>
        public FilterEndsWith(string columnName, string[] columnValues)
        {
            ColumnValues = columnValues;
            ColumnName = columnName;
        }

        /// <summary>
        /// For JSON use only
        /// </summary>
        public FilterEndsWith()
        {
        }

        /// <summary>
        /// Provide a plain English string that represents this filter
        /// eg. select cases which ended with Activity equal to Close Order
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public string ToEnglish(SuperCaseView caseView)
        {
            var selectRemove = RemoveFilter ? "remove" : "select";
            // When the log gives no display name, the raw column name is shown instead.
            var columnName = ColumnName == null ? null : caseView.Log.GetColumn(ColumnName).ShowAttributeName() ?? ColumnName;

            string valueString = null;
            if (ColumnValues != null)
            {
                var builder = new System.Text.StringBuilder();
                foreach (var value in ColumnValues)
                {
                    if (builder.Length > 0)
                        builder.Append(", ");
                    // Activity values use the case view's activity display; other columns use the
                    // value's generic display.
                    var keyString = ColumnName == caseView.Log.EventTable.ActivityColumnName ? caseView.ShowActivityName(value) : value.ShowValue();
                    builder.Append(keyString);
                }

                valueString = builder.ToString();
            }

            // For example, RemoveFilter false, column Activity and values A and B give "select
            // cases which ended with Activity equal to A, B".
            return $"{selectRemove} cases which ended with {columnName} equal to {valueString}";
        }

        /// <summary>
        /// Validate this object and it's settings can run against a sample caseView.
        /// This code will verify that the setting will not result in an error when used
        /// against the sample caseView passed in.
        /// An optional suggested filter object is also generated 
        /// which provides suggested operator settings that will be correct to use when running Filter method against provided SuperCaseView.
        /// </summary>
        /// <param name="caseView">Sample caseview this instance could run against</param>
        /// <returns>ValidationAndSuggestionReturn object which indicates the result and if there was no errors returns a new setting for this object that should work</returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            // These checks run before any lookup against the log, so an empty setting fails early
            // and gets no suggestion.
            if (string.IsNullOrEmpty(ColumnName))
                return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings, "ColumnName cannot be empty");

            if (ColumnValues == null || !ColumnValues.Any())
                return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings, "ColumnValues cannot be empty");


            ValidationAndSuggestionReturn retVal = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);

            var suggestedOperator = new FilterEndsWith();
            // The suggestion starts as a copy made by a save and load round trip, so changing it
            // leaves this instance's settings untouched.
            suggestedOperator.LoadSettingsFromText(SaveSettingsToString());

            void SuggestColumnName()
            {
                if (!caseView.Log.HasColumn(ColumnName))
                {
                    var possibleValues = SuperLog.GetStringAttributes(caseView, SourceEnum.Event);

                    var result = NameSuggestionHelper.SuggestColumn(ColumnName, possibleValues);

                    if (!result.HasError)
                    {
                        if (result.ValueWasChanged)
                            retVal.AddChangedText(result.SuggestionText);

                        suggestedOperator.ColumnName = result.SuggestedItem.ColumnName;
                    }
                    else
                        retVal.ChangeResult(result.Result, result.ErrorMessage);
                }
            }

            void SuggestColumnValue()
            {
                // Values are looked up under the suggested column name, which may already have
                // been corrected by SuggestColumnName. That is why the column step must run first.
                // The first column of the frequency table holds the candidate values.
                var existingValues = GetValidEventValues(caseView, suggestedOperator.ColumnName)?.AsEnumerable().Select(row => row.ItemArray[0].ToString()).ToArray()
                                     ?? new string[]{};

                // Suggestions are matched against the original ColumnValues, while the result is
                // written only to suggestedOperator.
                var result = NameSuggestionHelper.SuggestValues(ColumnValues, existingValues);
                if (!result.HasError)
                {
                    if (result.ValueWasChanged)
                    {
                        foreach (var text in result.SuggestionText)
                            retVal.AddChangedText(text);
                    }

                    //The value in the suggestedOperator object is by reference, so any changes there will set what retVal will be
                    suggestedOperator.ColumnValues = result.SuggestedItem.ToArray();
                }
                else
                    retVal.ChangeResult(result.Result, result.ErrorMessage);
            }

            // The column suggestion must run before the value suggestion, because the valid values
            // depend on the chosen column.
            SuggestColumnName();
            SuggestColumnValue();

            // The suggested settings are always returned as JSON, even when a step changed the
            // result to an error.
            retVal.SuggestedOperatorSettings = suggestedOperator.SaveSettingsToString();
            return retVal;
        }

        /// <summary>
        /// Filter the incoming SuperCaseView and return a filtered SuperCaseview
        /// </summary>
        /// <param name="caseView">SuperCaseView to be used in the filter calculation</param>
        /// <returns>A newly calculated SuperCaseView.</returns>
        public SuperCaseView Filter(SuperCaseView caseView)
        {
            // Filter throws on null settings, where ValidateAndSuggest returns a result instead.
            // An empty ColumnValues array is allowed here and selects no cases.
            if (ColumnName == null)
                throw new ArgumentNullException($"{nameof(ColumnName)} == null");

            if (ColumnValues == null)
                throw new ArgumentNullException($"{nameof(ColumnValues)} == null");

            // Only the last event of each case is tested, and a case with no events is never
            // selected. A value that is not a string, or is missing, gives null and that case is
            // never selected.
            var selectedCases = caseView.Rows.Select(c => (c, lastActivity: c.Events.LastOrDefault()?.GetValue(ColumnName) as string))
                    .Where(a => a.lastActivity != null && ColumnValues.Contains(a.lastActivity))
                    .Select(a => a.c);

            if (RemoveFilter)
            {
                // The selection is materialised once so Except compares against a fixed set
                // instead of re-running the lookup for every row. Except also drops duplicate rows
                // from the result.
                var selectedCasesArray = selectedCases.ToArray();
                var removedCases = caseView.Rows.Except(selectedCasesArray);

                return new SuperCaseView(caseView.CaseTable, removedCases);
            }

            return new SuperCaseView(caseView.CaseTable, selectedCases.ToArray());
        }

        /// <summary>
        /// Save this filter object to a string
        /// </summary>
        /// <returns></returns>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Loads previously saved setting into this object so it can be used to filter data.
        /// </summary>
        /// <param name="text">This is the data string that should come from the SaveSettingsToString method</param>
        /// <exception cref="ValdetorEngineException">If exception is thrown if the text string does not contain the expected data to load the object.</exception>
        public void LoadSettingsFromText(string text)
        {
            // A null result, for example from the JSON text "null", is turned into an engine
            // exception. Malformed JSON still throws from the deserializer.
            FilterEndsWith value = JsonConvert.DeserializeObject<FilterEndsWith>(text);
            if (value == null)
                throw new ValdetorEngineException("Failed to deserialize FilterEndsWith settings");

            ColumnName = value.ColumnName;
            ColumnValues = value.ColumnValues;
            RemoveFilter = value.RemoveFilter;
        }



        /// <summary>
        /// Get list of all event table columns that can be used in conjunction with this filter
        /// This method does not validate if, given a ColumnName this filter can run against the column 
        /// </summary>
        /// <param name="caseView">Sample caseview this instance could run against</param>
        /// <returns>string array of all column names</returns>
        public static string[] GetValidEventColumns(SuperCaseView caseView)
        {
            var eventTable = caseView.CaseTable.Log.EventTable;

            // Only visible string columns are offered, matching the 'as string' test in Filter.
            var possibleValues = eventTable.ColumnList.Where(column => column.DataType == TypeEnum.String && column.Hidden == false)
                .Select(column => column.ColumnName);

            return possibleValues.ToArray();
        }

        /// <summary>
        /// Get list of all event column values that can be used in conjunction with this filter
        /// </summary>
        /// <param name="caseView"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        /// <exception cref="ValdetorEngineException"></exception>
        public static DataTable GetValidEventValues(SuperCaseView caseView, string columnName)
        {
            var calculator = new Calculators.Frequency.CalculatorEndsWithFrequency(columnName);
            var calculatorOutput = calculator.Calculate(caseView);

            // Only the first table is used; a null output or one with no tables is reported as an
            // error.
            if (calculatorOutput?.Tables == null || calculatorOutput.Tables.Length == 0)
                throw new ValdetorEngineException("Calculate method returned no tables");

            return calculatorOutput.Tables[0];
        }

        public static Type GetValidEventType(string columnName, SuperCaseView caseView)
        {
            var type = caseView.CaseTable.Log.EventTable.GetColumn(columnName).GetLanguageType();

            return type;
        }

        public static dynamic ConvertToValidType(string columnName, dynamic eventValue, SuperCaseView caseView)
        {
            dynamic retVal;

            var type = caseView.CaseTable.Log.EventTable.GetColumn(columnName).GetLanguageType();

            // ChangeType throws when the value cannot be converted to the column's type.
            retVal = System.Convert.ChangeType(eventValue, type);

            return retVal;
        }

        public void SafelyFireProgressEvent(int percent)
        {
            try
            {
                // Values above 100 are clamped down to 100, while negative values are passed on
                // unchanged.
                if (percent > 100)
                    percent = 100;

                ProgressEvent?.Invoke(this, percent);
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message ?? "");
            }
        }
    }
}
