using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Super;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Calculators.Frequency;
using System.Data;

using System.Collections;

namespace valdetor.Engine.FilterAndCalculator.Filter.Event
{
    /// <summary>
    /// Filters all cases that start with the given event
    /// </summary>
    public class FilterStartsWith : IFilter
    {
        #region IFilter

        /// <summary>
        /// The event that allows the filter to communicate the progress
        /// </summary>
        public event FilterProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// The column name to use to filter.
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// The values to filter on.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> ColumnValues { get; set; }

        /// <summary>
        /// Inverts the filter
        /// </summary>
        public bool RemoveFilter { get; set; }

        /// <summary>
        /// Creates a new instance of the filter
        /// </summary>
        /// <param name="columnName">The name of column used for the filter.</param>
        /// <param name="columnValues">The values to filter on.</param>
        public FilterStartsWith(string columnName, string[] columnValues)
        {
            this.ColumnValues = columnValues;
            this.ColumnName = columnName;
        }

        /// <summary>
        /// Creates a new instance of the filter
        /// </summary>
        public FilterStartsWith()
        {
        }

        /// <summary>
        /// Converts the filter into an english string.
        /// </summary>
        /// <param name="caseView">The case view used to make conversions for translations.</param>
        /// <returns>The string with the english translation of the filter.</returns>
        public string ToEnglish(SuperCaseView caseView)
        {
            return (null);
        }

        /// <summary>
        /// Determines if the filter is valid and suggests a new filter if required.
        /// </summary>
        /// <param name="caseView">The filter used to validate the filtration object details.</param>
        /// <returns>A ValidationReturn object.</returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }


        /// <summary>
        /// The main code that does the filtration
        /// </summary>
        /// <param name="caseView">The source case view to be filtered</param>
        /// <returns>A filtered case view</returns>
        public SuperCaseView Filter(SuperCaseView caseView)
        {
            // Both settings must be set before filtering, because the parameterless constructor
            // leaves them null.
            if (ColumnName == null)
            {
                throw new ArgumentNullException("ColumnName == null");
            }
            if (ColumnValues == null)
            {
                throw new ArgumentNullException("ColumnValues == null");
            }

            // Filter the cases


            var initialQuery = caseView.Rows.Select(c => new
            {
                c,
                firstActivity = c.Events.FirstOrDefault()?.GetValue(ColumnName) as string
            }).Where(a => a.firstActivity != null && ColumnValues.Contains(a.firstActivity))
                .Select(a => a.c);


            // Inverted mode returns every case that does not match. Except also returns each
            // remaining row only once.
            if (RemoveFilter)
            {
                // ToArray runs the match query once, so Except compares against a fixed set of
                // rows.
                var query = caseView.Rows.Except(initialQuery.ToArray());
                return new SuperCaseView(caseView.CaseTable, query);
            }
            else
            {
                // Matching rows keep the order they have in the source view.
                return new SuperCaseView(caseView.CaseTable, initialQuery.ToArray());
            }
        }

        #endregion

        #region Settings

        /// <summary>
        /// Saves the filter settings to a json string
        /// </summary>
        /// <returns>Returns a string containing the Filter settings as a json string</returns>
        public string SaveSettingsToString()
        {
            return valdetor.Engine.Helpers.ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Loads the filter settings from a string
        /// </summary>
        /// <param name="text"></param>
        /// <returns>Returns a filter object with the filter set according to the Json string</returns>
        public void LoadSettingsFromText(string text)
        {
            var deserializedObject = Newtonsoft.Json.JsonConvert.DeserializeObject<FilterStartsWith>(text);
            if (deserializedObject == null)
            {
                throw new valdetor.Types.ValdetorEngineException("Failed to deserialize FilterStartsWith settings");
            }
            ColumnName = deserializedObject.ColumnName;
            // The deserialized values collection is taken over as is, and the subscribers of this
            // instance are kept.
            ColumnValues = deserializedObject.ColumnValues;
            RemoveFilter = deserializedObject.RemoveFilter;
        }

        #endregion

        #region Additional Stuff

        /// <summary>
        /// Gets the list of valid columns for the given events
        /// </summary>
        /// <param name="caseView">The case view to use to determine the valid columns.</param>
        /// <returns>An array containing the string values</returns>
        public static string[] GetValidEventColumns(SuperCaseView caseView)
        {
            var eventTable = caseView.CaseTable.Log.EventTable;
            // Only visible string columns are offered, which matches the string cast used when
            // filtering.
            return (eventTable.ColumnList.Where(column => column.DataType == valdetor.Engine.Model.TypeEnum.String && column.Hidden == false).Select(column => column.ColumnName).ToArray());
        }


        /// <summary>
        /// returns a list of all the valid values for the event column
        /// </summary>
        /// <param name="caseView">The input case view to use to get the event list.</param>
        /// <param name="columnName">Then name of the column for which the values should be returned.</param>
        /// <returns>A dataTable containing the results as strings, there is a column with EventText string and a column with the ColumnValue</returns>
        public static System.Data.DataTable GetValidEventValues(SuperCaseView caseView, string columnName)
        {
            CalculatorStartsWithFrequency calculator = new CalculatorStartsWithFrequency(columnName);
            var result = calculator.Calculate(caseView);
            // A missing or empty table set raises an engine exception instead of returning null.
            if (result?.Tables == null || result.Tables.Length == 0)
            {
                throw new valdetor.Types.ValdetorEngineException("Calculate method returned no tables");
            }

            return result.Tables[0];
        }

        /// <summary>
        /// Returns the type of the event value, so an appropriate way of representing it can be chosen
        /// </summary>
        /// <param name="columnName">The name of the column in the event to evaluate the type for.</param>
        /// <param name="caseView">The cae view to use to determine the valid column and type.</param>
        /// <returns></returns>
        public static System.Type GetValidEventType(string columnName, SuperCaseView caseView)
        {
            var log = caseView.CaseTable.Log;
            // GetColumn is called with the caller's column name without any check on that name.
            return log.EventTable.GetColumn(columnName).GetLanguageType();
        }

        /// <summary>
        /// Converts the string event value to the appropriate type based on the column name
        /// </summary>
        /// <param name="columnName">The name of the column in the event to convert the value for.</param>
        /// <param name="eventValue">The input value in string form for the text.</param>
        /// <param name="caseView">The case view to use to determine the target types for conversion of the data.</param>
        /// <returns></returns>
        public static object ConvertToValidType(string columnName, object eventValue, SuperCaseView caseView)
        {
            var log = caseView.CaseTable.Log;
            var targetType = log.EventTable.GetColumn(columnName).GetLanguageType();

            // Convert.ChangeType throws when the value cannot be converted to the column type, and
            // also when a null value is converted to a value type.
            return Convert.ChangeType(eventValue, targetType);
        }

        #endregion

        #region Events

        /// <summary>
        /// Fires a progress event, ensuring the percent is at mximum 100, and catches any exceptions thrown
        /// </summary>
        /// <param name="percent">The percentage complete for the filter</param>
        public void SafelyFireProgressEvent(int percent)
        {
            try
            {
                if (percent > 100)
                {
                    percent = 100;
                }
                // Percent is capped at 100 before the handlers are called, and handler exceptions
                // are logged below.
                ProgressEvent?.Invoke(this, percent);
            }
            catch (Exception ex)
            {
                valdetor.SuperLogging.Log.Error(ex, ex.Message ?? "");
            }
        }
        #endregion
    }
}
