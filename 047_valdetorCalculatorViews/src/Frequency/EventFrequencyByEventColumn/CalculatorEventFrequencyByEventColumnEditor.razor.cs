/*
 * Provides the settings editor, and its FluentValidation rules, for a calculator that counts event
 * frequency by one event column. On initialization, SetDefaultValues builds a new calculator and
 * validator and lists the valid event columns of the wrapper's case view. It sets MaxRows to 100
 * and, in edit mode, copies the column name and row limit from the existing block's calculator.
 * The dropdown and number input write straight back into Calculator. ValidateInputSettings checks
 * that instance and tells the parent whether it passed, and GetCalculator returns the same
 * instance.
 */
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;

namespace valdetor.CalculatorViews.Frequency.EventFrequencyByEventColumn
{
    public class CalculatorEventFrequencyByEventColumnEditor : ValdetorCalculatorEditorBase
    {
        private List<string> EventColumns { get; set; }
        public CalculatorEventFrequencyByEventColumn Calculator { get; set; }
        public CalculatorEventFrequencyByEventColumnValidator CalculatorValidator { get; set; }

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

        /// <summary>
        /// Generates no title. The method completes at once without changing anything.
        /// </summary>
        public override async Task AutoGenerateTitle()
        {
            await Task.CompletedTask;
            return;
        }

        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            // Both type patterns must match. Any other block or calculator type gets an empty
            // dictionary rather than null.
            if (block is CalculatorBlock calculatorBlock &&
                calculatorBlock.Calculator is CalculatorEventFrequencyByEventColumn calculator)
                return new Dictionary<string, object>
                {
                    { "Column Name", calculator.EventColumnName },
                    { "Max Rows", calculator.MaxRows }
                };

            return new Dictionary<string, object>();
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            // A new instance is created on every call, so earlier edits are discarded whenever the
            // defaults are set again.
            Calculator = new CalculatorEventFrequencyByEventColumn();
            CalculatorValidator = new CalculatorEventFrequencyByEventColumnValidator();

            // The valid columns are copied into a list so the dropdown receives a concrete set of
            // items.
            EventColumns = CalculatorEventFrequencyByEventColumn.GetValidEventColumns(EditorWrapper.CaseView).ToList();
            // This default is set before the edit branch, so in edit mode the saved MaxRows
            // replaces it.
            Calculator.MaxRows = 100;

            if (EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
            {
                // Edit mode expects the existing block to be a CalculatorBlock holding this
                // calculator type. Otherwise a cast gives null, reading a property of it throws,
                // and the catch in OnInitialized reports the error.
                var existingBlock = EditorWrapper.ExistingBlock as CalculatorBlock;
                var settings =
                    existingBlock.Calculator as CalculatorEventFrequencyByEventColumn;
                Calculator.EventColumnName = settings.EventColumnName;
                Calculator.MaxRows = settings.MaxRows;
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // For example, with no column chosen and MaxRows at 0, both rules fail. Two
                // messages are stored and the parent is told false.
                var validationResult = CalculatorValidator.Validate(Calculator);

                if (!validationResult.IsValid)
                {
                    // Only the message text of each failure is kept, in the order the validator
                    // returned the failures.
                    ValidationErrorMessages =
                        validationResult.Errors.Select(failure => failure.ErrorMessage).ToList();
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

        protected override object GetCalculator()
        {
            return Calculator;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing renders until SetDefaultValues has filled both values. The callbacks assign
            // directly into Calculator, so the instance GetCalculator returns already holds the
            // user's edits.
            if (EventColumns != null && Calculator != null)
            {
                builder.OpenComponent<ValdetorDropdownTextSingle>(0);
                builder.AddComponentParameter(1, "LabelText", "Activity Attribute");
                builder.AddComponentParameter(2, "Items", EventColumns);
                builder.AddComponentParameter(3, "SelectedItem", Calculator.EventColumnName);
                builder.AddComponentParameter(4, "SelectedItemChanged",
                    EventCallback.Factory.Create<string>(this, value => Calculator.EventColumnName = value));
                builder.CloseComponent();

                builder.OpenComponent<ValdetorSimpleInputNumber<int>>(5);
                builder.AddComponentParameter(6, "LabelText", "Max Rows");
                // The input allows 0, but the validator requires MaxRows above 0. A value of 0 can
                // therefore be entered but fails ValidateInputSettings.
                builder.AddComponentParameter(7, "min", "0");
                builder.AddComponentParameter(8, "Value", Calculator.MaxRows);
                builder.AddComponentParameter(9, "ValueChanged",
                    EventCallback.Factory.Create<int>(this, value => Calculator.MaxRows = value));
                builder.CloseComponent();
            }
        }
    }

    /// <summary>
    /// These are the rules ValidateInputSettings applies to the editor's Calculator.
    /// </summary>
    public class CalculatorEventFrequencyByEventColumnValidator :
        AbstractValidator<CalculatorEventFrequencyByEventColumn>
    {
        public CalculatorEventFrequencyByEventColumnValidator()
        {
            RuleFor(c => c.EventColumnName).NotNull();
            // For example, a MaxRows of 100 passes, while 0 or any negative number fails
            // GreaterThan(0).
            RuleFor(c => c.MaxRows).NotNull().GreaterThan(0);
        }
    }
}
