/*
 * Edits an OperatorTextLeft dataset operator: a new attribute name, a source column chosen from
 * the case view, and a length. Setup takes the column names from the case view and reuses the
 * wrapper's operator or creates a default one. Each input's handler updates one operator field,
 * pushes the operator and its serialized settings to the DatasetOperatorEditorWrapper, and
 * regenerates the title. Validation collects the FluentValidation messages and tells the parent
 * whether the settings passed.
 */
using System;
using System.Collections.Generic;
using FluentValidation;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Super.Components.Select;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatasetOperatorViews.Case.TextLeft
{
    /// <summary>
    /// Holds no state beyond Operator, Validator and the column list; the wrapper is written only
    /// through SaveOperator.
    /// </summary>
    public class TextLeftEditor : ValdetorDatasetOperatorEditorBase
    {
        private const string InputCssClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";

        private OperatorTextLeft Operator { get; set; }

        private TextLeftValidator Validator { get; set; }

        /// <summary>
        /// Column names for the select; when null the column select is skipped, but the name and
        /// length inputs still render.
        /// </summary>
        public List<string> ValidAttributeNames { get; set; }

        /// <summary>
        /// Setup failures go to RaiseException instead of leaving OnInitialized.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void SetDefaultValuesOnInitialized(Engine.Model.Super.SuperCaseView caseView)
        {
            ValidAttributeNames = OperatorTextLeft.GetValidAttributeName(caseView).ToList();
            Validator = new TextLeftValidator();

            // A missing operator, or one of another type, is replaced by a default
            // OperatorTextLeft, so the handlers and renderer can rely on Operator being set.
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorTextLeft;
            if (Operator == null)
            {
                Operator = new OperatorTextLeft();
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // Rebuilt on each call so stale messages never carry over; NotifyParent gets true
                // only when no rule failed.
                ValidationErrorMessages = new List<string>();
                var validationResult = Validator.Validate(Operator);
                if (!validationResult.IsValid)
                {
                    ValidationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));
                }
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void SaveOperator()
        {
            // Both the operator reference and its serialized string are refreshed, so the
            // wrapper's Settings always match the latest edit.
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        private async Task HandleOnColumnNameChanged(string value)
        {
            try
            {
                // An empty selection is ignored and the previous column stays in place.
                if (!string.IsNullOrEmpty(value))
                {
                    Operator.ColumnName = value;
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleOnLengthChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    // Text that fails TryParse is dropped without changes, so "abc" keeps the old
                    // Length while "5" sets it to 5; zero and negative numbers parse and are
                    // stored, and only the validator's minimum of 1 rejects them.
                    if (int.TryParse($"{args.Value}", out var newValue))
                    {
                        Operator.Length = newValue;
                        SaveOperator();
                        await AutoGenerateTitle();
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleOnNewAttributeNameChanged(ChangeEventArgs args)
        {
            try
            {
                // Only args is checked here: a null Value becomes an empty string through
                // interpolation, so clearing the field stores an empty name.
                if (args != null)
                {
                    Operator.NewAttributeName = $"{args.Value}";
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing renders until setup has produced an operator.
            if (Operator == null)
            {
                return;
            }

            // Sequence numbers are fixed literals for Blazor's diffing and must stay unique and in
            // source order; the length block after the select continues the numbering from 16.
            builder.OpenElement(0, "div");
            builder.AddMarkupContent(1, "<label for=\"newAttributeName\">New Attribute Name</label>");
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "type", "text");
            builder.AddAttribute(4, "class", InputCssClass);
            builder.AddAttribute(5, "id", "newAttributeName");
            builder.AddAttribute(6, "value", Operator.NewAttributeName);
            builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNewAttributeNameChanged));
            builder.CloseElement();
            builder.CloseElement();

            if (ValidAttributeNames != null)
            {
                builder.OpenElement(8, "div");
                builder.AddMarkupContent(9, "<label>Column Name</label>");
                builder.OpenComponent<SuperSelect<string[]>>(10);
                builder.AddComponentParameter(11, "Value", Operator.ColumnName);
                builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnColumnNameChanged));
                // Every option reuses sequence numbers 14 and 15, the usual pattern for frames
                // repeated inside a loop.
                builder.AddAttribute(13, "ChildContent", (RenderFragment)(optionsBuilder =>
                {
                    foreach (var attributeName in ValidAttributeNames)
                    {
                        optionsBuilder.OpenElement(14, "option");
                        optionsBuilder.AddContent(15, attributeName);
                        optionsBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(16, "div");
            builder.AddMarkupContent(17, "<label for=\"length\">Length</label>");
            builder.OpenElement(18, "input");
            builder.AddAttribute(19, "type", "number");
            builder.AddAttribute(20, "class", InputCssClass);
            builder.AddAttribute(21, "id", "length");
            // The number box shows the stored Length, so after a rejected entry it reverts to the
            // last parsed value on the next render.
            builder.AddAttribute(22, "value", Operator.Length);
            builder.AddAttribute(23, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnLengthChanged));
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// ColumnName and NewAttributeName only need to be non-null, so an empty string passes; Length
    /// must be at least 1, so 0 yields one message.
    /// </summary>
    internal class TextLeftValidator : AbstractValidator<OperatorTextLeft>
    {
        public TextLeftValidator()
        {
            RuleFor(f => f.ColumnName).Cascade(CascadeMode.Stop).NotNull();
            RuleFor(f => f.Length).Cascade(CascadeMode.Stop).NotNull().GreaterThanOrEqualTo(1);
            RuleFor(f => f.NewAttributeName).Cascade(CascadeMode.Stop).NotNull();
        }
    }
}
