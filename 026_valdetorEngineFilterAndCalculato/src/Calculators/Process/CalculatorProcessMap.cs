using valdetor.Engine.Algorithm;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Engine.ProcessMap;
using Newtonsoft.Json;
using System;
using System.Diagnostics;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Process
{
    /// <summary>
    /// This calculator generates a process map.   A process map is a visual representation of how different activities come together in succession.
    /// ![CalculatorProcessMap](./images/CalculatorProcessMap.png)
    /// </summary>
    public class CalculatorProcessMap : CalculatorBase, ICalculator<CalculatorProcessMapOutput>
    {
        /// <summary>
        /// Algorithm to be used to sort the variants before sending into the layout algorithm.
        /// </summary>
        public VariantSortMethodEnum VariantSortMethod { get; set; } = VariantSortMethodEnum.Cluster;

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
            // Returns null rather than a phrase, so callers building descriptions must tolerate a
            // missing value.
            return null;
        }

        /// <summary>
        /// Validates that this calculator is valid
        /// </summary>
        /// <param name="caseView">The operator that would be calculated</param>
        /// <returns>A validation result object that represents the validity of this calculator</returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            // Always reports NotImplemented and suggests no settings, unlike the process-follows
            // calculator.
            ValidationAndSuggestionReturn returnObject = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);

            return returnObject;
        }

        public CalculatorProcessMapOutput Calculate(SuperCaseView caseView)
        {
            CalculatorProcessMapOutput returnValue = new CalculatorProcessMapOutput()
            {
                CaseView = caseView,
                OperatorName = "CalculatorProcessMap"
            };

            // Timing starts before the worker is created, so LayoutDuration includes worker
            // construction as well as the layout itself.
            Stopwatch stopwatch = Stopwatch.StartNew();

            ProcessMapLayoutWorker worker = new ProcessMapLayoutWorker(caseView);
            // The sort method must be set before the layout call, since the worker sorts variants
            // before laying them out.
            worker.VariantSort = VariantSortMethod;
            // Both slider values are fixed here, 0.1 and 0, so only VariantSortMethod can vary the
            // layout between runs.
            worker.CalculateLayoutUsingSliders(0.1f, 0f);

            returnValue.Layout = worker.FinalLayout;

            // Stopped before the progress event so subscriber time is not counted in the duration.
            stopwatch.Stop();

            returnValue.LayoutDuration = stopwatch.Elapsed;

            returnValue.Result = new CalculatorResult(BlockResultTypeEnum.Success);
            // The single value reported for this calculator is the layout time, not anything
            // derived from the map.
            returnValue.SingleValue = returnValue.LayoutDuration;

            // A failing progress subscriber is logged and ignored so the completed layout is still
            // returned.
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
            // Only VariantSortMethod is copied; a null result leaves the current sort method, and
            // a missing key yields Cluster.
            CalculatorProcessMap? settingsObject = JsonConvert.DeserializeObject<CalculatorProcessMap>(text);
            if (settingsObject != null)
            {
                VariantSortMethod = settingsObject.VariantSortMethod;
            }

        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

    }
}
