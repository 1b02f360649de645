/*
 * Reports the mean case duration of a case view through caseView.GetCaseDurationMean, with no
 * settings to validate, save or load. ToEnglish returns null, so this calculator gives no English
 * description, and ValidateAndSuggest reports NotImplemented.
 */
using Newtonsoft.Json;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Model.Super;
using System;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Calculators.SingleValue
{
    public class CalculatorCaseDurationMean : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        public event CalculateProgressChangedEventHandler ProgressEvent;

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var result = new CalculatorResult(BlockResultTypeEnum.Success);
            return result;
        }

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public valdetor.Engine.FilterAndCalculator.ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            var retVal = caseView.GetCaseDurationMean();
            // Progress 100 follows the completed mean computation. A throwing handler is only
            // logged, so the mean is still returned.
            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message ?? "");
            }
            return new CalculatorOutputBase("CalculatorCaseDurationMean", retVal);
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
