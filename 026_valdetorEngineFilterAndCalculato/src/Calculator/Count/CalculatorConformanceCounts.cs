/*
 * Counts cases flagged by each conformance issue column. It passes the names of case columns of
 * type ConformanceIssue to a fresh CalculatorBooleanCounts and returns that calculator's table
 * unchanged.
 */
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Count
{
    public class CalculatorConformanceCounts : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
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
            // Delegate to CalculatorBooleanCounts logic but with all boolean columns
            var calculator = new CalculatorBooleanCounts();
            // Even with no matches the array is empty rather than null, so the result has no rows
            // instead of covering all boolean columns. Of these names, the inner calculator keeps
            // only boolean ones.
            var booleanColumnNames = caseView.CaseTable.ColumnList
                .Where(c => c.ColumnType == SuperColumnType.ConformanceIssue)
                .Select(c => c.ColumnName);
            calculator.ColumnNames = booleanColumnNames.ToArray();

            var result = calculator.Calculate(caseView);

            // The inner calculator's ProgressEvent has no subscriber, so only this single 100
            // reaches callers.
            ProgressEvent?.Invoke(percentComplete: 100);

            return result;
        }

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var result = new CalculatorResult(true);
            return result;
        }

        public void LoadSettingsFromText(string text)
        {
            // No settings to load - auto-discovers all boolean columns
        }

        /// <summary>
        /// There are no settings: this returns an empty string, and LoadSettingsFromText ignores
        /// its input.
        /// </summary>
        public string SaveSettingsToString()
        {
            return "";
        }
    }
}
