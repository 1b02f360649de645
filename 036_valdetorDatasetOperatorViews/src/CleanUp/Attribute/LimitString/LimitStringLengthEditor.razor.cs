/*
 * Edits an operator that limits a string column to a maximum length, offering the columns that
 * LimitStringLength.GetValidColumns returns for the case view. The operator comes from the editor
 * wrapper or is created fresh. Both the attribute select and the number input write changes back
 * to the wrapper through SaveOperator, then regenerate the title. ValidateInputSettings checks the
 * operator with LimitStringLengthValidator and tells the parent whether it passed.
 */
namespace valdetor.DatasetOperatorViews.CleanUp.Attribute.LimitString
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using valdetor.BlockViews;
    using valdetor.Engine.EnrichmentAPI;
    using valdetor.Engine.Model.Super;
    using FluentValidation;
    using FluentValidation.Results;
    using valdetor.Engine.Enrichment;
    using valdetor.Blazor.SimpleComponents;
    using valdetor.ComponentBus;
    using valdetor.Super.Components.Select;

    public class LimitStringLengthEditor : ValdetorDatasetOperatorEditorBase
    {
        protected override void OnInitialized()
        {
            try
            {
                // All setup, including the validator and the operator, happens inside
                // SetDefaultValuesOnInitialized, so any exception from it is caught there first.
                this.SetDefaultValuesOnInitialized(this.DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                this.RaiseException(ex);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            try
            {
                this.SetValidAttributeNames(caseView);
                this.Validator = new LimitStringLengthValidator();

                // A missing or differently typed operator becomes a new LimitStringLength. Unlike
                // the hide editor, no attribute is preselected here. Nothing is saved to the
                // wrapper until one of the change handlers runs.
                this.Operator = this.DatasetOperatorEditorWrapper.Operator as LimitStringLength;
                if (this.Operator == null)
                {
                    this.Operator = new LimitStringLength();
                }
            }
            catch (Exception ex)
            {
                this.RaiseException(ex);
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // Rebuilt on every call so earlier messages are dropped. The parent is notified
                // with true only when there are no failures.
                this.ValidationErrorMessages = new List<string>();
                var validationResult = this.Validator.Validate(this.Operator);
                if (!validationResult.IsValid)
                {
                    this.ValidationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));
                }

                this.NotifyParent(!this.ValidationErrorMessages.Any());
            }
            catch (Exception ex)
            {
                this.RaiseException(ex);
            }
        }

        /// <summary>
        /// Stays null when there is no case view. That hides the attribute select but still shows
        /// the length input.
        /// </summary>
        private List<string> ValidAttributeNames { get; set; }

        private void SetValidAttributeNames(SuperCaseView caseView)
        {
            if (caseView != null)
            {
                var columns = LimitStringLength.GetValidColumns(caseView);
                this.ValidAttributeNames = columns.Select(c => c.ColumnName).ToList();
            }
        }

        private LimitStringLength Operator { get; set; }

        /// <summary>
        /// Writes the operator and its serialized settings string together so the wrapper's two
        /// forms of the operator agree. Both change handlers call this before regenerating the
        /// title.
        /// </summary>
        private void SaveOperator()
        {
            this.DatasetOperatorEditorWrapper.Operator = this.Operator;
            this.DatasetOperatorEditorWrapper.Settings = this.Operator.SaveSettingsToString();
        }
        
        private LimitStringLengthValidator Validator { get; set; }

        private async Task HandleOnAttributeNameChanged(string value)
        {
            try
            {
                // Null or empty selections are ignored, leaving the previous attribute and saved
                // settings untouched.
                if (!string.IsNullOrEmpty(value))
                {
                    this.Operator.AttributeName = value;
                    this.SaveOperator();
                    await this.AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                this.RaiseException(ex);
            }
        }

        private async Task HandleOnMaxLengthChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null)
                {
                    // The value is formatted as a string, so a null value becomes empty and is
                    // skipped. Only whole numbers are accepted: "12" sets MaxLength to 12, while
                    // "abc" or "3.5" leave the old value and save nothing. Zero and negative
                    // numbers pass here and are left for the validator to reject.
                    if (!string.IsNullOrEmpty($"{args.Value}"))
                    {
                        int timeLimit;
                        if (int.TryParse($"{args.Value}", out timeLimit))
                        {
                            this.Operator.MaxLength = timeLimit;
                            this.SaveOperator();
                            await this.AutoGenerateTitle();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.RaiseException(ex);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The select appears only when valid names exist, but the number input renders
            // whenever the operator does. The input shows the current MaxLength and reports edits
            // through onchange, which fires when the field is committed rather than on every
            // keystroke.
            if (this.Operator != null)
            {
                if (this.ValidAttributeNames != null)
                {
                    builder.OpenElement(0, "div");
                    builder.AddMarkupContent(1, "<span>Attribute Name</span>\r\n            ");
                    builder.OpenComponent<SuperSelect<string>>(2);
                    builder.AddComponentParameter(3, "Value", this.Operator.AttributeName);
                    builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, this.HandleOnAttributeNameChanged));
                    builder.AddAttribute(5, "ChildContent", (RenderFragment)(childBuilder =>
                    {
                        foreach (var attributeName in this.ValidAttributeNames)
                        {
                            childBuilder.OpenElement(6, "option");
                            childBuilder.AddContent(7, attributeName);
                            childBuilder.CloseElement();
                        }
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                builder.OpenElement(8, "div");
                builder.AddMarkupContent(9, "<label for=\"maxLength\">New Activity Name:</label>\r\n        ");
                builder.OpenElement(10, "input");
                builder.AddAttribute(11, "type", "number");
                builder.AddAttribute(12, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                builder.AddAttribute(13, "id", "maxLength");
                builder.AddAttribute(14, "value", this.Operator.MaxLength);
                builder.AddAttribute(15, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, this.HandleOnMaxLengthChanged));
                builder.CloseElement();
                builder.CloseElement();
            }
        }
    }
}
