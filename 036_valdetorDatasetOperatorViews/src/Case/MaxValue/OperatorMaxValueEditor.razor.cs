/*
 * Edits the settings of an OperatorMaxValue operator. On initialization it collects candidate
 * event columns from the case view's event table, takes the wrapper's operator or creates a new
 * one, and builds the validator. The render tree shows a new-attribute-name input and a select of
 * those event columns. Each change writes into Operator, saves the operator and its serialized
 * settings to DatasetOperatorEditorWrapper, then regenerates the title. ValidateInputSettings
 * tells the parent whether both fields pass validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using FluentValidation;
using FluentValidation.Results;

using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Select;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;


namespace valdetor.DatasetOperatorViews.Case.MaxValue
{
    /// <summary>
    /// Operator Max Value Editor Block
    /// Contains new attribute name input and event column selector
    /// </summary>
    public class OperatorMaxValueEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// The operator being edited, either the wrapper's existing instance or a new default one;
        /// handlers mutate it before saving.
        /// </summary>
        private OperatorMaxValue Operator { get; set; }

        private OperatorMaxValueValidator Validator { get; set; }

        /// <summary>
        /// Options for the column select; stays null when the case view is null or its column list
        /// is not a ReadOnlyCollection, and then the select is not rendered.
        /// </summary>
        public List<string> ValidEventColumns { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            SetValidActivityNames(caseView);
            Validator = new OperatorMaxValueValidator();

            // A missing operator or one of another type yields null from the cast and is replaced
            // by a default operator.
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorMaxValue;
            if (Operator == null)
            {
                Operator = new OperatorMaxValue();
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // Rebuilt on every call so stale messages from a previous validation are dropped.
                ValidationErrorMessages = new List<string>();
                ValidationResult validationResult = Validator.Validate(Operator);
                if (!validationResult.IsValid)
                {
                    ValidationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));
                }
                // True is passed only when neither field produced an error message.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        private void SetValidActivityNames(SuperCaseView caseView)
        {
            // Keeps only columns that are neither calculated nor hidden and are not the activity
            // or time column; for example, columns Activity, Time, Resource and a calculated Cost
            // leave just Resource.
            if (caseView != null && caseView.Log.EventTable.ColumnList is System.Collections.ObjectModel.ReadOnlyCollection<SuperColumn> columnList)
            {
                    ValidEventColumns = columnList
                   .Where(c => !c.IsCalculated && !c.Hidden && c.ColumnName != caseView.Log.EventTable.ActivityColumnName && c.ColumnName != caseView.Log.EventTable.TimeColumnName)
                    .Select(c => c.ColumnName).ToList();
            }
        }

        /// <summary>
        /// Keeps the wrapper's operator and its settings string in step; both handlers call it
        /// after every change.
        /// </summary>
        private void SaveOperator()
        {
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        private async Task HandleOnEventColumnChanged(string value)
        {
            try
            {
                Operator.EventColumnName = value;

                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        private async Task HandleOnNewAttributeNameChanged(ChangeEventArgs args)
        {
            try
            {
                // A null argument or value skips the update, the save and the title regeneration
                // entirely.
                if (args != null && args.Value != null)
                {
                    Operator.NewAttributeName = $"{args.Value}";

                    SaveOperator();

                    await AutoGenerateTitle();
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Operator != null)
            {
                builder.OpenElement(0, "div");
                builder.AddMarkupContent(1, "<label for=\"newAttributeName\">New Attribute Name:</label>");
                builder.OpenElement(2, "input");
                builder.AddAttribute(3, "type", "text");
                builder.AddAttribute(4, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                builder.AddAttribute(5, "id", "newAttributeName");
                builder.AddAttribute(6, "value", Operator.NewAttributeName);
                builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNewAttributeNameChanged));
                builder.CloseElement();
                builder.CloseElement();

                // The select is rendered only after the column list was built during
                // initialization.
                if (ValidEventColumns != null)
                {
                    builder.OpenElement(8, "div");
                    builder.AddMarkupContent(9, "<span>Activity Names</span>");
                    builder.OpenComponent<SuperSelect<string[]>>(10);
                    builder.AddAttribute(11, "Value", Operator.EventColumnName);
                    builder.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnEventColumnChanged));
                    // Builds one option element per column in list order, reusing sequence numbers
                    // 14 and 15 on each loop pass.
                    builder.AddAttribute(13, "ChildContent", (RenderFragment)(optionsBuilder =>
                    {
                        foreach (string column in ValidEventColumns)
                        {
                            optionsBuilder.OpenElement(14, "option");
                            optionsBuilder.AddContent(15, column);
                            optionsBuilder.CloseElement();
                        }
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }
        }
    }

    class OperatorMaxValueValidator : AbstractValidator<OperatorMaxValue>
    {
        public OperatorMaxValueValidator()
        {
            // With Stop cascading, a null value fails NotNull and skips NotEmpty, so each field
            // reports at most one message.
            RuleFor(f => f.EventColumnName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.NewAttributeName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
        }
    }
}
