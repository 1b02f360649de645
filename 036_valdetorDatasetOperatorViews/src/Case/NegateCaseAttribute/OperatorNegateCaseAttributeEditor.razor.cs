/*
 * Lets a user pick one Boolean case column and type a name for a new column, storing both on the
 * negate operator held by DatasetOperatorEditorWrapper. On initialization it collects the eligible
 * columns from the case view and either reuses the wrapper's existing operator or creates a new
 * one. Each input change writes the value onto that operator, pushes the operator and its
 * serialized settings back to the wrapper, and then awaits AutoGenerateTitle.
 * ValidateInputSettings runs the FluentValidation rules and tells the parent whether they passed.
 */
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Select;

namespace valdetor.DatasetOperatorViews.Case.NegateCaseAttribute
{
    public class OperatorNegateCaseAttributeEditor : ValdetorDatasetOperatorEditorBase
    {
        private OperatorNegateCaseAtribute Operator { get; set; }
        private OperatorNegateCaseAttributeValidator Validator { get; set; }
        public List<string> ValidAttributeNames { get; set; }

        /// <summary>
        /// Any exception thrown during setup goes to RaiseException instead of escaping the
        /// lifecycle method.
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

        /// <summary>
        /// The `as` cast gives null when the wrapper holds no operator or an operator of another
        /// type. In that case a default operator is created, so Operator is non-null once this
        /// method returns normally.
        /// </summary>
        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            SetValidAttributeNames(caseView);
            Validator = new OperatorNegateCaseAttributeValidator();
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorNegateCaseAtribute;
            if (Operator == null)
                Operator = new OperatorNegateCaseAtribute();
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // A fresh list on every run keeps messages from an earlier validation from piling
                // up.
                ValidationErrorMessages = new List<string>();
                ValidationResult result = Validator.Validate(Operator);

                if (!result.IsValid)
                {
                    ValidationErrorMessages.AddRange(result.Errors.Select(failure => failure.ErrorMessage));
                }

                // The parent gets true only when no message was collected. For example, an empty
                // AttributeName yields one message, so the parent gets false.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
        
        /// <summary>
        /// Keeps only visible Boolean columns, excluding the case id column. For example, from
        /// visible "Paid" (Boolean), "Amount" (numeric) and the case id column, only "Paid"
        /// remains. If caseView is null, the list stays null and the dropdown is not rendered.
        /// </summary>
        private void SetValidAttributeNames(SuperCaseView caseView)
        {
            if (caseView != null)
            {
                var superColumns = caseView.Log.CaseTable.ColumnList;
                ValidAttributeNames = superColumns.Where(a => !a.Hidden && a.ColumnName != caseView.Log.CaseTable.CaseIdColumnName &&
                                                              a.DataType == Engine.Model.TypeEnum.Boolean).Select(c => c.ColumnName).ToList();
            }
        }
        
        /// <summary>
        /// Both assignments run on every change, so the wrapper's Operator and its Settings string
        /// stay in step.
        /// </summary>
        private void SaveOperator()
        {
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }
        
        /// <summary>
        /// The title is regenerated only after the wrapper already holds the updated operator.
        /// </summary>
        private async Task HandleOnAttributeNameChanged(string value)
        {
            try
            {
                Operator.AttributeName = value;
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
                // A null event or value is ignored and the previous name is kept. Otherwise the
                // value is turned into a string through interpolation.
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
        /// Nothing renders until Operator is set. Sequence numbers are fixed literals. The option
        /// loop reuses 14 and 15 for every item, which the renderer accepts for repeated content
        /// inside a loop.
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

                // An empty but non-null list still renders the select, just with no options.
                if (ValidAttributeNames != null)
                {
                    builder.OpenElement(8, "div");
                    builder.AddMarkupContent(9, "<span>Attribute Names</span>\r\n            ");
                    // The selected value is passed in through Value, and changes come back only
                    // through the ValueChanged callback.
                    builder.OpenComponent<SuperSelect<string[]>>(10);
                    builder.AddComponentParameter(11, "Value", Operator.AttributeName);
                    builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnAttributeNameChanged));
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
            }
        }
    }
}
