using Newtonsoft.Json;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Helpers;
using System;
using System.Data;
using System.Linq;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Calculators.ShowData
{
    /// <summary>
    /// Output of the calculator that finds a single case's row so that it can be shown to the end user.
    /// </summary>
    public class CalculatorOutputCaseRow : CalculatorOutputBase
    {
        /// <summary>
        /// The valdetor.Engine.Model.Super.SuperCaseRow instance that was found based on the Case Id from which the user wants details
        /// </summary>
        public SuperCaseRow CaseRow { get; set; }


    }

    /// <summary>
    /// This finds the single row whose case id string matches CaseId so it can be shown. It has no
    /// validation, suggestion or description.
    /// </summary>
    public class CalculatorShowCaseData : CalculatorBase, ICalculator<CalculatorOutputCaseRow>
    {
        /// <summary>
        /// The Case Id for the case which the user wants data for
        /// </summary>
        public string CaseId { get; set; } = string.Empty;

        public CalculatorShowCaseData()
        {

        }

        /// <summary>
        /// The constructor to make a new ShowCaseData using the provided CaseId
        /// </summary>
        /// <param name="caseId"></param>
        public CalculatorShowCaseData(string caseId)
        {
            CaseId = caseId;
        }

        /// <summary>
        /// This event can be subscribed to by a method with a type of CalculateProgressChangedEventHandler that will receive progress updates as the calculation
        /// proceeds
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        // --------------------------------------------------------------------

        /// <summary>
        /// Check the valdetor.Engine.Model.Super.SuperCaseView and see if it is valid for the calculator to run.
        ///
        /// For the CalculatorShowCaseData it doesn't check anything, so it always returns a CalculatorResult with a value BlockResultTypeEnum.Success.
        /// </summary>
        /// <param name="caseView">valdetor.Engine.Model.Super.SuperCaseView to be checked</param>
        /// <returns>The model indicating if the calculation can run</returns>
        public CalculatorResult IsCaseViewValid (SuperCaseView caseView)
        {
            return new CalculatorResult (BlockResultTypeEnum.Success);
        }

        public string ToEnglish (SuperCaseView caseView)
        {
            return null;
        }

        /// <summary>
        /// Return the suggested setting for this operator useing the provided valdetor.Engine.Model.Super.SuperCaseView's log
        /// </summary>
        /// <param name="caseView">valdetor.Engine.Model.Super.SuperCaseView to be used to work on when generating the suggestion</param>
        /// <returns>A class indicating the suggested settings based on the given log.</returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest (SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn (ValidationAndSuggestionResultEnum.NotImplemented);
        }

        /// <summary>
        /// Calculate the case data using the provided valdetor.Engine.Model.Super.SuperCaseView
        /// </summary>
        /// <param name="caseView">The valdetor.Engine.Model.Super.SuperCaseView to calculate with</param>
        /// <returns>A valdetor.Engine.FilterAndCalculator.Calculators.ShowData.CalculatorOutputCaseRow instance of the case's data.</returns>
        public CalculatorOutputCaseRow Calculate (SuperCaseView caseView)
        {
            var result = new CalculatorOutputCaseRow();
            // The comparison is ordinal and case-sensitive. The first match wins if ids repeat,
            // and CaseRow stays null when nothing matches, so callers must handle a null row. A
            // null caseView throws here.
            result.CaseRow = caseView.Rows.Where(p => p.CaseIdString == CaseId).FirstOrDefault();

            try
            {
                // Progress is sent once at completion, and errors from subscribers are logged so
                // that the found row is still returned.
                ProgressEvent?.Invoke(100);
            }
            catch (Exception error)
            {
                Log.Error(error, error.Message ?? "");
            }

            return result;
        }

        // --------------------------------------------------------------------
        /// <summary>
        /// Serialize this Calculator object to a JSON string
        /// </summary>
        /// <returns>The string serialized from the object this method was called on</returns>
        public string SaveSettingsToString ()
        {
            // CaseId is part of the saved settings, so a saved block reopens on the same case.
            return ValdetorJson.SerializeObject(this);
        }

        // --------------------------------------------------------------------
        /// <summary>
        /// Deserialize the given JSON text to this calculator object
        /// </summary>
        /// <param name="text">The JSON string containing the serialized object</param>
        public void LoadSettingsFromText (string text)
        {
            var toLoad = JsonConvert.DeserializeObject<CalculatorShowCaseData> (text);
            // A null result keeps the current CaseId rather than resetting it to empty.
            if (toLoad != null)
            {
                CaseId = toLoad.CaseId;
            }
        }

    }
}
