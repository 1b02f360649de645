/*
 * Lets a user pick several Boolean case columns and name a new column, storing them on the OR
 * operator held by DatasetOperatorEditorWrapper. Initialization gathers the eligible columns and
 * reuses the wrapper's operator or creates a new one. Every change to the multi-select or the name
 * box writes onto that operator, saves it and its serialized settings back to the wrapper, then
 * awaits AutoGenerateTitle. ValidateInputSettings applies the FluentValidation rules and reports
 * success to the parent.
 */
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Select;

namespace valdetor.DatasetOperatorViews.Case.Or_Case
{
    public class OperatorOrCaseAttributesEditor : ValdetorDatasetOperatorEditorBase
    {
        private OperatorOrCaseAtributes Operator { get; set; }
        private OperatorOrCaseAttributesValidator Validator { get; set; }
        private List<string> ValidCaseAttributes { get; set; }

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

        /// <summary>
        /// A missing operator, or one of another type, makes the `as` cast yield null, so a default
        /// operator is created and Operator is never null after this method.
        /// </summary>
        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            SetValidCaseAttributes(caseView);
            Validator = new OperatorOrCaseAttributesValidator();
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorOrCaseAtributes;
            if (Operator == null)
                Operator = new OperatorOrCaseAtributes();
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // A new list each run stops messages from previous validations from accumulating.
                ValidationErrorMessages = new List<string>();
                ValidationResult result = Validator.Validate(Operator);

                if (!result.IsValid)
                {
                    ValidationErrorMessages.AddRange(result.Errors.Select(failure => failure.ErrorMessage));
                }

                // The parent gets true only with zero messages. For example, no selected
                // attributes gives one message and therefore false.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
        
        /// <summary>
        /// Unlike a plain visibility filter, calculated columns are also dropped. For example,
        /// visible Boolean "Paid", calculated Boolean "IsLate" and numeric "Amount" leave only
        /// "Paid". A null case view or column list leaves ValidCaseAttributes null, which hides the
        /// selector.
        /// </summary>
        private void SetValidCaseAttributes(SuperCaseView caseView)
        {
            if (caseView != null)
            {
                var superColumns = caseView.Log.CaseTable.ColumnList;

                if (superColumns != null)
                {
                    ValidCaseAttributes = superColumns.Where(c => !c.IsCalculated && !c.Hidden &&
                                                                  c.ColumnName != caseView.Log.CaseTable.CaseIdColumnName &&
                                                                  c.DataType == Engine.Model.TypeEnum.Boolean).Select(c => c.ColumnName).ToList();
                }
            }
        }
        
        /// <summary>
        /// Settings is rewritten together with Operator on every change, so the two never drift
        /// apart.
        /// </summary>
        private void SaveOperator()
        {
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }
        
        /// <summary>
        /// The whole selected array replaces the previous one rather than being merged into it.
        /// </summary>
        private async Task HandleOnCaseAttributesChanged(string[] values)
        {
            try
            {
                Operator.AttributeNames = values;
                SaveOperator();
                await AutoGenerateTitle();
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
                // A null event or value leaves the current name unchanged. A non-null value is
                // converted to a string through interpolation.
                if (args != null && args.Value != null)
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

        /// <summary>
        /// Rendering waits for a non-null Operator. The fixed sequence numbers 14 and 15 repeat for
        /// each option inside the loop.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Operator != null)
            {
                builder.OpenElement(0, "div");
                builder.AddMarkupContent(1, "<label for=\"newAttributeName\">New Attribute Name:</label>\r\n        ");
                builder.OpenElement(2, "input");
                builder.AddAttribute(3, "type", "text");
                builder.AddAttribute(4, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                builder.AddAttribute(5, "id", "newAttributeName");
                builder.AddAttribute(6, "value", Operator.NewAttributeName);
                builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNewAttributeNameChanged));
                builder.CloseElement();
                builder.CloseElement();

                if (ValidCaseAttributes != null)
                {
                    builder.OpenElement(8, "div");
                    builder.AddMarkupContent(9, "<span>Activity Names</span>\r\n            ");
                    // Selections are bound one way through Values, and updates arrive only through
                    // ValuesChanged as a string array.
                    builder.OpenComponent<SuperMultiSelect<string[]>>(10);
                    builder.AddComponentParameter(11, "Values", Operator.AttributeNames);
                    builder.AddComponentParameter(12, "ValuesChanged", EventCallback.Factory.Create<string[]>(this, HandleOnCaseAttributesChanged));
                    builder.AddAttribute(13, "ChildContent", (RenderFragment)(childBuilder =>
                    {
                        foreach (string attributeName in ValidCaseAttributes)
                        {
                            childBuilder.OpenElement(14, "option");
                            childBuilder.AddContent(15, attributeName);
                            childBuilder.CloseElement();
                        }
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }
        }
    }
}
