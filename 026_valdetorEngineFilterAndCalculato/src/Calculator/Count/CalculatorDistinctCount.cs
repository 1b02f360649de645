/*
 * Counts the distinct non-null values of one column across a case view and returns the count as
 * the output's SingleValue. Settings are checked first, and failures come back as the output's
 * Result rather than as exceptions. Case-level columns are read once per case row; any other
 * source is read from every event in the view. RequiredAttributes exposes the same ColumnName so
 * requirement checks know which attribute this operator needs.
 */
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using valdetor.Types;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Count
{
    public class CalculatorDistinctCount : CalculatorBase, ICalculator<CalculatorOutputBase>, IOperatorRequirements
    {
        public string ColumnName { get; set; }

        /// <summary>
        /// Gets the required attribute column names for validation.
        /// </summary>
        public string[] RequiredAttributes => ColumnName != null ? [ColumnName] : null;

        /// <summary>
        /// Gets the required activity names (none for this operator).
        /// </summary>
        public string[] RequiredActivities => null;

        public event CalculateProgressChangedEventHandler ProgressEvent;

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            // The output is created before validation so that even failed runs return an output
            // carrying the operator's type name.
            var output = new CalculatorOutputBase(this.GetType().Name ?? "", null, null);

            var valid = this.IsCaseViewValid(caseView);
            if (!valid.IsOk)
            {
                output.Result = valid;
                return output;
            }

            var column = caseView.Log.GetColumn(ColumnName);
            // This covers GetColumn returning null even after validation has run.
            if (column == null)
            {
                output.Result = new CalculatorResult(false).AddErrorMessage($"Column '{ColumnName}' not found");
                return output;
            }

            var type = TypeHelper.GetType(column.DataType);

            int count;

            // Case columns give one value per case; other sources count across all events. For
            // example, event values "A", "B", "A" and null give 2.
            if (column.Source == SourceEnum.Case)
            {
                // Grouping by the boxed value uses its default equality, so the number of groups
                // equals the number of distinct values. The Select passes the groups through
                // unchanged.
                count = caseView.Rows.Select((c) => new { c, value = c.GetValue(ColumnName) })
                    .Where((a) => a.value != null)
                    .GroupBy(a => a.value, a => a.c)
                    .Select(grp => grp).Count();
            }
            else
            {
                count = caseView.GetAllEvents().Select((e) => new { e, value = e.GetValue(ColumnName) })
                    .Where((a) => a.value != null)
                     .GroupBy(a => a.value, a => a.e)
                    .Select(grp => grp).Count();
            }

            output.SingleValue = count;

            // An exception thrown by a progress subscriber is logged and swallowed, so the
            // computed count is still returned.
            try
            {
                ProgressEvent?.Invoke(percentComplete: 100);
            }
            catch (Exception err)
            {
                Log.Error(err, err.Message ?? "");
            }
            return output;
        }

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var result = new CalculatorResult(true);

            // A missing ColumnName fails here before CheckForColumn is consulted.
            if (ColumnName == null)
                return result.AddErrorMessage("ColumnName is required");

            result.CheckForColumn(caseView.Log, ColumnName);

            return result;
        }

        /// <summary>
        /// Offers every non-hidden log column, case or event, as a choice for ColumnName.
        /// </summary>
        public static SuperColumn[] GetValidColumns(SuperCaseView caseView)
        {
            return caseView.Log.GetAllColumns().Where((column) => column.Hidden == false).ToArray();
        }

        public void LoadSettingsFromText(string text)
        {
            // Only ColumnName is copied back. If deserialization yields null, the current value is
            // kept.
            var calculator = JsonConvert.DeserializeObject<CalculatorDistinctCount>(text);

            if (calculator != null)
            {
                this.ColumnName = calculator.ColumnName;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
