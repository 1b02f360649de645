/*
 * Computes the smallest value of one configured attribute column over a case view, for numeric,
 * DateTime and TimeSpan columns. IsCaseViewValid and ValidateAndSuggest check the column name
 * before use, and GetValidSuperColumns supplies the candidate columns that suggestions are picked
 * from. Calculate first runs IsCaseViewValid again, then scans either the case rows or all events,
 * depending on where the column comes from. Calculated columns are read through the row, and
 * stored columns are read by row index. The only setting is AttributeColumnName, which moves as
 * JSON through SaveSettingsToString and LoadSettingsFromText; ValidateAndSuggest also uses that
 * pair to copy itself.
 */
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Helpers;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.English;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.SuperLogging;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculators.SingleValue
{
    public class CalculatorAttributeMin : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// Used both as the prefix of validation messages and as the name stamped on every
        /// CalculatorOutputBase this class returns, including the one from EmptyResult.
        /// </summary>
        private const string calculatorName = "CalculatorAttributeMin";

        /// <summary>
        /// Raised once, with 100, only when Calculate reaches its end; the early returns for an
        /// invalid case view, a missing column or no usable values do not raise it.
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// An empty name is an error, while a name the log does not contain is only a warning.
        /// Either way the method returns at the first problem, so at most one message is added.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var result = new CalculatorResult(BlockResultTypeEnum.Success);

            if (string.IsNullOrEmpty(AttributeColumnName))
            {
                result.AddErrorMessage(calculatorName + " - AttributeColumnName is empty");
                return result;
            }

            if (!caseView.Log.HasColumn(AttributeColumnName))
            {
                result.AddWarningMessage(calculatorName + " - AttributeColumnName = " + AttributeColumnName + " doesn't exist");
                return result;
            }

            return result;
        }

        public string ToEnglish(SuperCaseView caseView)
        {
            string attribute = null;
            // When AttributeColumnName is null, attribute stays null and the concatenation yields
            // "show min " with nothing after it.
            if (AttributeColumnName != null)
                attribute = caseView.Log.GetColumn(AttributeColumnName).ShowAttributeName();
            return "show min " + attribute;
        }

        public valdetor.Engine.FilterAndCalculator.ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            if (string.IsNullOrEmpty(AttributeColumnName))
                return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings, "AttributeColumnName cannot be empty");

            var retVal = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);

            // A fresh instance, filled through a save/load round trip, receives the suggested
            // changes, so the settings of this instance are left untouched.
            var suggestedOperator = new CalculatorAttributeMin();
            suggestedOperator.LoadSettingsFromText(SaveSettingsToString());

            SuggestForAttributeColumnName(caseView, retVal, suggestedOperator);
            // An error from the attribute suggestion ends validation without filling
            // SuggestedOperatorSettings.
            if (retVal.HasError)
                return retVal;

            retVal.SuggestedOperatorSettings = suggestedOperator.SaveSettingsToString();

            return retVal;
        }

        /// <summary>
        /// Matches the current name against GetValidSuperColumns, so only visible numeric, DateTime
        /// and TimeSpan columns can be suggested.
        /// </summary>
        private void SuggestForAttributeColumnName(SuperCaseView caseView, ValidationAndSuggestionReturn retVal, CalculatorAttributeMin suggestedOperator)
        {
            var availableColumns = GetValidSuperColumns(caseView);
            var suggestion = AttributeSuggestionHelper.SuggestAttribute(AttributeColumnName, availableColumns, "Attribute");
            if (suggestion.HasError)
            {
                // The suggestion's result and message replace the initial Success result.
                retVal.ChangeResult(suggestion.Result, suggestion.ErrorMessage);
                return;
            }
            // The fallback keeps the property non-null if the suggested column carries no name.
            suggestedOperator.AttributeColumnName = suggestion.SuggestedColumn.ColumnName ?? string.Empty;
            // Only a name that actually changed adds a note to the return value.
            if (suggestion.ValueWasChanged)
            {
                retVal.AddChangedText(suggestion.SuggestionText);
            }
        }

        /// <summary>
        /// Names the column to scan. It defaults to empty, which both IsCaseViewValid and
        /// ValidateAndSuggest reject.
        /// </summary>
        public string AttributeColumnName { get; set; } = string.Empty;

        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            // Calculate repeats the validity check itself rather than relying on the caller; a
            // failed check returns a null value that carries the check's result.
            CalculatorResult result = IsCaseViewValid(caseView);
            if (!result.IsOk)
                return new CalculatorOutputBase(calculatorName, null) { Result = result };

            object retVal = 0;

            valdetor.Engine.Model.Super.SuperColumn column = caseView.Log.GetColumn(AttributeColumnName);
            // A null column gives the same null value with a Warning result as a column with no
            // usable values.
            if (column == null)
                return EmptyResult();

            // Each type has four near-identical loops. Case-sourced columns are scanned over
            // caseView.Rows and all others over caseView.GetAllEvents(). Calculated columns are
            // read through the row, stored columns through column.GetValue with the row index.
            switch (column.DataType)
            {
                // Int32, Int64 and Double all reduce to a double, so an integer column also
                // produces a double minimum.
                case valdetor.Engine.Model.TypeEnum.Int32:
                case valdetor.Engine.Model.TypeEnum.Int64:
                case valdetor.Engine.Model.TypeEnum.Double:
                    if (column.Source == valdetor.Engine.Model.Super.SourceEnum.Case)
                    {
                        double? min = null;
                        // Calculated values come from the row's ForceToDouble, and rows where it
                        // yields no value are skipped.
                        if (column.IsCalculated)
                        {
                            foreach (var row in caseView.Rows)
                            {
                                var value = row.ForceToDouble(column);
                                if (value.HasValue)
                                {
                                    // min starts null, so the first value always wins. For the
                                    // values 5, null, 3 the running minimum goes null, 5, 5, 3.
                                    if (min == null || value.Value < min)
                                        min = value.Value;
                                }
                            }
                        }
                        else
                        {
                            foreach (var row in caseView.Rows)
                            {
                                var value = column.GetValue(row.RowIndex);
                                if (value != null)
                                {
                                    double doubleValue = Convert.ToDouble(value);
                                    if (min == null || doubleValue < min)
                                        min = doubleValue;
                                }
                            }
                        }
                        // Null here means no row had a value, which includes an empty view; that
                        // case yields EmptyResult rather than a number.
                        if (min == null)
                            return EmptyResult();
                        retVal = min.Value;
                    }
                    else
                    {
                        // The same scan as above, but over every event, with each event's RowIndex
                        // addressing the column.
                        double? min = null;
                        if (column.IsCalculated)
                        {
                            foreach (var row in caseView.GetAllEvents())
                            {
                                var value = row.ForceToDouble(column);
                                if (value.HasValue)
                                {
                                    if (min == null || value.Value < min)
                                        min = value.Value;
                                }
                            }
                        }
                        else
                        {
                            foreach (var row in caseView.GetAllEvents())
                            {
                                var value = column.GetValue(row.RowIndex);
                                if (value != null)
                                {
                                    double doubleValue = Convert.ToDouble(value);
                                    if (min == null || doubleValue < min)
                                        min = doubleValue;
                                }
                            }
                        }
                        if (min == null)
                            return EmptyResult();
                        retVal = min.Value;
                    }
                    break;

                // The DateTime minimum is the earliest timestamp. Values that are null or not a
                // DateTime fail the pattern match and are skipped.
                case valdetor.Engine.Model.TypeEnum.DateTime:
                    if (column.Source == valdetor.Engine.Model.Super.SourceEnum.Case)
                    {
                        DateTime? min = null;
                        if (column.IsCalculated)
                        {
                            foreach (var row in caseView.Rows)
                            {
                                // Calculated columns are read by column name from the row itself
                                // rather than by row index.
                                if (row.GetValue(column.ColumnName) is DateTime value)
                                {
                                    if (min == null || value < min.Value)
                                        min = value;
                                }
                            }
                        }
                        else
                        {
                            foreach (var row in caseView.Rows)
                            {
                                if (column.GetValue(row.RowIndex) is DateTime value)
                                {
                                    if (min == null || value < min.Value)
                                        min = value;
                                }
                            }
                        }
                        if (min == null)
                            return EmptyResult();
                        retVal = min.Value;
                    }
                    else
                    {
                        DateTime? min = null;
                        if (column.IsCalculated)
                        {
                            foreach (var row in caseView.GetAllEvents())
                            {
                                if (row.GetValue(column.ColumnName) is DateTime value)
                                {
                                    if (min == null || value < min.Value)
                                        min = value;
                                }
                            }
                        }
                        else
                        {
                            foreach (var row in caseView.GetAllEvents())
                            {
                                if (column.GetValue(row.RowIndex) is DateTime value)
                                {
                                    if (min == null || value < min.Value)
                                        min = value;
                                }
                            }
                        }
                        if (min == null)
                            return EmptyResult();
                        retVal = min.Value;
                    }
                    break;

                // The TimeSpan minimum is the shortest duration, with the same skipping of null or
                // non-TimeSpan values.
                case valdetor.Engine.Model.TypeEnum.TimeSpan:
                    if (column.Source == valdetor.Engine.Model.Super.SourceEnum.Case)
                    {
                        TimeSpan? min = null;
                        if (column.IsCalculated)
                        {
                            foreach (var row in caseView.Rows)
                            {
                                if (row.GetValue(column.ColumnName) is TimeSpan value)
                                {
                                    if (min == null || value < min.Value)
                                        min = value;
                                }
                            }
                        }
                        else
                        {
                            foreach (var row in caseView.Rows)
                            {
                                if (column.GetValue(row.RowIndex) is TimeSpan value)
                                {
                                    if (min == null || value < min.Value)
                                        min = value;
                                }
                            }
                        }
                        if (min == null)
                            return EmptyResult();
                        retVal = min.Value;
                    }
                    else
                    {
                        TimeSpan? min = null;
                        if (column.IsCalculated)
                        {
                            foreach (var row in caseView.GetAllEvents())
                            {
                                if (row.GetValue(column.ColumnName) is TimeSpan value)
                                {
                                    if (min == null || value < min.Value)
                                        min = value;
                                }
                            }
                        }
                        else
                        {
                            foreach (var row in caseView.GetAllEvents())
                            {
                                if (column.GetValue(row.RowIndex) is TimeSpan value)
                                {
                                    if (min == null || value < min.Value)
                                        min = value;
                                }
                            }
                        }
                        if (min == null)
                            return EmptyResult();
                        retVal = min.Value;
                    }
                    break;

                default:
                    break;
            }
            // A progress handler that throws is logged and swallowed, so the computed minimum is
            // still returned.
            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message ?? "");
            }
            return new CalculatorOutputBase( calculatorName, retVal);
        }

        /// <summary>
        /// Signals that there is no data by returning a null value together with a Warning result.
        /// </summary>
        private CalculatorOutputBase EmptyResult()
        {
            return new CalculatorOutputBase(calculatorName, null) { Result = new CalculatorResult(BlockResultTypeEnum.Warning) };
        }

        /// <summary>
        /// Serializes this instance with ValdetorJson. AttributeColumnName is the only setting this
        /// class declares, and it is what LoadSettingsFromText reads back.
        /// </summary>
        public string SaveSettingsToString()
        {
            return valdetor.Engine.Helpers.ValdetorJson.SerializeObject(this);
        }

        public void LoadSettingsFromText(string text)
        {
            // Settings are read with plain JsonConvert but written with ValdetorJson, so both must
            // agree on the property name AttributeColumnName.
            var settings = JsonConvert.DeserializeObject<CalculatorAttributeMin>(text);
            // If the text deserializes to null, the current name is kept.
            if (settings != null)
            {
                AttributeColumnName = settings.AttributeColumnName;
            }
        }

        /// <summary>
        /// Returns column names only, in the order GetValidSuperColumns returns the columns.
        /// </summary>
        public static string[] GetValidColumns(SuperCaseView caseView)
        {
            return GetValidSuperColumns(caseView).Select(p=>p.ColumnName).ToArray();
        }

        /// <summary>
        /// Keeps the visible columns whose type has a branch in Calculate's switch: Int32, Int64,
        /// Double, DateTime and TimeSpan.
        /// </summary>
        public static SuperColumn[] GetValidSuperColumns(SuperCaseView caseView)
        {
            return caseView.Log.GetAllColumns().Where(column => (column.DataType == valdetor.Engine.Model.TypeEnum.Int32 || column.DataType == valdetor.Engine.Model.TypeEnum.TimeSpan || 
              column.DataType == valdetor.Engine.Model.TypeEnum.Double || column.DataType == valdetor.Engine.Model.TypeEnum.Int64 || column.DataType == valdetor.Engine.Model.TypeEnum.DateTime || 
              column.DataType == valdetor.Engine.Model.TypeEnum.Double) && !column.Hidden).ToArray();
        }
    }
}
