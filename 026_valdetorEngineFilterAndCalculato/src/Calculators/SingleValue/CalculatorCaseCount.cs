/*
 * Reports the number of cases in a case view, taken as the count of caseView.Rows. It has no
 * settings: SaveSettingsToString returns an empty string and LoadSettingsFromText ignores its
 * input. ValidateAndSuggest always succeeds and offers those empty settings as its suggestion.
 */
using Newtonsoft.Json;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using System;

namespace valdetor.Engine.FilterAndCalculator.Calculators.SingleValue
{
    public class CalculatorCaseCount : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// With no settings there is nothing to check, so every case view is valid.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var result = new CalculatorResult(BlockResultTypeEnum.Success);
            return result;
        }

        public string ToEnglish(SuperCaseView caseView)
        {
            string retVal = "show case count";
            return retVal;
        }

        public valdetor.Engine.FilterAndCalculator.ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            var retVal = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);
            retVal.SuggestedOperatorSettings = SaveSettingsToString();
            return retVal;
        }

        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            try
            {
                // Progress jumps straight to 100 because the count is a single read. A failing
                // handler is logged, so the count is still returned.
                ProgressEvent?.Invoke(100);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message ?? "");
            }
            return new CalculatorOutputBase("CalculatorCaseCount", caseView.Rows.Count);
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
