using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Process
{
    /// <summary>
    /// This is used to show the visual process map
    /// </summary>
    public class CalculatorProcessFollows : CalculatorBase, ICalculator<DirectFollowProcessOutput>
    {
        /// <summary>
        /// True if the algorithm should be a graph tarcing algorithm.   False for the way the desktop product created the process following map.   Legacy process map is now false.
        /// </summary>
        public bool IsLegacyMap { get; set; }

        /// <summary>
        /// Default number of top variants to show in the process map.
        /// </summary>
        public int DefaultTopNVariants { get; set; } = 5;

        /// <summary>
        /// Raised once with 100 when Calculate finishes; subscribers are optional, so null is
        /// allowed.
        /// </summary>
        public event CalculateProgressChangedEventHandler? ProgressEvent = null;

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(BlockResultTypeEnum.Success);
        }

        /// <summary>
        /// Create the english version for this operator
        /// </summary>
        /// <param name="caseView">The case view upon which we base the operator on</param>
        /// <returns></returns>
        public string ToEnglish(SuperCaseView caseView)
        {
            return "show process map";
        }

        /// <summary>
        /// Validates that this calculator is valid
        /// </summary>
        /// <param name="caseView">The operator that would be calculated</param>
        /// <returns>A validation result object that represents the validity of this calculator</returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            ValidationAndSuggestionReturn returnObject = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);
            // The suggestion is just the current settings serialized back, so validation always
            // succeeds and echoes the flag and top-N count unchanged.
            returnObject.SuggestedOperatorSettings = SaveSettingsToString();

            return returnObject;
        }

        public DirectFollowProcessOutput Calculate(SuperCaseView caseView)
        {
            // The output carries only the case view and operator name; no map is computed here, so
            // consumers must build the map from the case view themselves.
            DirectFollowProcessOutput returnValue = new DirectFollowProcessOutput()
            {
                CaseView = caseView,
                OperatorName = "CalculatorProcessFollows"
            };

            // A failing progress subscriber is logged and swallowed so it cannot stop the finished
            // output from being returned.
            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception error)
            {
                valdetor.SuperLogging.Log.Error(error, error.Message ?? "");
            }

            return returnValue;
        }

        public void LoadSettingsFromText(string text)
        {
            // Deserializes a whole calculator just to copy its two settings; a null result, as
            // from the JSON text "null", leaves the current settings untouched.
            CalculatorProcessFollows? settingsObject = JsonConvert.DeserializeObject<CalculatorProcessFollows>(text);
            if (settingsObject != null)
            {
                IsLegacyMap = settingsObject.IsLegacyMap;
                // Missing keys fall back to the property defaults on the deserialized object, so
                // DefaultTopNVariants becomes 5 when absent.
                DefaultTopNVariants = settingsObject.DefaultTopNVariants;
            }

        }

        public string SaveSettingsToString()
        {
            // Serializes the whole calculator, so any new public property also lands in the saved
            // settings text.
            return ValdetorJson.SerializeObject(this);
        }

    }
}
