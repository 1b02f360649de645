/*
 * Wraps an IFilter as a calculator whose result pairs the case view before filtering with the view
 * the filter returns. Calculate runs the wrapped filter, then reports full progress, and settings
 * are saved and loaded through that filter. Filter must be set before Calculate is called, because
 * the parameterless constructor leaves it null.
 */
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using System;

namespace valdetor.Engine.FilterAndCalculator.Filter.CompareCalculators
{
    public class CalculatorFilterInfo : CalculatorBase, ICalculator<FilterInfo>
    {
        public CalculatorFilterInfo()
        {
            Filter = null;
        }

        public CalculatorFilterInfo(IFilter filter)
        {
            Filter = filter;
        }

        public IFilter Filter { get; set; }

        public event CalculateProgressChangedEventHandler ProgressEvent;

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(BlockResultTypeEnum.Success);
        }

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public FilterInfo Calculate(SuperCaseView caseView)
        {
            // The filter runs inside the initializer, so any exception it throws escapes before
            // progress is reported.
            FilterInfo output = new FilterInfo
            {
                InCaseView = caseView,
                OutCaseView = Filter.Filter(caseView)
            };

            // An exception from a progress subscriber is logged and swallowed so that the computed
            // result is still returned.
            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception error)
            {
                Log.Error(error, error.Message ?? "");
            }
            return output;
        }

        /// <summary>
        /// The settings are those of the wrapped filter.
        /// </summary>
        public string SaveSettingsToString()
        {
            // With no wrapped filter this returns null, and loading does nothing.
            return Filter?.SaveSettingsToString();
        }

        public void LoadSettingsFromText(string text)
        {
            Filter?.LoadSettingsFromText(text);
        }
    }
}
