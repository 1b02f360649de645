/*
 * Reports the longest case duration in a case view by delegating to caseView.GetCaseDurationMax.
 * There are no settings: saving yields an empty string, loading ignores its text, and every case
 * view is valid. ValidateAndSuggest reports NotImplemented instead of offering a suggestion.
 */
using Newtonsoft.Json;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Model.Super;
using System;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Calculators.SingleValue
{
    public class CalculatorCaseDurationMax : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        public event CalculateProgressChangedEventHandler ProgressEvent;

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var result = new CalculatorResult(BlockResultTypeEnum.Success);
            return result;
        }

        public string ToEnglish(SuperCaseView caseView)
        {
            string retVal = "show max case duration";
            return retVal;
        }

        public valdetor.Engine.FilterAndCalculator.ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            var retVal = caseView.GetCaseDurationMax();
            // Progress is reported only after the maximum has been computed. A handler that throws
            // is logged and does not stop the result from being returned.
            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message ?? "");
            }
            return new CalculatorOutputBase("CalculatorCaseDurationMax", retVal);
        }

        public string SaveSettingsToString()
        {
            return string.Empty;
        }

        public void LoadSettingsFromText(string text)
        {
        }
    }
}
