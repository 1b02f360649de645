/*
 * Reports the number of events in a case view through caseView.GetEventCount. Like the other
 * calculators without settings, it accepts every case view, saves an empty string and ignores
 * loaded text. ToEnglish returns null and ValidateAndSuggest reports NotImplemented.
 */
using Newtonsoft.Json;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Model.English;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards;
using System;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Calculators.SingleValue
{
    public class CalculatorEventCount : CalculatorBase, ICalculator<CalculatorOutputBase>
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
            // Unlike the duration calculators, this one raises progress 100 before the count is
            // taken, because GetEventCount runs inside the return expression. A throwing handler
            // is only logged.
            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message ?? "");
            }
            return new CalculatorOutputBase("CalculatorEventCount", caseView.GetEventCount());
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
