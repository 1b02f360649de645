/*
 * Computes activity frequencies for a case view by handing the work to an event-column frequency
 * calculator aimed at the log's activity column. It then reports completion through ProgressEvent
 * and returns that calculator's output unchanged. Validation always reports success, and
 * SaveSettingsToString and LoadSettingsFromText keep no settings.
 */
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json.Serialization;
using System;

namespace valdetor.Engine.FilterAndCalculator.Calculators
{
    public class CalculatorActivityFrequency : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        public event CalculateProgressChangedEventHandler? ProgressEvent;

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var resultBlock = new CalculatorResult(BlockResultTypeEnum.Success);

            return resultBlock;
        }

        public string? ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }


        /// <summary>
        /// Does the actual calculation on the CaseView
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            // When the event table names no activity column, the column called "Activity" is used
            // instead.
            var calculator = new CalculatorEventFrequencyByEventColumn(caseView.CaseTable.Log.EventTable.ActivityColumnName ?? "Activity", 100);
            var result = calculator.Calculate(caseView);

            try
            {
                //if this is long running task then send time to estimate completion to the block progress then
                if (ProgressEvent != null)
                {
                    // Progress is reported once, as 100, and only after the result exists. An
                    // exception thrown by a subscriber is logged and does not stop the result from
                    // being returned.
                    ProgressEvent(100);
                }
            }
            catch (Exception ex)
            {
                valdetor.SuperLogging.Log.Error(ex, ex.Message ?? "");
            }

            return result;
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
