/*
 * Computes the median of one numeric or duration log column over a case view. IsCaseViewValid
 * requires a non-empty name, an existing column and an Int32, Double or TimeSpan type. Calculate
 * runs that check first, then gathers the non-null values either from case rows or from all
 * events, depending on the column's Source. It passes them as an array to the Median extension,
 * keeping TimeSpan values apart from doubles. ValidateAndSuggest follows the
 * JSON-clone-and-suggest pattern over GetValidSuperColumns, and a progress event reports 100 when
 * the calculation finishes.
 */
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Helpers;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.English;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using Newtonsoft.Json;
using valdetor.SuperLogging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculators.SingleValue
{
    /// <summary>
    /// Single-value calculator whose one setting, AttributeColumnName, is resolved against
    /// caseView.Log on each call.
    /// </summary>
    public class CalculatorAttributeMedian : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// Lets callers set the column in one step instead of assigning AttributeColumnName
        /// afterwards.
        /// </summary>
        public CalculatorAttributeMedian(string attributeColumnName)
        {
            AttributeColumnName = attributeColumnName;
        }

        /// <summary>
        /// Used by ValidateAndSuggest to build the working copy, and available to JsonConvert when
        /// it deserializes settings.
        /// </summary>
        public CalculatorAttributeMedian() { }

        private const string calculatorName = "CalculatorAttributeMedian";
        public string AttributeColumnName { get; set; }

        public event CalculateProgressChangedEventHandler ProgressEvent;

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {

            var retVal = new CalculatorResult(BlockResultTypeEnum.Success);

            if (string.IsNullOrEmpty(AttributeColumnName))
            {
                retVal.AddErrorMessage("CalculatorAttributeMedian - AttributeColumnName is empty");
                return retVal;
            }

            // Unlike a data-type mismatch, an unknown name fails here before the type switch.
            var column = caseView.Log.GetColumn(AttributeColumnName);
            if (column == null)
            {
                retVal.AddErrorMessage("CalculatorAttributeMedian - AttributeColumnName = " + AttributeColumnName + " is not valid");
                return retVal;
            }
            // Only Int32, Double and TimeSpan pass; DateTime, text and any other type produce an
            // error, so Calculate never sees them.
            switch (column.DataType)
            {
                case valdetor.Engine.Model.TypeEnum.Int32:
                case valdetor.Engine.Model.TypeEnum.Double:
                case valdetor.Engine.Model.TypeEnum.TimeSpan:
                {
                    break;
                }
                default:
                {
                    retVal.AddErrorMessage("CalculatorAttributeMedian - AttributeColumnName = " + AttributeColumnName + " data type is not valid");
                    return retVal;
                }
            }

            return retVal;
        }

        public string ToEnglish(SuperCaseView caseView)
        {

            // With a null name the result is "show median " with nothing after it, since
            // concatenating a null string adds nothing.
            string attributeName = null; 
            if (AttributeColumnName != null)
            {
                attributeName = ModelToEnglishHelper.ShowAttributeName(caseView.Log.GetColumn(AttributeColumnName));
            }
            return "show median " + attributeName;
        }

        /// <summary>
        /// Validates the calculator settings and provides suggestions for a given case view.
        /// </summary>
        /// <param name="caseView">The case view to validate against.</param>
        /// <returns>A ValidationAndSuggestionReturn with the validation results.</returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            // Check if AttributeColumnName is configured
            if (string.IsNullOrEmpty(AttributeColumnName))
            {
                // An empty name returns InvalidSettings at once, with no suggested settings.
                return new ValidationAndSuggestionReturn(
                    ValidationAndSuggestionResultEnum.InvalidSettings,
                    "AttributeColumnName cannot be empty"
                );
            }

            // Initialize success result
            var retVal = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);

            // Create working copy for suggestions
            var suggestedCalculator = new CalculatorAttributeMedian();
            // The JSON round trip yields an independent copy, so suggestions never alter this
            // instance.
            suggestedCalculator.LoadSettingsFromText(this.SaveSettingsToString());

            // Validate and suggest for AttributeColumnName
            SuggestForAttributeColumnName(caseView, retVal, suggestedCalculator);
            if (retVal.HasError)
            {
                return retVal;
            }

            // Serialize the suggested settings
            retVal.SuggestedOperatorSettings = suggestedCalculator.SaveSettingsToString();

            return retVal;
        }

        /// <summary>
        /// Suggests an appropriate value for AttributeColumnName based on the available log columns.
        /// </summary>
        /// <param name="caseView">The case view containing the log schema.</param>
        /// <param name="retVal">The validation and suggestion result to update.</param>
        /// <param name="suggestedOperator">The operator to update with the suggested value.</param>
        private void SuggestForAttributeColumnName(SuperCaseView caseView, ValidationAndSuggestionReturn retVal, CalculatorAttributeMedian suggestedOperator)
        {
            // Get candidate columns (CalculatorAttributeMedian only works with numeric and duration columns)
            var candidates = GetValidSuperColumns(caseView);

            // Call the generic suggestion helper
            var result = AttributeSuggestionHelper.SuggestAttribute(
                this.AttributeColumnName,
                candidates,
                "Attribute");

            // Helper errors are copied into retVal and the copy is left unchanged, so
            // ValidateAndSuggest returns without SuggestedOperatorSettings.
            if (result.HasError)
            {
                retVal.ChangeResult(result.Result, result.ErrorMessage);
                return;
            }

            suggestedOperator.AttributeColumnName = result.SuggestedColumn.ColumnName;
            // Change text is recorded only when the helper replaced the configured name.
            if (result.ValueWasChanged)
            {
                retVal.AddChangedText(result.SuggestionText);
            }
        }

        /// <summary>
        /// Returns the median boxed as a double or TimeSpan, or an output carrying the failed
        /// validation result.
        /// </summary>
        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            var result = IsCaseViewValid(caseView);
            if (!result.IsOk)
            {
                return new CalculatorOutputBase(calculatorName, null)
                {
                    Result = result
                };
            }
            // Overwritten in every branch below, because validation has already limited the data
            // type to the three types handled.
            object retVal = 0;

            var column = caseView.Log.GetColumn(AttributeColumnName);
            // Throws instead of returning an error output if the lookup yields null even though
            // validation found the column.
            ArgumentNullException.ThrowIfNull(column, nameof(column));
            // Case-sourced columns hold one value per case row; otherwise every event from
            // GetAllEvents() contributes a value.
            if (column.Source == SourceEnum.Case)
            {
                if (column.DataType == TypeEnum.TimeSpan)
                {
                    // The null-coalescing fallback is never used here, because validation has
                    // already rejected an empty name.
                    retVal = caseView.GetNonNullValues<TimeSpan>(AttributeColumnName ?? string.Empty).ToArray().Median();
                }
                else
                {
                    // Reads each case row's cell by column name into a list sized to the row
                    // count, keeping only non-null cells.
                    var eventIndexes = caseView.Rows;
                    var values = new List<double>(eventIndexes.Count);
                    var length = eventIndexes.Count;
                    for (var i = 0; i < length; i++)
                    {
                        var eventIndex = eventIndexes[i];
                        var value = eventIndex.GetValue(AttributeColumnName);
                        // Nulls are dropped, so for 4, null, 1, 9 the array passed to Median is
                        // [4, 1, 9].
                        if (value != null)
                            values.Add((double)value);

                    }

                    var dataArray = values.ToArray();
                    retVal = dataArray.Median();
                }   
            }
            else
            {
                if (column.DataType == TypeEnum.TimeSpan)
                {
                    // Event-level durations; the "as TimeSpan?" cast turns non-TimeSpan cells into
                    // null, so they are skipped.
                    var caseEvents = caseView.GetAllEvents();
                    var values = new List<TimeSpan>(caseEvents.Length);
                    var length = caseEvents.Length;
                    for (var i = 0; i < length; i++)
                    {
                        var caseEvent = caseEvents[i];
                        var value = caseEvent.GetValue(AttributeColumnName) as TimeSpan?;
                        if (value != null)
                            values.Add((TimeSpan)value);

                    }

                    var dataArray = values.ToArray();
                    retVal = dataArray.Median();
                }
                else
                {
                    // Event-level numbers use the same non-null filter as the case-row loop before
                    // Median is applied.
                    var caseEvents = caseView.GetAllEvents();
                    var values = new List<double>(caseEvents.Length);
                    var length = caseEvents.Length;
                    for (var i = 0; i < length; i++)
                    {
                        var caseEvent = caseEvents[i];
                        var value = caseEvent.GetValue(AttributeColumnName);
                        if (value != null)
                            values.Add((double)value);
                        
                    }
                    var dataArray = values.ToArray();
                    retVal = dataArray.Median();
                }

            }
            
            // A throwing progress handler is logged and swallowed, so the median is still
            // returned.
            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message ?? "");
            }

            return new CalculatorOutputBase(calculatorName, retVal);
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Unlike a silent no-op, a null deserialization result raises ArgumentException, and only
        /// AttributeColumnName is copied.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            var loadData = JsonConvert.DeserializeObject<CalculatorAttributeMedian>(text);
            if (loadData == null)
                throw new ArgumentException("Failed to deserialize CalculatorAttributeMedian settings");
            this.AttributeColumnName = loadData.AttributeColumnName;
        }

        /// <summary>
        /// DateTime columns are excluded, matching the types IsCaseViewValid accepts; hidden
        /// columns are left out as well.
        /// </summary>
        public static string[] GetValidColumns(SuperCaseView caseView)
        {
            return caseView.Log.GetAllColumns().
                Where(column => (column.DataType == TypeEnum.Int32 ||
                    column.DataType == TypeEnum.Double ||
                    column.DataType == TypeEnum.Double ||
                    column.DataType == TypeEnum.Double ||
                    column.DataType == TypeEnum.TimeSpan) &&
                    column.Hidden == false).
                Select(column => column.ColumnName).ToArray();
        }

        /// <summary>
        /// Gets valid SuperColumn objects for use with the attribute suggestion helper.
        /// </summary>
        /// <param name="caseView">The case view to get columns from.</param>
        /// <returns>Array of valid SuperColumn objects.</returns>
        public static SuperColumn[] GetValidSuperColumns(SuperCaseView caseView)
        {
            // Returns the column objects for AttributeSuggestionHelper, filtered the same way as
            // GetValidColumns.
            return caseView.Log.GetAllColumns().
                Where(column => (column.DataType == TypeEnum.Int32 ||
                    column.DataType == TypeEnum.Double ||
                    column.DataType == TypeEnum.Double ||
                    column.DataType == TypeEnum.Double ||
                    column.DataType == TypeEnum.TimeSpan) &&
                    column.Hidden == false).ToArray();
        }
    }
}
