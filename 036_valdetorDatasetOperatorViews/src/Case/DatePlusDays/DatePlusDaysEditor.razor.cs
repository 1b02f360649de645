/*
 * Provides the Blazor editor for an OperatorDatePlusDays. At initialization it fetches two option
 * lists from the case view, one for the source attribute and one for the add-days attribute, and
 * takes the operator from the wrapper or creates a new one. The render tree shows a text input for
 * the new attribute name and two selects fed by those lists. Every change handler sets one
 * operator property, stores the operator and its serialized settings on the wrapper through
 * SaveOperator, and then awaits AutoGenerateTitle. ValidateInputSettings checks the three required
 * properties and tells the parent whether they pass.
 */
using FluentValidation;
using FluentValidation.Results;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Super.Components.Select;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatasetOperatorViews.Case.DatePlusDays
{
    public class DatePlusDaysEditor : ValdetorDatasetOperatorEditorBase
    {
        private const string InputClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";

        /// <summary>
        /// Edited in place by the handlers. If initialization throws before this is set,
        /// BuildRenderTree renders nothing.
        /// </summary>
        private OperatorDatePlusDays Operator { get; set; }

        private DatePlusDaysValidator Validator { get; set; }

        public List<string> ValidAttributeNames { get; set; }

        /// <summary>
        /// Options for the add-days select, taken from GetValidAttributeAddDays. While this is
        /// null, that select is omitted.
        /// </summary>
        public List<string> ValidAttributeAddDays { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                // Exceptions during setup are passed to RaiseException rather than propagating out
                // of OnInitialized.
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            // Both option lists are built once here, and every render reuses them.
            ValidAttributeNames = OperatorDatePlusDays.GetValidAttributeName(caseView).ToList();
            ValidAttributeAddDays = OperatorDatePlusDays.GetValidAttributeAddDays(caseView).ToList();
            Validator = new DatePlusDaysValidator();
            // An operator of another type, or none, yields null from the cast, and a fresh
            // operator is used instead.
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorDatePlusDays;
            if (Operator == null)
            {
                Operator = new OperatorDatePlusDays();
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // A new list per call means the messages reflect only the current operator state.
                ValidationErrorMessages = new List<string>();
                ValidationResult result = Validator.Validate(Operator);

                if (result.IsValid == false)
                {
                    ValidationErrorMessages.AddRange(result.Errors.Select(failure => failure.ErrorMessage)
                        .ToList());
                }

                // The parent is sent true only when no rule failed.
                NotifyParent(ValidationErrorMessages.Any() ? false : true);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void SetValidAttributeAddDays(SuperCaseView caseView)
        {
            if(caseView != null)
            {
                string[] activities = caseView.GetAllActivities ();
                ValidAttributeNames = activities.ToList();
            }
        }

        /// <summary>
        /// Keeps the wrapper's operator object and its serialized settings in step. The handlers
        /// call this before AutoGenerateTitle.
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
                // Clearing this select is recorded: an empty value becomes null, is saved and
                // retitled, and the validator's NotNull rule then fails for it.
                if (!string.IsNullOrEmpty(value))
                {
                    Operator.AttributeName = value; ;

                }
                else
                {
                    Operator.AttributeName = null;
                }
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Follows the same pattern as the attribute handler. A non-empty value is stored as is, an
        /// empty one becomes null, and both cases are saved and retitled.
        /// </summary>
        private async Task HandleOnAttributeAddDayChanged(string value)
        {
            try
            {
                if (!string.IsNullOrEmpty(value))
                {
                    Operator.AttributeAddDays = value;

                }
                else
                {
                    Operator.AttributeAddDays = null;
                }
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleOnNewAttributeNameChanged(Microsoft.AspNetCore.Components.ChangeEventArgs args)
        {
            try
            {
                if (args != null)
                {
                    if (args.Value != null)
                    {
                        // Interpolation turns the raw value into a string. An empty box stores an
                        // empty string, which fails the NotEmpty rule.
                        Operator.NewAttributeName = $"{args.Value}";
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

        /// <summary>
        /// Sequence numbers are fixed per source position so Blazor can diff renders. Each optional
        /// block keeps its own range, 8 to 15 and 16 to 23, whether or not it is emitted.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Operator == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddMarkupContent(1, "<label for=\"newAttributeName\">New Attribute Name</label>\r\n        ");
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "type", "text");
            builder.AddAttribute(4, "class", InputClass);
            builder.AddAttribute(5, "id", "newAttributeName");
            builder.AddAttribute(6, "value", Operator.NewAttributeName);
            builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, HandleOnNewAttributeNameChanged));
            builder.CloseElement();
            builder.CloseElement();

            // The select is left out while ValidAttributeNames is null, but an empty list still
            // renders it, with no options.
            if (ValidAttributeNames != null)
            {
                builder.OpenElement(8, "div");
                builder.AddMarkupContent(9, "<label>Attribute Name</label>\r\n            ");
                builder.OpenComponent<SuperSelect<string[]>>(10);
                builder.AddComponentParameter(11, "Value", Operator.AttributeName);
                builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnAttributeNameChanged));
                builder.AddAttribute(13, "ChildContent", (RenderFragment)(optionBuilder =>
                {
                    foreach (string attributeName in ValidAttributeNames)
                    {
                        optionBuilder.OpenElement(14, "option");
                        optionBuilder.AddContent(15, attributeName);
                        optionBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            if (ValidAttributeAddDays != null)
            {
                builder.OpenElement(16, "div");
                builder.AddMarkupContent(17, "<label>Attribute Add Days</label>\r\n            ");
                builder.OpenComponent<SuperSelect<string[]>>(18);
                builder.AddComponentParameter(19, "Value", Operator.AttributeAddDays);
                builder.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnAttributeAddDayChanged));
                // Each option reuses numbers 22 and 23 inside the loop. Its text doubles as the
                // submitted value, since no value attribute is set.
                builder.AddAttribute(21, "ChildContent", (RenderFragment)(optionBuilder =>
                {
                    foreach (string attributeName in ValidAttributeAddDays)
                    {
                        optionBuilder.OpenElement(22, "option");
                        optionBuilder.AddContent(23, attributeName);
                        optionBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
    }
}
