using valdetor.Engine.FilterAndCalculator.Helpers;
using valdetor.Engine.FilterAndCalculator.Helpers.Suggestions;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.English;
using valdetor.Engine.Model.Super;
using valdetor.Types;
using Newtonsoft.Json;
using valdetor.SuperLogging;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Filter
{
    /// <summary>
    /// Filters the current Cases based on the Event Attributes in the SuperLog events to make sure that not all the values are the same for a case.
    /// If all the values are the same then the Case is removed from the list.
    /// </summary>
    public class FilterEventAttributesNotAllTheSame : IFilter
    {
        /// <value>Name of the SuperColumn in the EventTable where the Cases will be removed from the CaseTable.</value>
        public string EventColumnName { get; set; } = string.Empty;

        /// <summary>
        /// Constructor that takes the event column name as an input.
        /// </summary>
        /// <param name="eventColumnName">Name of the SuperColumn in the EventTable where the Cases will be removed from the CaseTable.</param>
        public FilterEventAttributesNotAllTheSame(string eventColumnName)
        {
            EventColumnName = eventColumnName;
        }

        /// <summary>
        /// Parameterless constructor used for generic construction.
        /// </summary>
        public FilterEventAttributesNotAllTheSame()
        { }

        /// <summary>
        /// The text reads "select cases with changed values of" and the column's display name,
        /// falling back to the raw setting when no display name comes back.
        /// </summary>
        public string ToEnglish(SuperCaseView caseView)
        {
            var rule = "select";

            var columnName = ModelToEnglishHelper.ShowAttributeName(caseView.Log.GetColumn(EventColumnName)) ?? EventColumnName;

            return $"{rule} cases with changed values of {columnName}";
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            if (string.IsNullOrEmpty(EventColumnName))
            {
                return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings, "EventColumnName cannot be empty");
            }

            var returnResult = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);

            // Suggestions go onto a copy made by a save and load round trip, so validating never
            // changes this filter's own settings.
            var operatorToUpdate = new FilterEventAttributesNotAllTheSame();
            operatorToUpdate.LoadSettingsFromText(SaveSettingsToString());

            var validEventColumns = GetValidEventColumns(caseView);

            // Only visible event columns of the accepted data types may be suggested, so a hidden
            // column name never survives validation.
            var eventColumnNameSuggestion = NameSuggestionHelper.SuggestColumn(EventColumnName, validEventColumns, nameof(EventColumnName));
            if (!eventColumnNameSuggestion.HasError)
            {
                if (eventColumnNameSuggestion.ValueWasChanged)
                {
                    returnResult.AddChangedText(eventColumnNameSuggestion.SuggestionText);
                }

                operatorToUpdate.EventColumnName = eventColumnNameSuggestion.SuggestedItem.ColumnName;
            }
            else
            {
                // On a failed lookup the copy keeps the original column name, so the suggested
                // settings still hold what the user typed.
                returnResult.ChangeResult(eventColumnNameSuggestion.Result, eventColumnNameSuggestion.ErrorMessage);
            }

            returnResult.SuggestedOperatorSettings = operatorToUpdate.SaveSettingsToString();

            return returnResult;
        }

        /// <summary>
        /// This will filter the incoming Case list leaving only the Cases that pass this filter test.  The output will be
        /// a new Case list with only the Cases that pass the test.
        /// </summary>
        /// <param name="sourceView">The source Case list in which to create an output list that includes Cases that pass the filter test.</param>
        /// <returns>Returns a new list of Cases that pass the filter test.</returns>
        public SuperCaseView Filter(SuperCaseView sourceView)
        {
            // The new view shares the source CaseTable but starts with no rows, so the source
            // view's row list is left untouched.
            var returnLog = new SuperCaseView(sourceView.CaseTable);

            // First get the rows with the not null values
            var rowsWithNotNullsValues = sourceView.Rows
                .Select(c => new { c, notNulValues = c.Events.Where(e => e.GetValue(EventColumnName) != null).Select(e => e.GetValue(EventColumnName)) })
                .Where(a => a.notNulValues != null)
                .Select(a => new { a, first = a.notNulValues?.FirstOrDefault() })
                .Where(a => a.first != null && !a.a.notNulValues.All(s => s == a.first))
                .Select(a => a.a.c);

            // Null values are skipped, so a case passes only when its non-null values hold at
            // least two distinct ones. With A, null, A it is dropped, with A, null, B it is kept,
            // and a case with no non-null values is always dropped.
            returnLog.Rows.AddRange(rowsWithNotNullsValues.ToArray());

            return returnLog;
        }

        public static string[] GetValidEventColumnNames(SuperCaseView caseView)
        {
            return GetValidEventColumns(caseView).Select(a => a.ColumnName).ToArray();
        }

        /// <summary>
        /// Only visible event columns of text, date, boolean and numeric types can be chosen for
        /// this filter.
        /// </summary>
        public static SuperColumn[] GetValidEventColumns(SuperCaseView caseView)
        {
            return
                caseView.CaseTable.Log.EventTable.ColumnList
                    .Where(column => (column.DataType == TypeEnum.TextType ||
                    column.DataType == TypeEnum.DateTimeType ||
                    column.DataType == TypeEnum.BooleanType ||
                    column.DataType == TypeEnum.RealType ||
                    column.DataType == TypeEnum.CurrencyType ||
                    column.DataType == TypeEnum.NumericType ||
                    column.DataType == TypeEnum.SmallIntegerType ||
                    column.DataType == TypeEnum.IntegerType) && !column.Hidden).ToArray();
        }
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        public void LoadSettingsFromText(string text)
        {
            // The whole object is deserialized but only EventColumnName is copied, so the JSON is
            // expected to come from SaveSettingsToString.
            var settings = JsonConvert.DeserializeObject<FilterEventAttributesNotAllTheSame>(text);
            if (settings == null)
            {
                throw new ValdetorEngineException("Failed to deserialize FilterEventAttributesNotAllTheSame settings");
            }
            this.EventColumnName = settings.EventColumnName;
        }

        public event FilterProgressChangedEventHandler? ProgressEvent;

        /// <summary>
        /// Fires the progress event and protects the method that calls it from that the ProgressEvent throwing an exception. A
        /// very bad thing as the engine code would all of a sudden think it has failed.
        /// </summary>
        /// <param name="percent">The progress percentage number from 0 to 100.</param>
        public void SafelyFireProgressEvent(int percent)
        {
            try
            {
                // Values above 100 are clamped, and negative values pass through unchanged.
                if (percent > 100)
                    percent = 100;
                ProgressEvent?.Invoke(this, percent);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message ?? "");
            }
        }
    }
}
