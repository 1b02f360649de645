using valdetor.Engine.FilterAndCalculator.Calculator;
using System;
using System.Linq;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Calculators.ShowData
{
    /// <summary>
    /// Output structure for the show data calculator
    /// </summary>
    public class CalculatorOutputShowData: CalculatorOutputBase
    {
        /// <summary>
        /// Returns the input case view
        /// </summary>
        public SuperCaseView CaseView { get; set; }
    }

    /// <summary>
    /// Not used
    /// </summary>
    public class CalculatorShowData_NotUsed : CalculatorBase, ICalculator<CalculatorOutputShowData>
    {
        /// <summary>
        /// Calculation progress event handler
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        // --------------------------------------------------------------------

        /// <summary>
        /// Checks if the case view is valid for this calculator
        /// </summary>
        /// <param name="caseView">The case view to check</param>
        /// <returns>CalculatorResult</returns>
        public CalculatorResult IsCaseViewValid (SuperCaseView caseView)
        {
            return new CalculatorResult (BlockResultTypeEnum.Success);
        }

        /// <summary>
        /// Get an English description of the calculator's behavior
        /// </summary>
        /// <param name="caseView">The case view context</param>
        /// <returns>English description string</returns>
        public string ToEnglish (SuperCaseView caseView)
        {
            return null;
        }

        /// <summary>
        /// Validate and suggest corrections for the case view
        /// </summary>
        /// <param name="caseView">The case view to validate</param>
        /// <returns>ValidationAndSuggestionReturn</returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest (SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn (ValidationAndSuggestionResultEnum.NotImplemented);
        }

        /// <summary>
        /// Perform the show data calculation
        /// </summary>
        /// <param name="caseView">The case view to process</param>
        /// <returns>Output with the case view</returns>
        public CalculatorOutputShowData Calculate (SuperCaseView caseView)
        {
            // The output holds the same case view instance that was passed in, so changes made by
            // consumers affect the caller's view.
            var returnValue = new CalculatorOutputShowData()
            {
                CaseView = caseView
            };
            try
            {
                // A failing progress subscriber is logged and ignored, so the output is always
                // returned.
                ProgressEvent?.Invoke(100);
            }
            catch (Exception error)
            {
                Log.Error(error, error.Message ?? "");
            }

            return returnValue;
        }

        /// <summary>
        /// Loads calculator settings from a text string
        /// </summary>
        /// <param name="text">Text to deserialize</param>
        public void LoadSettingsFromText (string text)
        {
        }

        /// <summary>
        /// Saves calculator settings to a text string
        /// </summary>
        /// <returns>Empty string</returns>
        public string SaveSettingsToString ()
        {
            // An empty string stands for no settings; LoadSettingsFromText accepts it without
            // parsing.
            return string.Empty;
        }
    }
}
