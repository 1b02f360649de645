/*
 * Finds the largest value of one configured log column across a case view and returns it, tagged
 * with the calculator name, in a CalculatorOutputBase. Calculate runs IsCaseViewValid first, then
 * looks up the column and picks one of twelve loops. The loop depends on the data type (Int32 and
 * Double read as double, DateTime, TimeSpan), on whether the column's Source is Case (walk
 * caseView.Rows) or not (walk GetAllEvents()), and on whether it is calculated (read through the
 * row) or stored (read by row index). Null cells are skipped, and when nothing non-null remains a
 * Success result with a null value comes back. ValidateAndSuggest works on a JSON-cloned copy,
 * lets AttributeSuggestionHelper choose among GetValidSuperColumns, and returns the copy's
 * serialized settings.
 */
using valdetor.Engine.Helpers;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.English;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using Newtonsoft.Json;
using valdetor.SuperLogging;
using valdetor.Engine.Helpers;
using System;
using System.Linq;
using System.Data;

namespace valdetor.Engine.FilterAndCalculator.Calculators.SingleValue
{
    /// <summary>
    /// Single-value calculator; its only own setting is AttributeColumnName, and each call
    /// re-resolves that name against caseView.Log.
    /// </summary>
    public class CalculatorAttributeMax : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// Passed to every CalculatorOutputBase this class builds, so a consumer can tell which
        /// calculator produced the output.
        /// </summary>
        private const string calculatorName = "CalculatorAttributeMax";
        public string AttributeColumnName { get; set; }

        /// <summary>
        /// Raised with 100 only on the path that reaches the end of Calculate; early returns for
        /// invalid input or no values do not raise it.
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Returns an error for an empty name and a warning for an unknown column, with no
        /// data-type check; Calculate relies on the IsOk flag of the result.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {

            var retVal = new CalculatorResult(BlockResultTypeEnum.Success);

            if (string.IsNullOrEmpty(AttributeColumnName))
            {
                retVal.AddErrorMessage("CalculatorAttributeMax - AttributeColumnName is empty");
                return retVal;
            }

            // A missing column is only a warning here, so Calculate may still run and then hits
            // the null-column branch that returns an Error output.
            if (!caseView.Log.HasColumn(AttributeColumnName))
            {
                retVal.AddWarningMessage("CalculatorAttributeMax - AttributeColumnName = " + AttributeColumnName + " doesn't exist");
                return retVal;
            }

