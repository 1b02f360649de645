/*
 * Edits an add-time operator using four controls: a filter editor, a multi-select of attribute
 * names, a text field for the amount and a select for the duration unit. Initialization collects
 * the attribute names and duration types that the case allows. It then takes the wrapper's
 * operator, or a new one, and loads the operator's saved filter settings into a local filter list.
 * Each change handler updates the operator, stores it and its serialized settings on the wrapper,
 * and regenerates the title. Validation runs AddTimeValidator on the current operator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Super.Components.Select;

namespace valdetor.DatasetOperatorViews.CleanUp.Text.AddTime
{
    public class AddTimeEditor : ValdetorDatasetOperatorEditorBase
    {
        private OperatorAddTime Operator { get; set; }

        private AddTimeValidator Validator { get; set; }

        public List<string> ValidAttributeNames { get; set; }

        public List<TimeSpanDurationTypeEnum> ValidDurationTypes { get; set; }

        public SuperFilterList FilterList { get; private set; }

        /// <summary>
        /// Lifecycle which is called when the element is initialized
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                // All setup, including creating Operator and Validator, happens inside this call.
                // If it throws, Operator stays null and the render shows nothing.
                this.SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            this.SetValidAttributeNames(caseView);
            this.ValidDurationTypes = OperatorAddTime.GetValidAddTypes().ToList();
            // A fresh filter list is created here; the filter change handler later replaces it
            // with the instance the filter component reports.
            this.FilterList = new SuperFilterList();

            this.Validator = new AddTimeValidator();

            // The "as" cast yields null for a missing operator or one of another type, and both
            // cases get a new default operator.
            this.Operator = this.DatasetOperatorEditorWrapper.Operator as OperatorAddTime;
            if (this.Operator == null)
                this.Operator = new OperatorAddTime();

            // When the operator already has a filter list, its saved settings text is loaded, so
            // the filter component starts with the existing filters.
            if (this.Operator.FilterList != null)
                this.FilterList.LoadSettingsFromText(this.Operator.FilterListSettings);
        }

        /// <summary>
        /// Lifecycle method is expected to be called to validate the input properties of the operator
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                // The list is recreated on each call, so only the current run's messages are
                // reported.
                this.ValidationErrorMessages = new List<string>();

                // Validation uses the in-memory operator without saving first; each change handler
                // has already saved it.
                ValidationResult validationResult = this.Validator.Validate(this.Operator);
                if (!validationResult.IsValid)
                    this.ValidationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));

                // The parent receives true only when no error message was collected.
                this.NotifyParent(!this.ValidationErrorMessages.Any());
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        private void SetValidAttributeNames(SuperCaseView caseView)
        {
            // The list starts empty, so it is never null even when the case view or the
            // valid-attribute lookup gives nothing.
            this.ValidAttributeNames = new List<string>();

            if (caseView != null)
            {
                string[] validAttributes = OperatorAddTime.GetValidAttributes(caseView);
                if (validAttributes != null)
                    this.ValidAttributeNames = validAttributes.ToList();
            }
        }

        /// <summary>
        /// This keeps the wrapper's Operator and Settings text in step; every change handler calls
        /// it before regenerating the title.
        /// </summary>
        private void SaveOperator()
        {
            this.DatasetOperatorEditorWrapper.Operator = this.Operator;
            this.DatasetOperatorEditorWrapper.Settings = this.Operator.SaveSettingsToString();
        }

        private async Task HandleOnFilterListChanged(SuperFilterList filterList)
        {
            try
            {
                // The local field and the operator end up referring to the same filter list
                // instance.
                this.FilterList = filterList;
                this.Operator.FilterList = this.FilterList;
                this.SaveOperator();
                await this.AutoGenerateTitle();
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        private async Task HandleOnAttributeNamesChanged(string[] value)
        {
            try
            {

                // The selected names replace the operator's array as a whole.
                this.Operator.AttributeNames = value;
                this.SaveOperator();
                await this.AutoGenerateTitle();
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        private async Task HandleOnAddValueChanged(ChangeEventArgs args)
        {
            try
            {
                // Text that is not an integer, such as "1.5" or "abc", leaves AddValue unchanged,
                // but the operator is still saved and the title regenerated.
                if (args != null)
                    if (args.Value != null)
                        if (int.TryParse($"{args.Value}", out int result))
                            this.Operator.AddValue = result;

                this.SaveOperator();
                await this.AutoGenerateTitle();
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        private async Task HandleOnAddTypeChanged(string value)
        {
            try
            {
                // Enum.TryParse matches member names case-sensitively by default, and it also
                // accepts numeric strings.
                if (!string.IsNullOrEmpty(value))
                    if (Enum.TryParse<TimeSpanDurationTypeEnum>(value, out TimeSpanDurationTypeEnum result))
                        this.Operator.AddType = result;

                this.SaveOperator();
                await this.AutoGenerateTitle();
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (this.Operator == null)
                return;

            builder.OpenComponent<SuperFilter>(0);
            builder.AddComponentParameter(1, "Filters", this.FilterList);
            builder.AddComponentParameter(2, "CaseView", this.DatasetOperatorEditorWrapper.CaseView);
            builder.AddComponentParameter(3, "OnFiltersChanged", EventCallback.Factory.Create<SuperFilterList>(this, HandleOnFilterListChanged));
            builder.CloseComponent();

            // After a successful initialization this check always passes, because the list is
            // never null.
            if (this.ValidAttributeNames != null)
            {
                builder.OpenElement(4, "div");
                builder.AddMarkupContent(5, "<span>Attribute Names</span>");
                builder.OpenComponent<SuperMultiSelect<string[]>>(6);
                builder.AddComponentParameter(7, "Values", this.Operator.AttributeNames);
                builder.AddComponentParameter(8, "ValuesChanged", EventCallback.Factory.Create<string[]>(this, HandleOnAttributeNamesChanged));
                // The options are built from the valid attribute names; each option reuses
                // sequence numbers 10 and 11 inside the loop.
                builder.AddAttribute(9, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    foreach (string attributeName in this.ValidAttributeNames)
                    {
                        childBuilder.OpenElement(10, "option");
                        childBuilder.AddContent(11, attributeName);
                        childBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "tw-flex tw-space-x-2");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "form-group tw-w-1/2");
            builder.AddMarkupContent(16, "<span for=\"addValue\">Add Value</span>");
            builder.OpenElement(17, "input");
            builder.AddAttribute(18, "type", "text");
            builder.AddAttribute(19, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
            builder.AddAttribute(20, "id", "addValue");
            builder.AddAttribute(21, "value", this.Operator.AddValue);
            builder.AddAttribute(22, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnAddValueChanged));
            builder.CloseElement();
            builder.CloseElement();

            if (this.ValidDurationTypes != null)
            {
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "form-group tw-w-1/2");
                builder.AddMarkupContent(25, "<span>Timespan Duration</span>");
                builder.OpenComponent<SuperSelect<string[]>>(26);
                // An empty string is passed when the current AddType is not among the valid types,
                // so the select shows no selection instead of a value missing from its options.
                builder.AddComponentParameter(27, "Value", this.ValidDurationTypes.Contains(this.Operator.AddType) ? $"{this.Operator.AddType}" : "");
                builder.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnAddTypeChanged));
                builder.AddAttribute(29, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    foreach (TimeSpanDurationTypeEnum durationType in this.ValidDurationTypes)
                    {
                        childBuilder.OpenElement(30, "option");
                        // The enum value is written as content, so each option shows the member's
                        // name, which HandleOnAddTypeChanged parses back.
                        childBuilder.AddContent(31, durationType);
                        childBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // This closes the flex row opened at sequence 12, which wraps both the amount field
            // and the duration select.
            builder.CloseElement();
        }
    }
}
