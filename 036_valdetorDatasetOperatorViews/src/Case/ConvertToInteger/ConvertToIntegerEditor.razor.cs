/*
 * Provides a Blazor editor that configures an integer-conversion operator: the source attribute,
 * the name of the new attribute and a midpoint rounding mode. On initialization it builds the
 * selectable column names and rounding modes from the case view, and takes the operator held by
 * the editor wrapper or creates a new one. Each change handler updates that operator, writes it
 * and its serialized settings back to the wrapper, then regenerates the title.
 * ValidateInputSettings runs the FluentValidation rules defined at the end of the file and reports
 * to the parent whether the settings are valid.
 */
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment.Operators.Case.Math;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Select;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatasetOperatorViews.Case.ConvertToInteger
{
    public class ConvertToIntegerEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// The operator being edited; every change handler mutates this instance, and
        /// BuildRenderTree renders nothing while it is null.
        /// </summary>
        private OperatorConvertToInteger Operator { get; set; }

        private ConvertToIntegerValidator Validator { get; set; }

        public List<string> ValidAttributeNames { get; set; }

        /// <summary>
        /// The only rounding modes offered in the select; a stored mode outside this list is shown
        /// as no selection.
        /// </summary>
        public List<MidpointRounding> ValidRoundingMethod { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                // Failures during setup go to RaiseException rather than escaping the lifecycle
                // hook.
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            // Only the column names of attributes the operator reports as valid for this case view
            // become options in the attribute select.
            ValidAttributeNames = OperatorConvertToInteger.GetValidAttributeName(caseView)
                .Select(c => c.ColumnName).ToList();

            ValidRoundingMethod = new List<MidpointRounding> { MidpointRounding.AwayFromZero, MidpointRounding.ToZero };

            Validator = new ConvertToIntegerValidator();

            // The `as` cast yields null when the wrapper holds no operator or one of another type;
            // the fresh operator created then reaches the wrapper only once a change handler calls
            // SaveOperator.
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorConvertToInteger;
            if (Operator == null)
            {
                Operator = new OperatorConvertToInteger();
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // Recreated on each call so messages from an earlier validation don't carry over.
                ValidationErrorMessages = new List<string>();
                ValidationResult validationResults = Validator.Validate(Operator);

                if (!validationResults.IsValid)
                {
                    ValidationErrorMessages.AddRange(
                        validationResults.Errors.Select(failure => failure.ErrorMessage)
                    );
                }

                // The parent is told the settings are valid only when no failure message was
                // collected.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Keeps the wrapper's operator object and its settings string in step; each handler calls
        /// this after a successful edit, so the serialized settings never lag behind the object.
        /// </summary>
        private void SaveOperator()
        {
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        private async Task HandleOnAttributeNameChanged(string value)
        {
            try
            {
                // A null selection leaves the operator, the wrapper and the title untouched.
                if (value != null)
                {
                    Operator.AttributeName = value;
                    SaveOperator();
                    await AutoGenerateTitle();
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
                if (args != null && args.Value != null)
                {
                    // Interpolation turns the boxed input value into a string before it is stored.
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

        private async Task HandleOnRoundingMethodChanged(string value)
        {
            try
            {
                // Enum.TryParse maps the option text back to the enum, e.g. "AwayFromZero" becomes
                // MidpointRounding.AwayFromZero; text that doesn't parse leaves the setting
                // unchanged.
                if (!string.IsNullOrEmpty(value) && Enum.TryParse(value, out MidpointRounding midpointRounding))
                {
                    Operator.RoundingMethod = midpointRounding;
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
            if (Operator != null)
            {
                // Each source position has its own fixed sequence number (0–7 for the text input,
                // 8–15 for the attribute select, 16–23 for the rounding select) so Blazor's diff
                // can match elements across renders.
                builder.OpenElement(0, "div");
                builder.AddMarkupContent(1, "<label for=\"newAttributeName\">New Attribute Name</label>\r\n        ");
                builder.OpenElement(2, "input");
                builder.AddAttribute(3, "type", "text");
                builder.AddAttribute(4, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                builder.AddAttribute(5, "id", "newAttributeName");
                builder.AddAttribute(6, "value", Operator.NewAttributeName);
                builder.AddAttribute(7, "onchange",
                    EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNewAttributeNameChanged));
                builder.CloseElement();
                builder.CloseElement();

                // A section whose option list is still null is skipped.
                if (ValidAttributeNames != null)
                {
                    builder.OpenElement(8, "div");
                    builder.AddMarkupContent(9, "<label>Attribute Name</label>\r\n            ");
                    builder.OpenComponent<SuperSelect<string[]>>(10);
                    builder.AddComponentParameter(11, "Value", Operator.AttributeName);
                    builder.AddComponentParameter(12, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, HandleOnAttributeNameChanged));
                    builder.AddAttribute(13, "ChildContent", (RenderFragment)(childBuilder =>
                    {
                        foreach (string attributeName in ValidAttributeNames)
                        {
                            childBuilder.OpenElement(14, "option");
                            childBuilder.AddContent(15, attributeName);
                            childBuilder.CloseElement();
                        }
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                if (ValidRoundingMethod != null)
                {
                    builder.OpenElement(16, "div");
                    builder.AddMarkupContent(17, "<label>Rounding Method</label>\r\n            ");
                    builder.OpenComponent<SuperSelect<string>>(18);
                    builder.AddComponentParameter(19, "Value",
                        ValidRoundingMethod.Contains(Operator.RoundingMethod) ? $"{Operator.RoundingMethod}" : "");
                    builder.AddComponentParameter(20, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, HandleOnRoundingMethodChanged));
                    builder.AddAttribute(21, "ChildContent", (RenderFragment)(childBuilder =>
                    {
                        foreach (MidpointRounding roundingMethod in ValidRoundingMethod)
                        {
                            childBuilder.OpenElement(22, "option");
                            // The option text is the enum name, which is exactly what
                            // HandleOnRoundingMethodChanged parses back.
                            childBuilder.AddContent(23, roundingMethod);
                            childBuilder.CloseElement();
                        }
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }
        }
    }

    internal class ConvertToIntegerValidator : AbstractValidator<OperatorConvertToInteger>
    {
        public ConvertToIntegerValidator()
        {
            // Each property's rule stops at its first failure, so a property yields at most one
            // message.
            RuleLevelCascadeMode = CascadeMode.Stop;

            RuleFor(f => f.AttributeName)
                .NotEmpty();
            RuleFor(f => f.NewAttributeName)
                .NotEmpty();
            // NotEmpty on an enum fails for the enum's default value, so MidpointRounding.ToEven
            // (0) counts as missing.
            RuleFor(f => f.RoundingMethod)
                .NotEmpty();
        }
    }
}