            return retVal;
        }

        /// <summary>
        /// Returns null when no name is set or the column is absent; otherwise it returns "show max
        /// " followed by the display name from ModelToEnglishHelper.
        /// </summary>
        public string ToEnglish(SuperCaseView caseView)
        {

            if (AttributeColumnName == null)
            {
                return null;
            }

            var column = caseView.Log.GetColumn(AttributeColumnName);

            if (column == null)
            {
                return null;
            }
            string attributeName = ModelToEnglishHelper.ShowAttributeName(column);
            return "show max " + attributeName;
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
                // An empty name stops here with InvalidSettings and no suggested settings, because
                // the helper has nothing to match against.
                return new ValidationAndSuggestionReturn(
                    ValidationAndSuggestionResultEnum.InvalidSettings,
                    "AttributeColumnName cannot be empty"
                );
            }

            // Initialize success result
            var retVal = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);

            // Create working copy for suggestions
            var suggestedCalculator = new CalculatorAttributeMax();
            // Round-tripping through JSON gives a separate instance, so the suggestion is written
            // to the copy and this calculator's own AttributeColumnName stays as configured.
            suggestedCalculator.LoadSettingsFromText(this.SaveSettingsToString());

            // Validate and suggest for AttributeColumnName
            SuggestForAttributeColumnName(caseView, retVal, suggestedCalculator);
            // On a helper error SuggestedOperatorSettings is left unset, so callers get only the
            // result code and message.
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
        private void SuggestForAttributeColumnName(SuperCaseView caseView, ValidationAndSuggestionReturn retVal, CalculatorAttributeMax suggestedOperator)
        {
            // Get candidate columns (CalculatorAttributeMax only works with numeric, date and duration columns)
            var candidates = GetValidSuperColumns(caseView);

            // Call the generic suggestion helper
            var result = AttributeSuggestionHelper.SuggestAttribute(
                this.AttributeColumnName,
                candidates,
                "Attribute");

            // Copies the helper's result code and message into retVal and leaves the suggested
            // copy untouched.
            if (result.HasError)
            {
                retVal.ChangeResult(result.Result, result.ErrorMessage);
                return;
            }

            // Assigned even when the value did not change, so the copy always holds exactly the
            // helper's chosen column name.
            suggestedOperator.AttributeColumnName = result.SuggestedColumn.ColumnName;
            // Change text is added only when the helper replaced the configured name, for example
            // a name that matched no candidate column.
            if (result.ValueWasChanged)
            {
                retVal.AddChangedText(result.SuggestionText);
            }
        }

        /// <summary>
        /// Produces the maximum as a boxed double, DateTime or TimeSpan, a Success output with null
        /// value when no non-null cell exists, or an output carrying the failing CalculatorResult.
        /// </summary>
        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            var result = IsCaseViewValid(caseView);
            if (result.IsOk == false)
            {
                return new CalculatorOutputBase(calculatorName, null)
                {
                    Result = result
                };
            }
            // Every handled data type overwrites this, but a column whose DataType matches no case
            // in the switch below leaves 0 in the returned output.
            object retVal = 0;

            var column = caseView.Log.GetColumn(AttributeColumnName);
            // Reached when the column does not exist, which validation only warned about; the
            // output then carries an Error result and a null value.
            if (column == null)
            {
                return new CalculatorOutputBase(calculatorName, null)
                {
                    Result = new CalculatorResult(BlockResultTypeEnum.Error)
                };
            }
            switch (column.DataType)
            {
                // Numeric types
                case TypeEnum.Int32:
                // Int32 and Double share one path that compares everything as double.
                case TypeEnum.Double:
                    // Case-level columns hold one value per case row, so caseView.Rows is scanned;
                    // other sources are scanned over every event from GetAllEvents().
                    if (column.Source == SourceEnum.Case)
                    {
                        double? maxValue = null;
                        // Calculated columns are read through the row with ForceToDouble; stored
                        // columns are read from the column by the row's RowIndex.
                        if (column.IsCalculated)
                        {
                            foreach (var row in caseView.Rows)
                            {
                                var value = row.ForceToDouble(column);
                                if (value == null)
                                    continue;
                                // A null maxValue means no value has been seen yet, so the first
                                // non-null value seeds it; for 3, null, 7.5, 2 the result is 7.5.
                                if (maxValue == null || value > maxValue.Value)
                                    maxValue = value.Value;
                            }
                        }
                        else
                        {
                            foreach (var row in caseView.Rows)
                            {
                                var value = column.GetValue(row.RowIndex);
                                if (value == null)
                                    continue;
                                if (maxValue == null || Convert.ToDouble(value) > maxValue.Value)
                                    maxValue = Convert.ToDouble(value);
                            }
                        }

                        // True when there are no rows or every cell is null; this is reported as
                        // success without a value, not as an error.
                        if (maxValue == null)
                        {
                            return ReturnNoElements();
                        }
                        retVal = maxValue.Value;
                        break;
                    }
                    else
                    {
                        // Event-level branch with the same seed-and-compare logic, applied to
                        // every event of the view instead of to case rows.
                        double? maxValue = null;
                        if (column.IsCalculated)
                        {
                            foreach (var row in caseView.GetAllEvents())
                            {
                                var value = row.ForceToDouble(column);
                                if (value == null)
                                    continue;
                                if (maxValue == null || value > maxValue.Value)
                                    maxValue = value.Value;
                            }
                        }
                        else
                        {
                            foreach (var row in caseView.GetAllEvents())
                            {
                                var value = column.GetValue(row.RowIndex);
                                if (value == null)
                                    continue;
                                if (maxValue == null || Convert.ToDouble(value) > maxValue.Value)
                                    maxValue = Convert.ToDouble(value);
                            }
                        }

                        if (maxValue == null)
                        {
                            return ReturnNoElements();
                        }
                        retVal = maxValue.Value;
                    }
                    break;
                // Date/DateTime types
                case TypeEnum.DateTime:
                    if (column.Source == SourceEnum.Case)
                    {
                        DateTime? maxValue = null;
                        if (column.IsCalculated)
                        {
                            foreach (var row in caseView.Rows)
                            {
                                // The "as DateTime?" cast turns any non-DateTime cell into null,
                                // so such cells are skipped rather than throwing.
                                var value = row.GetValue(column.ColumnName) as DateTime?;
                                if (value == null)
                                    continue;
                                if (maxValue == null || value > maxValue.Value)
                                    maxValue = value.Value;
                            }
                        }
                        else
                        {
                            foreach (var row in caseView.Rows)
                            {
                                var value = column.GetValue(row.RowIndex) as DateTime?;
                                if (value == null)
                                    continue;
                                if (maxValue == null || value > maxValue.Value)
                                    maxValue = value.Value;

                            }
                        }
                        if (maxValue == null)
                        {
                            return ReturnNoElements();
                        }
                        // Assigning the nullable boxes it; since it is non-null here, the output
                        // holds a plain DateTime.
                        retVal = maxValue;
                        break;
                    }
                    else
                    {
                        DateTime? maxValue = null;
                        if (column.IsCalculated)
                        {
                            foreach (var row in caseView.GetAllEvents())
                            {
                                var value = row.GetValue(column.ColumnName) as DateTime?;
                                if (value == null)
                                    continue;
                                if (maxValue == null || value > maxValue.Value)
                                    maxValue = value.Value;
                            }
                        }
                        else
                        {
                            foreach (var row in caseView.GetAllEvents())
                            {
                                // Stored event values are read by RowIndex, and non-DateTime cells
                                // are again dropped by the cast.
                                var value = column.GetValue(row.RowIndex) as DateTime?;
                                if (value == null)
                                    continue;
                                if (maxValue == null || value > maxValue.Value)
                                    maxValue = value.Value;

                            }
                        }
                        if (maxValue == null)
                        {
                            return ReturnNoElements();
                        }
                        retVal = maxValue;
                    }
                    break;
                // TimeSpan type
                case TypeEnum.TimeSpan:
                    if (column.Source == SourceEnum.Case)
                    {
                        // Same pattern for durations; TimeSpan comparison orders by tick count, so
                        // a TimeSpan of 2 hours beats one of 90 minutes.
                        TimeSpan? maxValue = null;
                        if (column.IsCalculated)
                        {
                            foreach (var row in caseView.Rows)
                            {
                                // Calculated durations are read by column name; anything not a
                                // TimeSpan becomes null and is skipped.
                                var value = row.GetValue(column.ColumnName) as TimeSpan?;
                                if (value == null)
                                    continue;
                                if (maxValue == null || value > maxValue.Value)
                                    maxValue = value.Value;
                            }
                        }
                        else
                        {
                            foreach (var row in caseView.Rows)
                            {
                                var value = column.GetValue(row.RowIndex) as TimeSpan?;
                                if (value == null)
                                    continue;
                                if (maxValue == null || value > maxValue.Value)
                                    maxValue = value.Value;
                            }
                        }

                        if (maxValue == null)
                        {
                            return ReturnNoElements();
                        }
                        // Without a break inside this branch, control still reaches the shared
                        // break after the else block.
                        retVal = maxValue.Value;
                    }
                    else
                    {
                        TimeSpan? maxValue = null;
                        if (column.IsCalculated)
                        {
                            foreach (var row in caseView.GetAllEvents())
                            {
                                var value = row.GetValue(column.ColumnName) as TimeSpan?;
                                if (value == null)
                                    continue;
                                if (maxValue == null || value > maxValue.Value)
                                    maxValue = value.Value;
                            }
                        }
                        else
                        {
                            foreach (var row in caseView.GetAllEvents())
                            {
                                var value = column.GetValue(row.RowIndex) as TimeSpan?;
                                if (value == null)
                                    continue;
                                if (maxValue == null || value > maxValue.Value)
                                    maxValue = value.Value;
                            }
                        }

                        // No non-null duration among all events gives the same empty Success
                        // output as the other types.
                        if (maxValue == null)
                        {
                            return ReturnNoElements();
                        }
                        retVal = maxValue.Value;
                    }
                    break;
            }
            
            // A failing progress handler is logged and swallowed, so the computed maximum is still
            // returned.
            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message ?? "");
            }

            // Success path: a null Result is passed nowhere here, so the output takes whatever
            // default CalculatorOutputBase sets alongside the value.
            return new CalculatorOutputBase(calculatorName, retVal);
        }

        /// <summary>
        /// Marks "no values" as Success with a null value, which lets callers tell an empty view
        /// apart from a configuration error.
        /// </summary>
        private static CalculatorOutputBase ReturnNoElements()
        {
            return new CalculatorOutputBase(calculatorName, null)
            {
                Result = new CalculatorResult(BlockResultTypeEnum.Success)
            };
        }

        /// <summary>
        /// Serializes the whole instance with ValdetorJson; LoadSettingsFromText reads back only
        /// AttributeColumnName.
        /// </summary>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// A null deserialization result, for example from the JSON text "null", leaves the current
        /// AttributeColumnName unchanged instead of throwing.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            var loadData = JsonConvert.DeserializeObject<CalculatorAttributeMax>(text);
            if (loadData != null)
            {
                this.AttributeColumnName = loadData.AttributeColumnName;
            }
        }

        /// <summary>
        /// Returns the names of non-hidden Int32, DateTime, Double and TimeSpan columns, the same
        /// filter that GetValidSuperColumns applies.
        /// </summary>
        public static string[] GetValidColumns(SuperCaseView caseView)
        {
            return caseView.Log.GetAllColumns().
                Where(column => (column.DataType == TypeEnum.Int32 ||
                    column.DataType == TypeEnum.DateTime ||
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
            // Returns the column objects that AttributeSuggestionHelper needs; the type list
            // matches the cases handled in Calculate's switch.
            return caseView.Log.GetAllColumns().
                Where(column => (column.DataType == TypeEnum.Int32 ||
                    column.DataType == TypeEnum.DateTime ||
                    column.DataType == TypeEnum.Double ||
                    column.DataType == TypeEnum.Double ||
                    column.DataType == TypeEnum.Double ||
                    column.DataType == TypeEnum.TimeSpan) &&
                    column.Hidden == false).ToArray();
        }
    }
}
