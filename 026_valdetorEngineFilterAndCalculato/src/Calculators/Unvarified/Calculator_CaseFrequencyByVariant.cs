using System;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
#nullable enable

namespace valdetor.Engine.FilterAndCalculator.Calculators.Unvarified
{
    /// <summary>
    /// A calculator that counts the number of case by variant.
    /// It does not get the actual cases, just the number.
    /// For normal uses, we recommend using the filter and calculator option to populate a data table grid.
    /// </summary>
    public class Calculator_CaseFrequencyByVariant : CalculatorBase, ICalculator<VariantInfo[]>
    {
        public event CalculateProgressChangedEventHandler? ProgressEvent;

        /// <summary>
        /// Check to see if we can generate a valid output file.
        /// This work will vary greatly depending on the type of calculator.  Some calculators have rules about the current state
        /// the SuperLog must be in.  If these rules are not met, an error will be returned.
        /// </summary>
        /// <returns>Result of the validation including error messages if the calculator found a problem.</returns>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(BlockResultTypeEnum.Success);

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
        /// The Calculate function for a given operator.  This is the core to the operator and does the actual computations against the SuperLog.
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public VariantInfo[] Calculate(SuperCaseView caseView)
        {
            // Count-only variant grouping. Unlike the table variant calculator, no case arrays,
            // names or durations are collected.
            var list = caseView.Rows.GroupBy(c => c.Variant)
                .Select(grp => new VariantInfo()
                {
                    Variant = grp.Key,
                    Count = grp.Count(),
                    SampleCase = grp.First(),
                    EventCount = grp.First().EventCount
                }).ToArray();

            // Total case count, used as the denominator. An empty view gives no groups, so the
            // loop below never divides by zero.
            var sum = list.Sum(p => p.Count);
            // The array is returned in descending count order, with the most frequent variant
            // first.
            var orderedList = list.OrderByDescending(p => p.Count).ToArray();

            foreach (var aggValue in orderedList)
            {
                // Percent is a fraction between 0 and 1, not a value from 0 to 100. Three cases
                // out of 12 give 0.25.
                aggValue.Percent = ((double)aggValue.Count) / (double)sum;
            }
            // Progress is reported as 100 only after all work is done. Subscriber exceptions are
            // logged and swallowed.
            try
            {
                this.ProgressEvent?.Invoke(100);
            }
            catch (Exception error)
            {
                Log.Error(error, error.Message ?? "");
            }

            return orderedList;
        }


        #region On Disk Saving

        /// <summary>
        /// Loads additional custom configuration values from JSON.
        /// </summary>
        /// <param name="text"></param>
        public void LoadSettingsFromText(string text)
        {
            // Nothing to load here
        }

        /// <summary>
        /// Saves additional custom configuration values
        /// </summary>
        /// <returns>A JSON block with the serialized results</returns>
        public string SaveSettingsToString()
        {
            return "";
        }

        #endregion
    }
}
