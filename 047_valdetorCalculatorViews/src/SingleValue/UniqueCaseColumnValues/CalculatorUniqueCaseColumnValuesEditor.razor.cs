/*
 * Edits the settings of a unique-case-column-values calculator. A dropdown lists the case columns
 * the calculator accepts, and the chosen column's name is stored on a fresh calculator object that
 * GetCalculator hands out. Initialization builds that calculator, loads the columns and, when
 * editing an existing block, copies its column name and looks up the matching column so the
 * dropdown shows it as selected. Validation results go to the parent through NotifyParent.
 */
using FluentValidation;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using System;
using System.Collections.Generic;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;
using valdetor.Engine.Model.Super;
using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;
using System.Linq;
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using valdetor.Engine.Blocks;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.SingleValue.UniqueCaseColumnValues
{
    public class CalculatorUniqueCaseColumnValuesEditor : ValdetorCalculatorEditorBase
    {
        [Inject]
        private ILogger<CalculatorUniqueCaseColumnValuesEditor> Log { get; set; }

        public CalculatorUniqueCaseColumnValues Calculator { get; set; }

        public CalculatorUniqueCaseColumnValuesValidator CalculatorValidator { get; set; }

        public List<SuperColumn> CaseColumns { get; private set; }

        public SuperColumn CaseColumn { get; set; }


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
        /// Returns the chosen column name under the label Column Name for a block holding this
        /// calculator type. A null block or any other block gives null.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            var calculatorBlock = block as CalculatorBlock;
            var calculator = calculatorBlock?.Calculator as CalculatorUniqueCaseColumnValues;

            if (calculator != null)
            {
                return new Dictionary<string, object> { { "Column Name", calculator.CaseColumnName } };
            }

            return null;
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            Calculator = new CalculatorUniqueCaseColumnValues();
            CalculatorValidator = new CalculatorUniqueCaseColumnValuesValidator();

            // The valid columns come from EditorWrapper.CaseView, not from the caseView argument;
            // in the call from OnInitialized the two are the same view.
            CaseColumns = CalculatorUniqueCaseColumnValues.GetValidColumns(EditorWrapper.CaseView).ToList();

            if (EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
            {
                var calculatorBlock = EditorWrapper.ExistingBlock as CalculatorBlock;

                // In edit mode the existing block must be a CalculatorBlock holding this
                // calculator type. Otherwise a cast gives null and the member access throws, which
                // OnInitialized catches and reports.
                var calculator = calculatorBlock.Calculator as CalculatorUniqueCaseColumnValues;

                this.Calculator.CaseColumnName = calculator.CaseColumnName;
                if (!String.IsNullOrEmpty(calculator.CaseColumnName))
                {
                    // Only a non-empty name is looked up, so an unset name leaves CaseColumn null
                    // and the dropdown with nothing selected.
                    CaseColumn = caseView.Log.GetColumn(calculator.CaseColumnName);
                }
            }

            // Validating at once tells the parent whether the starting settings pass; a new
            // calculator has no column name, so it starts out failing the NotEmpty rule.
            ValidateInputSettings();
        }

        public override void ValidateInputSettings()
        {
            try
            {
                ValidationResult result = CalculatorValidator.Validate(Calculator);

                if (!result.IsValid)
                {
                    // Only a failed result replaces the message list, holding one text per failed
                    // rule.
                    this.ValidationErrorMessages = result.Errors.Select(failure => failure.ErrorMessage).ToList();
                }

                this.NotifyParent(result.IsValid);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void HandleCaseColumnChanged(SuperColumn column)
        {
            // The dropdown may report null, which clears both the selection and the stored name,
            // so a later validation would fail the NotEmpty rule.
            CaseColumn = column;
            Calculator.CaseColumnName = column?.ColumnName;
        }

        protected override object GetCalculator()
        {
            return Calculator;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (CaseColumns != null)
            {
                builder.OpenComponent<ValdetorDropdownAttributesSingle>(0);
                builder.AddComponentParameter(1, "LabelText", "Column Name");
                builder.AddComponentParameter(2, "Items", CaseColumns);
                builder.AddComponentParameter(3, "SelectedItemName", CaseColumn?.ColumnName);
                builder.AddComponentParameter(4, "OnSelectedItemChanged", EventCallback.Factory.Create<SuperColumn>(this, HandleCaseColumnChanged));
                builder.CloseComponent();
            }
        }
    }
}
