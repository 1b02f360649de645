/*
 * Sets up an editor for a variant performance calculator: OnInitialized creates the calculator and
 * its validator, then SetDefaultValues fills the choice lists, copies settings from the existing
 * block when editing, and validates. ValidateInputSettings runs the validator and passes the
 * result to NotifyParent, so each settings load ends with the parent learning whether the current
 * values are valid. GetParameters reads a block's calculator back into a label-to-value map.
 */
using FluentValidation;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.FilterAndCalculator.Calculator.Variants;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.Variant.VariantPerformanceDisplay
{
    public partial class CalculatorVariantPerformanceEditor : ValdetorCalculatorEditorBase
    {
        public CalculatorVariantPerformance Calculator { get; set; }

        public CalculatorVariantPerformanceValidator CalculatorValidator { get; set; }

        public List<TimeSpanDurationTypeEnum> ValidDurationTypes { get; private set; }

        public List<SortOrderEnum> ValidSortOrder { get; private set; }

        public List<StatisticsValuesEnum> ValidSortValues { get; private set; }

        protected override void OnInitialized()
        {
            try
            {
                // Calculator and validator must exist before SetDefaultValues, which writes into
                // Calculator and ends by validating it; any failure goes to RaiseException instead
                // of escaping the lifecycle method.
                Calculator = new CalculatorVariantPerformance();
                CalculatorValidator = new CalculatorVariantPerformanceValidator();
                SetDefaultValues(EditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            // Duration types and sort statistics come from the calculator's own allowed sets,
            // while sort order offers every SortOrderEnum member.
            ValidDurationTypes = CalculatorVariantPerformance.GetValidDurationTypes().ToList();
            ValidSortOrder = SetValidSortOrder();
            ValidSortValues = CalculatorVariantPerformance.GetValidSortValues().ToList();
            if (EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
            {
                // Only these five settings are copied onto the fresh calculator; anything else
                // stays at its constructor default.
                var exsistingCalculator = (EditorWrapper.ExistingBlock as CalculatorBlock).Calculator as CalculatorVariantPerformance;

                Calculator.DurationType = exsistingCalculator.DurationType;
                Calculator.MaxVariants = exsistingCalculator.MaxVariants;
                Calculator.MinCaseCount = exsistingCalculator.MinCaseCount;
                Calculator.SortOrder = exsistingCalculator.SortOrder;
                Calculator.StatisticsSortValue = exsistingCalculator.StatisticsSortValue;
            }
            ValidateInputSettings();
        }

        private List<SortOrderEnum> SetValidSortOrder()
        {
            var validSortOrder = Enum.GetValues(typeof(SortOrderEnum)).Cast<SortOrderEnum>().ToList();
            return validSortOrder;
        }

        public override void ValidateInputSettings()
        {
            var result = CalculatorValidator.Validate(Calculator);

            // Messages are assigned only on failure; the validity flag goes to the parent in both
            // cases.
            if (!result.IsValid)
            {
                ValidationErrorMessages = result.Errors.Select(failure => failure.ErrorMessage).ToList();
            }
            NotifyParent(result.IsValid);
        }

        protected override object GetCalculator()
        {
            return Calculator;
        }

        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            // Only max variants, min case count and duration type are reported; a block of another
            // type or with another calculator yields an empty map.
            if (block is CalculatorBlock blocktype && blocktype.Calculator is CalculatorVariantPerformance calculator)
            {
                return new Dictionary<string, object>
                {
                    { "Max Variants", calculator.MaxVariants },
                    { "Min CaseCount", calculator.MinCaseCount },
                    { "Duration Type", calculator.DurationType }
                };
            }
            return new Dictionary<string, object>();
        }

        public override Task AutoGenerateTitle()
        {
            // Completes at once without producing a title.
            return Task.CompletedTask;
        }
    }
}
