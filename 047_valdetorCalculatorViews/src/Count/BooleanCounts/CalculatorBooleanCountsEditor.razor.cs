/*
 * Blazor editor for a boolean-counts calculator, where the user picks columns from a multi-select
 * dropdown that writes into ColumnNames. Initialization creates a fresh calculator and validator.
 * SetDefaultValues then loads the columns the case view allows, copies the column names when an
 * existing block is being edited, and validates. ValidateInputSettings rebuilds the error list and
 * reports overall validity to the parent. GetParameters summarizes a saved block as its column
 * count.
 */
using FluentValidation;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Count;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.Count.BooleanCounts
{
    public class CalculatorBooleanCountsEditor : ValdetorCalculatorEditorBase
    {
        private CalculatorBooleanCounts Calculator { get; set; }

        private List<SuperColumn> ValidColumns { get; set; }


        private CalculatorBooleanCountsValidator Validator { get; set; }

        protected override void OnInitialized()
        {
            ValidColumns = new List<SuperColumn>();
            Calculator = new CalculatorBooleanCounts();
            Validator = new CalculatorBooleanCountsValidator();
            // This must run after the calculator and validator are created, because
            // SetValidColumns and ValidateInputSettings both use them.
            SetDefaultValues(EditorWrapper.CaseView);
        }

        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        protected override object GetCalculator()
        {
            return Calculator;
        }

        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            try
            {
                // The as-casts give null for any other block type, so that block falls through to
                // an empty dictionary; a matching block with null ColumnNames reports 0.
                CalculatorBooleanCounts calculator = (block as CalculatorBlock)?.Calculator as CalculatorBooleanCounts;
                if (calculator != null)
                    return new Dictionary<string, object>()
                    {
                        { "Column Count", calculator.ColumnNames?.Length ?? 0 },
                    };
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }

            return new Dictionary<string, object>();
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            SetValidColumns(caseView);
            // Only edit mode takes over the saved selection; a new block starts with the fresh
            // calculator's ColumnNames. The assignment shares the existing block's array rather
            // than copying it.
            if (EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
            {
                CalculatorBooleanCounts calculator = (EditorWrapper.ExistingBlock as CalculatorBlock).Calculator as CalculatorBooleanCounts;
                Calculator.ColumnNames = calculator.ColumnNames;
            }
            ValidateInputSettings();
        }


        public override void ValidateInputSettings()
        {
            try
            {
            // Cleared first so that messages from an earlier validation don't pile up with the new
            // ones.
            ValidationErrorMessages.Clear();
            var validationResults = Validator.Validate(Calculator);
            if (!validationResults.IsValid)
            {
                ValidationErrorMessages.AddRange(validationResults.Errors.Select(e => e.ErrorMessage));
            }
            // The parent is told the settings are valid only when no error message remains.
            NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        #region Private Methods

        private void SetValidColumns(SuperCaseView caseView)
        {
            // If Calculator were null, ValidColumns would become null and the dropdown would
            // receive no items.
            ValidColumns = Calculator?.GetValidColumns(caseView).ToList();
        }
        #endregion

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Calculator is not null)
            {
                __builder.OpenComponent<ValdetorDropdownAttributesMulti>(0);
                __builder.AddComponentParameter(1, "LabelText", "Columns");
                __builder.AddComponentParameter(2, "Items", ValidColumns);
                __builder.AddComponentParameter(3, "SelectedItemNames", Calculator.ColumnNames);
                // Each change in the dropdown replaces Calculator.ColumnNames with the newly
                // selected names.
                __builder.AddComponentParameter(4, "SelectedItemNamesChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string[]>(this, __value => Calculator.ColumnNames = __value));
                __builder.CloseComponent();
            }
        }
    }

    internal class CalculatorBooleanCountsValidator : AbstractValidator<CalculatorBooleanCounts>
    {
        public CalculatorBooleanCountsValidator()
        {
            // CascadeMode.Stop makes a null array report only the NotNull error; a non-null empty
            // array fails NotEmpty instead.
            RuleFor(r => r.ColumnNames).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
        }
    }
}
