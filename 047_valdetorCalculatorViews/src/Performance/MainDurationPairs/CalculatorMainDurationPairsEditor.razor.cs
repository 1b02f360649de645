/*
 * Lets a user configure a Main Duration Pairs calculator and report whether the settings are
 * valid. It keeps its own CalculatorMainDurationPairs instance and three percent-scale copies (0
 * to 100) of the calculator's fractional thresholds (0 to 1). The inputs show the percent copies,
 * and their change handlers write the value divided by 100 back into the calculator.
 * ValidateInputSettings checks the calculator itself with a FluentValidation validator and passes
 * the outcome to NotifyParent. Calculator and Validator must be created before SetDefaultValues
 * runs, because it writes into Calculator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Performance;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;

namespace valdetor.CalculatorViews.Performance.MainDurationPairs
{
    /// <summary>
    /// Editor component for the Main Duration Pairs calculator.
    /// </summary>
    public class CalculatorMainDurationPairsEditor : ValdetorCalculatorEditorBase
    {
        #region Calculator and Validation

        /// <summary>
        /// The object that is validated and returned by GetCalculator; its three thresholds are
        /// fractions, while MaxVariants is a plain count.
        /// </summary>
        private CalculatorMainDurationPairs Calculator { get; set; }

        /// <summary>
        /// This and the next two properties are display copies in percent for the inputs, e.g. a
        /// fraction of 0.05 is shown as 5; validation never reads them.
        /// </summary>
        private double MinimumActivityCaseFrequency { get; set; }

        private double PercentVariantCaseCoverage { get; set; }

        private double MinimumPairCasePercent { get; set; }

        /// <summary>
        /// Validator
        /// </summary>
        private CalculatorMainDurationPairsValidator Validator { get; set; }

        #endregion

        #region Initialization and Set Up

        /// <summary>
        /// Order matters: SetDefaultValues copies into Calculator, so Calculator must already
        /// exist; the caseView argument is not read by SetDefaultValues.
        /// </summary>
        protected override void OnInitialized()
        {
            Calculator = new CalculatorMainDurationPairs();
            Validator = new CalculatorMainDurationPairsValidator();
            SetDefaultValues(EditorWrapper?.CaseView);
        }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// No title is generated for this calculator
        /// </summary>
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Return calculator SDK object
        /// </summary>
        protected override object GetCalculator()
        {
            return Calculator;
        }

        /// <summary>
        /// Return parameters to be shown in property grid
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            // Both pattern matches must succeed, otherwise an empty dictionary is returned; the
            // "P" format multiplies by 100 and adds a culture-dependent percent sign, so 0.05
            // appears as roughly "5.00 %".
            if (block is CalculatorBlock calculatorBlock
                && calculatorBlock.Calculator is CalculatorMainDurationPairs calculator)
            {
                return new Dictionary<string, object>
                {
                    { "Min. Activity Case Frequency (%)", calculator.MinimumActivityCaseFrequency.ToString("P") },
                    { "Variant Case Coverage (%)", calculator.PercentVariantCaseCoverage.ToString("P") },
                    { "Min. Pair Case (%)", calculator.MinimumPairCasePercent.ToString("P") }
                };
            }

            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Calculate default values for calculator
        /// </summary>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            try
            {
                // In edit mode five settings are copied from the existing block's calculator into
                // this editor's own instance; in any other mode Calculator keeps the values its
                // constructor set. The "as" casts give null on a type mismatch, which then throws
                // and is handled by the catch below.
                if (EditorWrapper.SettingsViewState == valdetor.BlockViews.ESettingsViewState.Edit)
                {
                    //Set values for editing
                    var calculator = (EditorWrapper.ExistingBlock as CalculatorBlock).Calculator as CalculatorMainDurationPairs;
                    Calculator.FollowMethod = calculator.FollowMethod;
                    Calculator.MinimumActivityCaseFrequency = calculator.MinimumActivityCaseFrequency;
                    Calculator.PercentVariantCaseCoverage = calculator.PercentVariantCaseCoverage;
                    Calculator.MaxVariants = calculator.MaxVariants;
                    Calculator.MinimumPairCasePercent = calculator.MinimumPairCasePercent;
                }

                // Percent copies are derived only after any edit-mode copy, so they match the
                // loaded values, e.g. 0.2 becomes 20.
                this.MinimumActivityCaseFrequency = Calculator.MinimumActivityCaseFrequency * 100;
                this.PercentVariantCaseCoverage = Calculator.PercentVariantCaseCoverage * 100;
                this.MinimumPairCasePercent = Calculator.MinimumPairCasePercent * 100;
            }
            catch (Exception e)
            {
                // Failures go to RaiseException and are not rethrown, so the percent copies can
                // stay at their defaults.
                RaiseException(e);
            }
        }

        /// <summary>
        /// Validate input parameters of calculator configuration
        /// </summary>
        public override void ValidateInputSettings()
        {
            // Clearing first keeps messages from an earlier run from piling up.
            ValidationErrorMessages.Clear();
            var result = Validator.Validate(Calculator);

            if (!result.IsValid)
            {
                ValidationErrorMessages.AddRange(result.Errors.Select(x => x.ErrorMessage));
            }

            // The parent receives true only when the validator produced no messages.
            NotifyParent(!ValidationErrorMessages.Any());
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Set the minimum activity case frequency.
        /// </summary>
        public void HandleOnMinimumActivityCaseFrequencyChanged(double result)
        {
            try
            {
                // Converts percent back to a fraction, e.g. 25 becomes 0.25, which fits the
                // validator's 0 to 1 range.
                Calculator.MinimumActivityCaseFrequency = result / 100;
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// Set the percent variant case coverage value.
        /// </summary>
        public void HandleOnPercentVariantCaseCoverageChanged(double result)
        {
            try
            {
                // Same scaling as the other handlers: 80 entered becomes 0.8 on the calculator.
                Calculator.PercentVariantCaseCoverage = result / 100;
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// Set the minimum pair's case percentage.
        /// </summary>
        public void HandleOnMinimumPairCasePercentChanged(double result)
        {
            try
            {
                // Same percent-to-fraction scaling: 10 entered becomes 0.1.
                Calculator.MinimumPairCasePercent = result / 100;
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }
        
        #endregion

        #region Rendering

        /// <summary>
        /// Renders the four calculator inputs in a three column grid
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Each percent input gets two callbacks: ValueChanged updates the display copy so the
            // bound value stays in step, and OnValueChanged stores the scaled fraction in
            // Calculator. The sequence numbers are fixed constants so Blazor can diff renders;
            // they must stay unique and unchanged between renders.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-grid tw-grid-cols-3 tw-gap-4");

            builder.OpenComponent<ValdetorSimpleInputNumber<double>>(2);
            builder.AddComponentParameter(3, "LabelText", "Min. Activity Case Frequency (%)");
            builder.AddComponentParameter(4, "OnValueChanged", EventCallback.Factory.Create<double>(this, HandleOnMinimumActivityCaseFrequencyChanged));
            builder.AddComponentParameter(5, "min", "0");
            builder.AddComponentParameter(6, "max", "100");
            builder.AddComponentParameter(7, "Value", MinimumActivityCaseFrequency);
            builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<double>(this, value => { MinimumActivityCaseFrequency = value; }));
            builder.CloseComponent();

            builder.OpenComponent<ValdetorSimpleInputNumber<double>>(10);
            builder.AddComponentParameter(11, "LabelText", "Variant Case Coverage (%)");
            builder.AddComponentParameter(12, "OnValueChanged", EventCallback.Factory.Create<double>(this, HandleOnPercentVariantCaseCoverageChanged));
            builder.AddComponentParameter(13, "min", "0");
            builder.AddComponentParameter(14, "max", "100");
            builder.AddComponentParameter(15, "Value", PercentVariantCaseCoverage);
            builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<double>(this, value => { PercentVariantCaseCoverage = value; }));
            builder.CloseComponent();

            // Max Variant Count has no percent copy and no scaling; it reads and writes
            // Calculator.MaxVariants directly.
            builder.OpenComponent<ValdetorSimpleInputNumber<int>>(18);
            builder.AddComponentParameter(19, "LabelText", "Max Variant Count");
            builder.AddComponentParameter(20, "min", "1");
            builder.AddComponentParameter(21, "max", "10000");
            builder.AddComponentParameter(22, "Value", Calculator.MaxVariants);
            builder.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { Calculator.MaxVariants = value; }));
            builder.CloseComponent();

            builder.OpenComponent<ValdetorSimpleInputNumber<double>>(25);
            builder.AddComponentParameter(26, "LabelText", "Min. Pair Case (%)");
            builder.AddComponentParameter(27, "OnValueChanged", EventCallback.Factory.Create<double>(this, HandleOnMinimumPairCasePercentChanged));
            builder.AddComponentParameter(28, "min", "0");
            builder.AddComponentParameter(29, "max", "100");
            builder.AddComponentParameter(30, "Value", MinimumPairCasePercent);
            builder.AddComponentParameter(31, "ValueChanged", EventCallback.Factory.Create<double>(this, value => { MinimumPairCasePercent = value; }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        #endregion
    }

    /// <summary>
    /// Validator class for Main Duration Pairs calculator inputs.
    /// </summary>
    class CalculatorMainDurationPairsValidator : AbstractValidator<CalculatorMainDurationPairs>
    {
        /// <summary>
        /// The ranges mirror the inputs: fractions 0 to 1 match the percent inputs' 0 to 100, and
        /// MaxVariants uses the same 1 to 10000 as its input. For an int, NotEmpty fails on 0, and
        /// NotNull always passes on a non-nullable value type.
        /// </summary>
        public CalculatorMainDurationPairsValidator()
        {
            RuleFor(x => x.FollowMethod).NotNull().NotEmpty();
            RuleFor(x => x.MinimumActivityCaseFrequency).InclusiveBetween(0.0, 1.0);
            RuleFor(x => x.MinimumPairCasePercent).InclusiveBetween(0.0, 1.0);
            RuleFor(x => x.PercentVariantCaseCoverage).InclusiveBetween(0.0, 1.0);
            RuleFor(x => x.MaxVariants).NotNull().NotEmpty().InclusiveBetween(1, 10000);
        }
    }
}
