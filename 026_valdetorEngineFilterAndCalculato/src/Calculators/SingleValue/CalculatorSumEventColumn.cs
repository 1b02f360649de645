/*
 * Sums one numeric column across a case view and returns the total as a single value. Calculate
 * picks its rows by where the column lives: with a case-level column it adds one value per case
 * row, and otherwise it adds one value per event. IsCaseViewValid gates Calculate, so a missing
 * name or column gives 0 instead of a sum. ValidateAndSuggest works on a copy made by a
 * save-and-load round trip of the JSON settings, repairs the column name against the numeric
 * attributes, and returns the repaired settings without changing this instance.
 */
using System;
using System.Data;
using Newtonsoft.Json;
using System.Linq;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Model.English;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Helpers;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Calculators.SingleValue
{
    public class CalculatorSumEventColumn : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// Defaults to empty. IsCaseViewValid rejects an empty name as an error, and
        /// LoadSettingsFromText falls back to empty when the text gives no object.
        /// </summary>
        public string EventColumnName { get; set; } = string.Empty;

        public CalculatorSumEventColumn(string columnName)
        {
            EventColumnName = columnName;
        }

        public CalculatorSumEventColumn()
        {
        }

        /// <summary>
        /// Calculate raises this only once, with 100, after the sum is finished, so subscribers see
        /// no partial progress.
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Checks run in order and the first failure returns: a null or empty name is an error, and
        /// a name that the Log doesn't have is only a warning.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var retVal = new CalculatorResult(BlockResultTypeEnum.Success);
            if (string.IsNullOrEmpty(EventColumnName))
                return retVal.AddErrorMessage("CalculatorSumEventColumn - ColumnName must be set.");
            if (!caseView.Log.HasColumn(EventColumnName))
                return retVal.AddWarningMessage("CalculatorSumEventColumn - ColumnName: " + EventColumnName + " couldn't be found.");
            return retVal;
        }

        /// <summary>
        /// When the name is null or the column isn't found, columnName stays null, and
        /// interpolating null adds nothing, so the text ends after "show total ".
        /// </summary>
        public string ToEnglish(SuperCaseView caseView)
        {
            string columnName = null;
            if (EventColumnName != null)
            {
                var column = caseView.Log.GetColumn(EventColumnName);
                if (column != null)
                    columnName = ModelToEnglishHelper.ShowAttributeName(column);
            }

            return $"show total {columnName}";
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            // Only null is rejected here. An empty name goes on to the suggestion step, which then
            // picks a column.
            if (EventColumnName == null)
                return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings, "EventColumnName can't be empty");

            var retVal = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);
            // The copy starts from this instance's own serialized settings, so the suggestion
            // changes only the copy and the caller's calculator stays as it was.
            CalculatorSumEventColumn suggestedOperator = new CalculatorSumEventColumn();
            suggestedOperator.LoadSettingsFromText(this.SaveSettingsToString());

            SuggestColumnName(caseView, suggestedOperator, retVal);
            retVal.SuggestedOperatorSettings = suggestedOperator.SaveSettingsToString();

            return retVal;
        }

        private void SuggestColumnName(SuperCaseView caseView, CalculatorSumEventColumn suggestedOperator, ValidationAndSuggestionReturn retVal)
        {
            // Candidates are limited to the numeric attributes, because only those can be summed.
            var columns = SuperLog.GetNumericAttributes(caseView, null);

            var result = AttributeSuggestionHelper.SuggestAttribute(EventColumnName, columns, "Attribute");
            if (result.HasError)
            {
                retVal.ChangeResult(result.Result, result.ErrorMessage);
                return;
            }

            // A suggested column with no name becomes empty rather than null, which keeps the
            // saved settings consistent with the property default.
            suggestedOperator.EventColumnName = result.SuggestedColumn.ColumnName ?? string.Empty;
            if (result.ValueWasChanged)
                retVal.AddChangedText(result.SuggestionText);
        }

        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            if (caseView == null)
                throw new System.InvalidOperationException(
                    "CalculatorSumEventColumn cannot run: case view is null. Verify that the parent block executed successfully and emitted a populated case view.");
            if (caseView.CaseTable == null)
                throw new System.InvalidOperationException(
                    "CalculatorSumEventColumn cannot run: case view has no CaseTable. The parent block emitted an incomplete case view - re-run the parent block and verify it produced data.");
            if (caseView.Log == null)
                throw new System.InvalidOperationException(
                    "CalculatorSumEventColumn cannot run: case view has no Log reference. The parent block emitted an incomplete case view - re-run the parent block and verify it produced data.");
            if (caseView.Log.EventTable == null)
                throw new System.InvalidOperationException(
                    "CalculatorSumEventColumn cannot run: case view's Log has no EventTable. The dataset appears malformed - rebuild the event log and re-run.");
            // Once the structural checks pass, a failed validation returns a zero total instead of
            // throwing.
            if (!IsCaseViewValid(caseView).IsOk)
                return new CalculatorOutputBase("CalculatorSumEventColumn", 0, null);

            double totalValue = 0;
            var column = caseView.CaseTable.Log.GetColumn(EventColumnName);
            // A column that can't be resolved, or one whose type isn't Int32, Double or Int64,
            // skips the switch and leaves totalValue at 0.
            if (column != null)
            {
                // Case-level columns hold one value per case, so summing events would count a
                // case's value once for each of its events.
                if (column.Source == SourceEnum.Case)
                {
                    switch (column.DataType)
                    {
                        case TypeEnum.Int32:
                        case TypeEnum.Double:
                        case TypeEnum.Int64:
                            double total = 0;
                            var cases = caseView.Rows;
                            for (int i = 0; i < cases.Count; i++)
                            {
                                var row = cases[i];
                                var value = row.GetValue(EventColumnName);
                                // Null cells are skipped, so a case with no value adds nothing.
                                // For example, values 2, null and 3.5 give 5.5.
                                if (value != null)
                                    total += (double)value;
                            }
                            totalValue = total;
                            break;
                    }
                }
                else
                {
                    switch (column.DataType)
                    {
                        case TypeEnum.Int32:
                        case TypeEnum.Double:
                        case TypeEnum.Int64:
                            double total = 0;
                            var events = caseView.GetAllEvents();
                            foreach (var row in events)
                            {
                                var value = row.GetValue(EventColumnName);
                                if (value != null)
                                    total += (double)value;
                            }
                            totalValue = total;
                            break;
                    }
                }
            }

            // A subscriber that throws is logged and swallowed, so the computed total is still
            // returned.
            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message ?? "");
            }

            return new CalculatorOutputBase("CalculatorSumEventColumn", totalValue, null);
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        public void LoadSettingsFromText(string text)
        {
            // If the text deserializes to null, the name becomes empty instead of keeping its
            // previous value.
            CalculatorSumEventColumn calculatorAttributeSum = JsonConvert.DeserializeObject<CalculatorSumEventColumn>(text);
            this.EventColumnName = calculatorAttributeSum?.EventColumnName ?? string.Empty;
        }

        /// <summary>
        /// Offers the visible columns of Double, Int32 or Int64 type, and returns an empty string
        /// for any column without a name.
        /// </summary>
        public static string[] GetValidColumns(SuperCaseView caseView)
        {
            return caseView.Log.GetAllColumns().Where(column => (column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.Int64) && !column.Hidden).Select(column => column.ColumnName ?? string.Empty).ToArray();
        }
    }
}
