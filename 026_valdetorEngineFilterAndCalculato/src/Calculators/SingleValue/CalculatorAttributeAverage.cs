/*
 * Averages one attribute column over a case view and returns the mean as a single value. Calculate
 * checks the view and the column, then reads the value from each case row when the column belongs
 * to cases, or from the view's events otherwise. TimeSpan values go to SuperStatistics.Mean; the
 * others are summed as doubles, with DateTime summed as ticks and turned back into a DateTime.
 * ValidateAndSuggest proposes a column from the visible numeric, time and boolean ones, and
 * settings round-trip as JSON holding the column name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Model;
using valdetor.Engine.Model.English;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Helpers;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Calculators.SingleValue
{
    public class CalculatorAttributeAverage : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// Used as the output name and as the prefix of error messages.
        /// </summary>
        private const string calculatorName = "CalculatorAttributeAverage";

        public string AttributeColumnName
        {
            get;
            set;
        }

        public CalculatorAttributeAverage(string attributeColumnName)
        {
            AttributeColumnName = attributeColumnName;
        }

        public CalculatorAttributeAverage()
        {
        }

        /// <summary>
        /// Records an error when the name is empty or the log has no such column, and Calculate
        /// stops on the resulting IsOk. Needs caseView.Log to be set, which Calculate checks before
        /// calling it.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var result = new CalculatorResult(BlockResultTypeEnum.Success);

            if (string.IsNullOrEmpty(AttributeColumnName) == true)
            {
                result.AddErrorMessage("CalculatorAttributeAverage - AttributeColumnName is empty");
                return result;
            }
            var column = caseView.Log.GetColumn(AttributeColumnName);

            if (column == null)
            {
                result.AddErrorMessage("CalculatorAttributeAverage - AttributeColumnName = " + AttributeColumnName + " is not valid");
                return result;
            }
            return result;
        }

        public string ToEnglish(SuperCaseView caseView)
        {
            // A null name leaves attributeName null, and the concatenation then gives just "show
            // average " with a trailing space.
            string attributeName = null;
            if (AttributeColumnName != null)
            {
                attributeName = ModelToEnglishHelper.ShowAttributeName(caseView.Log.GetColumn(AttributeColumnName));
            }
            return "show average " + attributeName;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            if (string.IsNullOrEmpty(AttributeColumnName))
                return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings, "AttributeColumnName cannot be empty");

            var returnResult = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);
            // The suggestion is built on a copy made by a JSON round trip of the current settings,
            // so ValidateAndSuggest does not change this instance.
            var suggestedOperator = new CalculatorAttributeAverage();

            suggestedOperator.LoadSettingsFromText(SaveSettingsToString());
            SuggestForAttributeColumnName(caseView, returnResult, suggestedOperator);
            // On a helper error the return value carries that error and no suggested settings.
            if (returnResult.HasError)
                return returnResult;

            returnResult.SuggestedOperatorSettings = suggestedOperator.SaveSettingsToString();
            return returnResult;
        }

        private void SuggestForAttributeColumnName(SuperCaseView caseView, ValidationAndSuggestionReturn retVal, CalculatorAttributeAverage suggestedOperator)
        {
            // Candidates come from GetValidSuperColumns, which leaves out String and hidden
            // columns even though Calculate can average numeric text.
            SuperColumn[] allColumns = GetValidSuperColumns(caseView);
            var result = FilterAndCalculator.Helpers.AttributeSuggestionHelper.SuggestAttribute(AttributeColumnName, allColumns, "Attribute");

            if (result.HasError)
            {
                retVal.ChangeResult(result.Result, result.ErrorMessage);
                return;
            }
            // The chosen column is written only to the copy, and change text is added only when
            // the helper reports that the name was altered.
            suggestedOperator.AttributeColumnName = result.SuggestedColumn.ColumnName;
            if (result.ValueWasChanged)
                retVal.AddChangedText(result.SuggestionText);
        }

        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            // A missing view or log throws instead of returning an error output, unlike the
            // validation and type failures below.
            if (caseView == null)
                throw new InvalidOperationException("CalculatorAttributeAverage cannot run: case view is null. Verify that the parent block executed successfully and emitted a populated case view.");
            if (caseView.Log == null)
                throw new InvalidOperationException("CalculatorAttributeAverage cannot run: case view has no Log reference. The parent block emitted an incomplete case view - re-run the parent block and verify it produced data.");

            CalculatorResult result = IsCaseViewValid(caseView);
            if (result.IsOk == false)
            {
                return new CalculatorOutputBase(calculatorName)
                {
                    Result = result
                };
            }

            var attributeColumn = caseView.Log.GetColumn(AttributeColumnName);
            System.ArgumentNullException.ThrowIfNull(attributeColumn, "column");
            switch (attributeColumn.DataType)
            {
                // These types go on to be averaged; any other type, and String text that is not a
                // number, returns an error output instead of throwing.
                case TypeEnum.String:
                case TypeEnum.Boolean:
                case TypeEnum.DateTime:
                case TypeEnum.Int32:
                case TypeEnum.Double:
                case TypeEnum.TimeSpan:
                    {
                        break;
                    }
                default:
                    {
                        var componentResult = new CalculatorResult(BlockResultTypeEnum.Error);
                        componentResult.AddErrorMessage($"{calculatorName} - cannot average column '{AttributeColumnName}' of type {attributeColumn.DataType}");
                        return new CalculatorOutputBase(calculatorName)
                        {
                            Result = componentResult
                        };
                    }
            }

            // The result is boxed: a Timespan column gives whatever SuperStatistics.Mean returns,
            // a Datetime column with values gives a DateTime, and every other type gives a double.
            object mean = 0;
            // Case-level columns are read once per case row; any other source is read from the
            // events that GetAllEvents returns.
            if (attributeColumn.Source == SourceEnum.Case)
            {
                if (attributeColumn.DataType == TypeEnum.TimeSpan)
                {
                    var rows = caseView.Rows;
                    var traceTimes = new List<TimeSpan>(rows.Count);
                    for (int i = 0; i < rows.Count; i++)
                    {
                        // The type pattern skips null and any value that is not a TimeSpan, so
                        // such rows do not count toward the mean.
                        if (rows[i].GetValue(AttributeColumnName) is TimeSpan ts)
                            traceTimes.Add(ts);
                    }
                    mean = SuperStatistics.Mean(traceTimes.ToArray());
                }
                else
                {
                    double attributeValueSum = 0;
                    int attributeCount = 0;

                    var caseRows = caseView.Rows;
                    for (int i = 0; i < caseRows.Count; i++)
                    {
                        var attributeValue = caseRows[i].GetValue(AttributeColumnName);
                        // Null values are skipped and not counted, so they do not pull the mean
                        // toward zero.
                        if (attributeValue != null)
                        {
                            // Text that is not a number cannot be averaged, so it gives an error output too.
                            if (attributeValue is string text && !double.TryParse(text, out _))
                                return new CalculatorOutputBase(calculatorName) { Result = new CalculatorResult(BlockResultTypeEnum.Error).AddErrorMessage($"{calculatorName} - cannot average column '{AttributeColumnName}': '{text}' is not a number") };
                            attributeValueSum = attributeValueSum + (attributeValue is DateTime dt ? dt.Ticks : Convert.ToDouble(attributeValue));
                            attributeCount++;
                        }
                    }
                    // With no non-null values the mean is 0 as a double, also for a DateTime
                    // column.
                    mean = attributeCount > 0 ? attributeValueSum / attributeCount : 0;
                    // The averaged ticks are cut to a whole tick count; averaging midnight and
                    // noon of the same day gives six in the morning of that day.
                    if (attributeCount > 0 && attributeColumn.DataType == TypeEnum.DateTime)
                        mean = new DateTime((long)(attributeValueSum / attributeCount));
                }
            }
            else
            {
                if (attributeColumn.DataType == TypeEnum.TimeSpan)
                {
                    // Same TimeSpan handling as the case branch, applied to each event's value.
                    var events = caseView.GetAllEvents();
                    var traceTimes = new List<TimeSpan>(events.Length);
                    for (int i = 0; i < events.Length; i++)
                    {
                        if (events[i].GetValue(AttributeColumnName) is TimeSpan ts)
                            traceTimes.Add(ts);
                    }
                    mean = SuperStatistics.Mean(traceTimes.ToArray());
                }
                else
                {
                    double attributeValueSum = 0;
                    int attributeCount = 0;

                    // Same summing rules as the case branch: nulls skipped, non-numeric text
                    // returns an error output, DateTime summed as ticks.
                    var allEvents = caseView.GetAllEvents();
                    foreach (var c in allEvents)
                    {
                        var attributeValue = c.GetValue(AttributeColumnName);
                        if (attributeValue != null)
                        {
                            // Text that is not a number cannot be averaged, so it gives an error output too.
                            if (attributeValue is string text && !double.TryParse(text, out _))
                                return new CalculatorOutputBase(calculatorName) { Result = new CalculatorResult(BlockResultTypeEnum.Error).AddErrorMessage($"{calculatorName} - cannot average column '{AttributeColumnName}': '{text}' is not a number") };
                            attributeValueSum = attributeValueSum + (attributeValue is DateTime dt ? dt.Ticks : Convert.ToDouble(attributeValue));
                            attributeCount++;
                        }
                    }
                    mean = attributeCount > 0 ? attributeValueSum / attributeCount : 0;
                    if (attributeCount > 0 && attributeColumn.DataType == TypeEnum.DateTime)
                        mean = new DateTime((long)(attributeValueSum / attributeCount));
                }
            }

            try
            {
                // A failing progress handler is only logged, so the computed mean is still
                // returned.
                ProgressEvent?.Invoke(100);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{ex.Message}");
            }

            return new CalculatorOutputBase(calculatorName, mean);
        }

        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Save the settings in this object as a JSON element
        /// </summary>
        public string SaveSettingsToString()
        {
            // Serializes the whole object, but LoadSettingsFromText reads back only
            // AttributeColumnName.
            return ValdetorJson.SerializeObject(this);
        }

        public void LoadSettingsFromText(string text)
        {
            // When deserialization gives null, the current column name is kept.
            var target = JsonConvert.DeserializeObject<CalculatorAttributeAverage>(text);
            if (target != null)
            {
                AttributeColumnName = target.AttributeColumnName;
            }
        }

        public static string[] GetValidColumns(SuperCaseView caseView)
        {
            // Same column filter as GetValidSuperColumns below but returns names only; keep the
            // two filters alike when changing either.
            return caseView.Log.GetAllColumns().Where(column => (column.DataType == TypeEnum.TimeSpan
                || column.DataType == TypeEnum.Int32
                || column.DataType == TypeEnum.Double
                || column.DataType == TypeEnum.DateTime
                || column.DataType == TypeEnum.Boolean)
                && column.Hidden == false).Select(column => column.ColumnName).ToArray();
        }

        public static SuperColumn[] GetValidSuperColumns(SuperCaseView caseView)
        {
            return caseView.Log.GetAllColumns().Where(column => (column.DataType == TypeEnum.TimeSpan
                || column.DataType == TypeEnum.Int32
                || column.DataType == TypeEnum.Double
                || column.DataType == TypeEnum.DateTime
                || column.DataType == TypeEnum.Boolean)
                && column.Hidden == false).ToArray();
        }
    }
}
