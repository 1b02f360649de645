/*
 * Checks the settings of a CalculatorCausalAnalysis before a run and gathers every broken rule
 * into one ValidationResult, whose IsValid is true only when no message was added. Unlike
 * IsCaseViewValid, it looks at no case view and keeps checking after a failure, so a caller sees
 * every problem at once; only a null calculator ends the pass early.
 */
using System.Collections.Generic;

namespace valdetor.Engine.FilterAndCalculator.Calculator.AI.CausalAnalysis
{
    /// <summary>
    /// Validation inputs for Causal Analysis.
    /// </summary>
    public sealed class CalculatorCausalAnalysisValidator
    {
        /// <summary>
        /// Validate the calculator before running it.
        /// </summary>
        /// <param name="calculator">The calculator instance to validate.</param>
        /// <returns>A validation result describing all blocking issues.</returns>
        public ValidationResult Validate(CalculatorCausalAnalysis calculator)
        {
            var result = new ValidationResult();

            // Returning here keeps the later checks from reading members of a null calculator.
            if (calculator == null)
            {
                result.Errors.Add("Calculator is null.");
                return result;
            }

            // An outcome needs either explicit filters (NumberOfFilters of 1 or more) or
            // FilterList entries that Calculate can run to build the outcome subset.
            if (calculator.NumberOfFilters < 1 && calculator.FilterList.List.Count == 0)
                result.Errors.Add("An outcome filter is required.");

            if (!calculator.AutoInput)
            {
                if (calculator.InputColumnNames == null || calculator.InputColumnNames.Length == 0)
                    result.Errors.Add("At least one input column must be selected.");
            }

            // Both bounds are inclusive: 1 and 1000 pass, while 0 and 1001 fail.
            if (calculator.BeamWidth is < 1 or > 1000)
                result.Errors.Add("Beam width must be between 1 and 1000.");

            if (calculator.MaxDepth is < 1 or > 5)
                result.Errors.Add("Max depth must be between 1 and 5.");

            if (calculator.MinCoverageCases < 3)
                result.Errors.Add("Minimum coverage cases must be at least 3.");

            if (calculator.MinCoverageFraction is < 0 or > 1)
                result.Errors.Add("Minimum coverage fraction must be between 0 and 1.");

            if (calculator.MinLift is < 1 or > 100)
                result.Errors.Add("Minimum lift must be between 1 and 100.");

            // Both ends are excluded here, unlike the inclusive ranges above: 0.05 passes, while 0
            // and 1 fail.
            if (calculator.FdrAlpha <= 0 || calculator.FdrAlpha >= 1)
                result.Errors.Add("FDR alpha must be strictly between 0 and 1.");

            if (calculator.MaxReturned is < 1 or > 200)
                result.Errors.Add("Max returned must be between 1 and 200.");

            // The range is half-open: 0 fails and 1 passes.
            if (calculator.RedundancyJaccard <= 0 || calculator.RedundancyJaccard > 1)
                result.Errors.Add("Redundancy Jaccard must be greater than 0 and at most 1.");

            // 0 stays valid because Calculate treats it as switching sampling off.
            if (calculator.SamplingThreshold < 0)
                result.Errors.Add("Sampling threshold cannot be negative (use 0 to disable).");

            return result;
        }
    }

    /// <summary>
    /// Outcome of a validation pass -- collection of errors.
    /// </summary>
    public sealed class ValidationResult
    {
        /// <summary>
        /// True when the collection of errors is empty.
        /// </summary>
        public bool IsValid => Errors.Count == 0;

        /// <summary>
        /// Blocking validation errors.
        /// </summary>
        public List<string> Errors { get; } = new List<string>();
    }
}
