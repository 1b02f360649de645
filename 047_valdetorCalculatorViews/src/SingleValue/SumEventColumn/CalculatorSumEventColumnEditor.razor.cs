/*
 * Provides the settings editor for a calculator that sums one event column. On init it builds a
 * fresh CalculatorSumEventColumn and fills the column dropdown from the case view's valid columns.
 * In edit mode it also copies the stored column name across. The dropdown writes the chosen name
 * straight into Calculator. ValidateInputSettings checks it with the validator below and reports
 * the outcome to the parent, and GetCalculator hands that same instance back to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using valdetor.BlockViews;
using valdetor.ComponentBus;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;
using valdetor.Engine.Model.Super;

namespace valdetor.CalculatorViews.SingleValue.SumEventColumn
{
    public class CalculatorSumEventColumnEditor : ValdetorCalculatorEditorBase
    {
        [Inject]
        private ILogger<CalculatorSumEventColumnEditor> Log { get; set; }

        public CalculatorSumEventColumn Calculator { get; set; }
        public CalculatorSumEventColumnValidator CalculatorValidator { get; set; }

        public List<string> EventColumns { get; set; }

        /// <summary>
        /// Errors while loading defaults go to RaiseException instead of propagating out of the
        /// component's initialization.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                SetDefaultValues(EditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Supplies the label/value pairs shown for a saved block; any block that is not a
        /// CalculatorBlock holding this calculator type yields null rather than an empty
        /// dictionary.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            if (block is CalculatorBlock calculatorBlock && calculatorBlock.Calculator is CalculatorSumEventColumn calculator)
            {
                return new Dictionary<string, object>
                {
                    { "Column Name", calculator.EventColumnName }
                };
            }
            return null;
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            Calculator = new CalculatorSumEventColumn();
            CalculatorValidator = new CalculatorSumEventColumnValidator();

            // The collection spread copies the valid columns into a new list that the dropdown
            // binds to.
            EventColumns = [.. CalculatorSumEventColumn.GetValidColumns(EditorWrapper.CaseView)];

            // The as-casts give null for any other block or calculator type, so edit mode expects
            // a CalculatorBlock with this calculator; only the column name is copied, leaving the
            // stored calculator untouched while the user edits.
            if (EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
            {
                var calculator = (EditorWrapper.ExistingBlock as CalculatorBlock).Calculator as CalculatorSumEventColumn;
                Calculator.EventColumnName = calculator.EventColumnName;

            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // Error messages are stored only when validation fails; on success
                // ValidationErrorMessages keeps what it held before, and the parent is told the
                // result in both cases.
                ValidationResult validationResult = CalculatorValidator.Validate(Calculator);
                if (!validationResult.IsValid)
                {
                    ValidationErrorMessages = [.. validationResult.Errors.Select(failure => failure.ErrorMessage)];
                    NotifyParent(validationResult.IsValid);
                }
                else
                {
                    NotifyParent(validationResult.IsValid);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override Object GetCalculator()
        {
            return Calculator;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ValdetorDropdownTextSingle>(0);
            builder.AddComponentParameter(1, "Items", EventColumns);
            builder.AddComponentParameter(2, "LabelText", "Activity Attribute");
            builder.AddComponentParameter(3, "SelectedItem", Calculator.EventColumnName);
            // Selecting an item writes the value straight into Calculator, so validation and
            // GetCalculator see the latest choice without a separate save step.
            builder.AddComponentParameter(4, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, value => Calculator.EventColumnName = value));
            builder.CloseComponent();
        }
    }

    public class CalculatorSumEventColumnValidator : AbstractValidator<CalculatorSumEventColumn>
    {
        public CalculatorSumEventColumnValidator()
        {
            // NotEmpty rejects a null, empty or whitespace-only column name, so nothing passes
            // until a real column is chosen.
            RuleFor(c => c.EventColumnName).NotEmpty();
        }
    }
}
