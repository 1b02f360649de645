/*
 * Backs the settings editor for a resource performance versus conformance calculator.
 * OnInitialized creates a fresh calculator and validator, then SetDefaultValues fills the dropdown
 * option lists from the case view. In edit mode it also copies the existing block's settings onto
 * that fresh calculator. ValidateInputSettings checks the calculator, collects the error messages
 * and tells the parent whether there are none. GetParameters works separately from this state and
 * builds a label-to-value summary for any block it is given.
 */
using FluentValidation;
using Microsoft.AspNetCore.Components;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Performance;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;
using System.Linq;
using system = System;

namespace valdetor.CalculatorViews.Performance.ResourcePerformanceVsConformance
{
    public partial class CalculatorResourcePerformanceVsConformanceEditor : ValdetorCalculatorEditorBase
    {
        private CalculatorResourcePerformanceVsConformance Calculator { get; set; }

        private CalculatorResourcePerformanceVsConformanceValidator Validator { get; set; }

        private System.Collections.Generic.List<SuperColumn> ValidResourceColumns { get; set; }
        private System.Collections.Generic.List<SuperColumn> ValidPerformanceColumns { get; set; }
        private System.Collections.Generic.List<SuperColumn> ValidConformanceColumns { get; set; }
        private System.Collections.Generic.List<EnumAggregateFunction> ValidAggregateFunctions { get; set; }
        private System.Collections.Generic.List<TimeSpanDurationTypeEnum> ValidDurationTypes { get; set; }

        #region Startup

        protected override void OnInitialized()
        {
            Calculator = new CalculatorResourcePerformanceVsConformance();
            Validator = new CalculatorResourcePerformanceVsConformanceValidator();
            // These two lists are set to empty before SetDefaultValues, so if that call throws
            // before filling them, they stay empty rather than null.
            ValidAggregateFunctions = new System.Collections.Generic.List<EnumAggregateFunction>();
            ValidDurationTypes = new System.Collections.Generic.List<TimeSpanDurationTypeEnum>();

            SetDefaultValues(EditorWrapper.CaseView);
        }

        public override System.Threading.Tasks.Task AutoGenerateTitle()
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }

        protected override object GetCalculator()
        {
            return Calculator;
        }

        public override System.Collections.Generic.Dictionary<string, object> GetParameters(Engine.Blocks.BaseBlock block)
        {
            // Only a calculator block holding this calculator type yields entries; any other block
            // returns an empty dictionary. Column names go through GetAttributeDisplayName, while
            // the aggregation method, duration type and counts are passed as raw values.
            if (block is CalculatorBlock calculatorBlock && calculatorBlock.Calculator is CalculatorResourcePerformanceVsConformance calulatorResourceConformance)
            {
                return new System.Collections.Generic.Dictionary<string, object> {
                { "Resource Attribute", GetAttributeDisplayName(calulatorResourceConformance.ResourceColumnName, block) },
                { "Performance Attribute",  GetAttributeDisplayName(calulatorResourceConformance.PerformanceColumnName, block) },
                { "Conformance Attribute",  GetAttributeDisplayName(calulatorResourceConformance.ConformanceColumnName, block) },
                { "Performance Aggregation", calulatorResourceConformance.PerformanceAggregationMethod },
                { "Duration Type", calulatorResourceConformance.TimespanAggregateDurationType },
                { "Max Groups", calulatorResourceConformance.MaxGroups},
                { "Min Case Count", calulatorResourceConformance.MinimumCaseCount }
            };
            }
            else { return new System.Collections.Generic.Dictionary<string, object>(); }
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            try
            {
                // The column lists are filled in this order inside the try, so an exception
                // partway leaves the earlier lists filled and the later ones with their previous
                // values.
                ValidResourceColumns = CalculatorResourcePerformanceVsConformance.GetValidResourceColumns(caseView).ToList();
                ValidPerformanceColumns = CalculatorResourcePerformanceVsConformance.GetValidPerformanceColumns(caseView).ToList();
                ValidConformanceColumns = CalculatorResourcePerformanceVsConformance.GetValidConformanceColumns(caseView).ToList();
                ValidAggregateFunctions = CalculatorResourcePerformanceVsConformance.GetValidAggregateMethods().ToList();

                SetValidDurationTypes();

                // Outside edit mode the calculator keeps whatever values its constructor gives it.
                if (EditorWrapper.SettingsViewState == global::valdetor.BlockViews.ESettingsViewState.Edit)
                {
                    // Each setting is copied field by field onto the calculator created in
                    // OnInitialized, so the existing block's calculator object is not the one
                    // being edited. A setting added to the calculator needs its own line here, or
                    // it is lost when a block is edited.
                    CalculatorResourcePerformanceVsConformance existingCalculatorResourcePerformanceVsConformance = (EditorWrapper.ExistingBlock as CalculatorBlock).Calculator as CalculatorResourcePerformanceVsConformance;

                    Calculator.ResourceColumnName = existingCalculatorResourcePerformanceVsConformance.ResourceColumnName;
                    Calculator.PerformanceColumnName = existingCalculatorResourcePerformanceVsConformance.PerformanceColumnName;
                    Calculator.ConformanceColumnName = existingCalculatorResourcePerformanceVsConformance.ConformanceColumnName;
                    Calculator.PerformanceAggregationMethod = existingCalculatorResourcePerformanceVsConformance.PerformanceAggregationMethod;
                    Calculator.TimespanAggregateDurationType = existingCalculatorResourcePerformanceVsConformance.TimespanAggregateDurationType;
                    Calculator.MinimumCaseCount = existingCalculatorResourcePerformanceVsConformance.MinimumCaseCount;
                    Calculator.MaxGroups = existingCalculatorResourcePerformanceVsConformance.MaxGroups;
                }
            }
            catch (system.Exception error)
            {
                // Any failure in loading options or copying settings is handed to RaiseException
                // instead of propagating out of initialization.
                RaiseException(error);
            }
        }

        public override void ValidateInputSettings()
        {
            // Clearing first stops messages from an earlier validation from piling up with the new
            // ones.
            ValidationErrorMessages.Clear();

            var validationResult = Validator.Validate(Calculator);
            if (!validationResult.IsValid)
                ValidationErrorMessages.AddRange(validationResult.Errors.Select(x => x.ErrorMessage));

            // The parent is told the settings are valid only when no message was collected.
            NotifyParent(!ValidationErrorMessages.Any());
        }

        /// <summary>
        /// A fixed set of six units that does not depend on the case view; the dropdown shows them
        /// in this listed order.
        /// </summary>
        private void SetValidDurationTypes()
        {
            ValidDurationTypes = new System.Collections.Generic.List<TimeSpanDurationTypeEnum>
            {
                TimeSpanDurationTypeEnum.Days,
                TimeSpanDurationTypeEnum.Hours,
                TimeSpanDurationTypeEnum.Minutes,
                TimeSpanDurationTypeEnum.Months,
                TimeSpanDurationTypeEnum.Seconds,
                TimeSpanDurationTypeEnum.Years
            };
        }

        #endregion Startup
    }
}
