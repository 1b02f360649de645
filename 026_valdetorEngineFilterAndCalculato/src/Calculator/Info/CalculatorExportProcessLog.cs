using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Helpers;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Info
{
    /// <summary>
    /// Calculate the number of cases
    /// </summary>
    public class CalculatorExportProcessLog : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        #region Properties

        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Should we export the calculated attributes
        /// </summary>
        public bool ExportCalculatedAttributes { get; set; }

        /// <summary>
        /// Should we export the derived attributes
        /// </summary>
        public bool ExportDerivedAttributes { get; set; } = true;

        #endregion Properties

        /// <summary>
        /// returns english
        /// </summary>
        public string ToEnglish(SuperCaseView caseView)
        {
            if (ExportCalculatedAttributes && ExportDerivedAttributes)
            {
                return "Export process log with derived and calculated attributes";
            }
            else if (ExportDerivedAttributes)
            {
                return "Export process log with derived attributes";
            }
            else if (ExportCalculatedAttributes)
            {
                return "Export process log with calculated attributes";
            }

            return "Export process log attributes with original attributes";
        }

        /// <summary>
        /// Perform the calculation and return the result
        /// </summary>
        /// <param name="caseView">The caseview with the data where the calculator should be run against</param>
        /// <returns>The result as a calculator result</returns>
        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            // The output holds the case count and no table, and the case view is passed on
            // unchanged.
            var filterResult = new CalculatorOutputBase(GetType().Name ?? "", caseView.Rows.Count, null)
            {
                OutputCaseView = caseView
            };
            var progressChanged = ProgressEvent;
            if (progressChanged != null)
            {
                progressChanged(100);
            }

            return filterResult;
        }

        /// <summary>
        /// Validate to make sure the settings are correct for the current caseViews.  If the settings are invalid then return false
        /// </summary>
        /// <param name="caseView">The caseview that gets checked</param>
        /// <returns>The true if the calculator is valid</returns>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(BlockResultTypeEnum.Success);
        }

        /// <summary>
        /// No settings are saved, so both export flags return to their defaults (calculated off,
        /// derived on) after a save and load.
        /// </summary>
        public string SaveSettingsToString()
        {
            return "";
        }

        public void LoadSettingsFromText(string text)
        {
            return;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }
    }
}
