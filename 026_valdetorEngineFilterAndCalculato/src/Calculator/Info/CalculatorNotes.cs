/*
 * Returns user-entered notes text as a calculator output without reading the case view. Notes is
 * the only setting: it is saved by serializing the whole instance to JSON and restored by
 * deserializing a fresh instance and copying Notes across.
 */
using Newtonsoft.Json;
using valdetor.Engine.Helpers;
using Newtonsoft.Json.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Info
{
    public class CalculatorNotes : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// Passed through to the output as is, including when it is null.
        /// </summary>
        public string Notes { get; set; }


        public event CalculateProgressChangedEventHandler ProgressEvent;

        public string ToEnglish(SuperCaseView caseView)
        {
            return "Show notes";
        }


        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            // Nothing is computed, so progress is complete before the output is built.
            ProgressEvent?.Invoke(100);

            // The notes go in the second argument and the table is null.
            return new CalculatorOutputBase("CalculatorNotes", Notes, null);


        }

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(true);
        }

        public void LoadSettingsFromText(string text)
        {
            // A null result, such as from the text "null", leaves Notes unchanged.
            var settings = JsonConvert.DeserializeObject<CalculatorNotes>(text);
            if (settings != null)
            {
                Notes = settings.Notes;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
