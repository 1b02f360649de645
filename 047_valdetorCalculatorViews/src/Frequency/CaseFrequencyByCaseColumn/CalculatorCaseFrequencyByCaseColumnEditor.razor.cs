/*
 * Lets a user pick a case column and a row limit for a case-frequency calculator and checks the
 * choice before it is used. On initialisation SetDefaultValues creates a fresh calculator and
 * validator and loads the valid column names from the wrapper's case view. In edit mode it also
 * copies the existing block's column and row limit into that fresh instance. The dropdown and
 * number input write straight into it, ValidateInputSettings reports the validator's verdict to
 * the parent, and GetCalculator hands the edited instance out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;
using valdetor.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;

namespace valdetor.CalculatorViews.Frequency.CaseFrequencyByCaseColumn
{
    public class CalculatorCaseFrequencyByCaseColumnEditor : ValdetorCalculatorEditorBase
    {
        public CalculatorCaseFrequencyByCaseColumn Calculator { get; set; }

        public CalculatorCaseFrequencyByCaseColumnValidator CalculatorValidator { get; set; }

        public List<string> CaseColumns { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                // SetDefaultValues catches its own errors, so this outer catch is reached only by
                // failures outside it.
                SetDefaultValues(EditorWrapper.CaseView);
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            // The pattern match covers a null block, a non-calculator block and a different
            // calculator type, and all three return an empty dictionary.
            if ((block as CalculatorBlock)?.Calculator is CalculatorCaseFrequencyByCaseColumn calculator)
            {
                return new Dictionary<string, object>
                {
                    { "Column Name", calculator.CaseColumnName },
                    { "Max Rows", calculator.MaxRows }
                };
            }

            return new Dictionary<string, object>();
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            try
            {
                // Edits go into a separate instance, and the existing block's calculator is only
                // read from.
                Calculator = new CalculatorCaseFrequencyByCaseColumn();
                CalculatorValidator = new CalculatorCaseFrequencyByCaseColumnValidator();
                // This reads EditorWrapper.CaseView directly rather than the caseView parameter;
                // the two match when called from OnInitialized.
                CaseColumns = CalculatorCaseFrequencyByCaseColumn.GetValidCaseColumns(EditorWrapper.CaseView).ToList();
                // In Add mode the new calculator keeps its own default column name and MaxRows.
                if (EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
                {
                    var calculatorBlock = EditorWrapper.ExistingBlock as CalculatorBlock;
                    // A block holding another calculator type makes this null, so the next line
                    // throws and the catch reports it.
                    var currentCalculator = calculatorBlock.Calculator as CalculatorCaseFrequencyByCaseColumn;
                    Calculator.CaseColumnName = currentCalculator.CaseColumnName;
                    Calculator.MaxRows = currentCalculator.MaxRows;

                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                var validationResult = CalculatorValidator.Validate(Calculator);
                if (!validationResult.IsValid)
                {
                    // On failure the message list is replaced with the validator's messages; on
                    // success the list is left as it was.
                    ValidationErrorMessages = validationResult.Errors.Select(failure => failure.ErrorMessage).ToList();
                    NotifyParent(validationResult.IsValid);
                }
                else
                {
                    NotifyParent(validationResult.IsValid);
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        protected override object GetCalculator()
        {
            return Calculator;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Either field stays null if SetDefaultValues threw before setting it, and then
            // nothing is rendered.
            if (CaseColumns == null || Calculator == null)
            {
                return;
            }

            builder.OpenComponent<ValdetorDropdownTextSingle>(0);
            builder.AddComponentParameter(1, "LabelText", "Column Name");
            builder.AddComponentParameter(2, "Items", CaseColumns);
            builder.AddComponentParameter(3, "SelectedItem", Calculator.CaseColumnName);
            builder.AddComponentParameter(4, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, value =>
            {
                Calculator.CaseColumnName = value;
            }));
            builder.CloseComponent();

            builder.OpenComponent<ValdetorSimpleInputNumber<int>>(5);
            builder.AddComponentParameter(6, "LabelText", "Max Rows");
            // The input accepts 0, but the validator requires MaxRows above 0, so a value of 0
            // fails ValidateInputSettings.
            builder.AddComponentParameter(7, "min", "0");
            builder.AddComponentParameter(8, "Value", Calculator.MaxRows);
            builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<int>(this, value =>
            {
                Calculator.MaxRows = value;
            }));
            builder.CloseComponent();
        }
    }
}
