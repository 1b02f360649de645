/*
 * Renders and edits the settings of an OperatorCaseCompareAttributes, which takes two case column
 * names and a new attribute name. On initialization it collects the case table's column names from
 * the wrapper's case view and takes the operator from the wrapper, or creates a new one. Each
 * input change writes one property, stores the operator and its serialized settings back on the
 * wrapper, and then regenerates the title. ValidateInputSettings runs the FluentValidation rules
 * and tells the parent whether the settings passed. Every handler sends its exceptions to
 * RaiseException instead of letting them escape.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.DatasetOperators.Attribute;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Select;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatasetOperatorViews.Case.CaseCompareAttributes
{
    public class CaseCompareAttributesEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// The operator being edited. It is either the wrapper's own instance or a new one that
        /// reaches the wrapper only on the first SaveOperator call.
        /// </summary>
        private OperatorCaseCompareAttributes Operator { get; set; }

        private CaseCompareAttributesValidator Validator { get; set; }

        /// <summary>
        /// Column names offered in both pickers. This stays null when there is no case view or the
        /// column list is null or empty, and then both pickers are hidden.
        /// </summary>
        public List<string> ValidCaseColumns { get; private set; }

        protected override void OnInitialized()
        {
            try
            {
                // Lifecycle errors go to RaiseException rather than propagating out of
                // OnInitialized.
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            SetValidCaseColumns(caseView);

            Validator = new CaseCompareAttributesValidator();
            // The `as` cast gives null when the wrapper holds no operator or an operator of
            // another type, and both cases fall back to a fresh instance.
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorCaseCompareAttributes;
            if (Operator == null)
            {
                Operator = new OperatorCaseCompareAttributes();
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // A new list is made on each run so that messages from an earlier validation are
                // not carried over.
                ValidationErrorMessages = new List<string>();

                var outcome = Validator.Validate(Operator);
                if (!outcome.IsValid)
                {
                    ValidationErrorMessages.AddRange(outcome.Errors.Select(failure => failure.ErrorMessage));
                }

                // The parent gets true only when no error message was collected.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        private void SetValidCaseColumns(SuperCaseView caseView)
        {
            if (caseView != null)
            {
                var columns = caseView.Log.CaseTable.ColumnList;
                // When no columns exist, ValidCaseColumns keeps its previous value, which is null
                // on first initialization.
                if ((columns != null) && columns.Any())
                {
                    ValidCaseColumns = columns.Select(c => c.ColumnName).ToList();
                }
            }
        }

        private void SaveOperator()
        {
            // The live object and its serialized settings are stored together. Settings are
            // serialized after the property change, so both forms match.
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        private async Task HandleOnCaseColumnName1Changed(string args)
        {
            try
            {
                // Blank or whitespace selections are ignored, and the previously chosen column
                // name stays in place.
                if (!String.IsNullOrWhiteSpace(args))
                {
                    Operator.CaseColumnName1 = args;
                    SaveOperator();
                    // The title is regenerated only after saving, so it sees the updated operator.
                    await AutoGenerateTitle();
                }
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        private async Task HandleOnCaseColumnName2Changed(string args)
        {
            try
            {
                if (!String.IsNullOrWhiteSpace(args))
                {
                    Operator.CaseColumnName2 = args;
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        private async Task HandleOnNewAttributeNameChanged(ChangeEventArgs args)
        {
            try
            {
                // Unlike the column handlers, an empty string passes this check and is saved. Only
                // the validator reports it. Interpolation turns the raw value into a string.
                if(args != null && args.Value != null)
                {
                    Operator.NewAttributeName = $"{args.Value}";
                    SaveOperator();
                    await AutoGenerateTitle();
                }

            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is rendered until initialization has set the operator.
            if (Operator != null)
            {
                // The sequence numbers are fixed per source position so the render tree diff can
                // match elements. The option loops reuse the same numbers on each pass.
                builder.OpenElement(0, "div");
                builder.AddMarkupContent(1, "<label for=\"newAttributeName\">New Attribute Name</label>\r\n        ");
                builder.OpenElement(2, "input");
                builder.AddAttribute(3, "type", "text");
                builder.AddAttribute(4, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                builder.AddAttribute(5, "id", "newAttributeName");
                builder.AddAttribute(6, "value", Operator.NewAttributeName);
                builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNewAttributeNameChanged));
                builder.CloseElement();
                builder.CloseElement();

                if (ValidCaseColumns != null)
                {
                    builder.OpenElement(8, "div");
                    builder.AddMarkupContent(9, "<label>Case Column 1</label>\r\n            ");
                    builder.OpenComponent<SuperSelect<string>>(10);
                    builder.AddComponentParameter(11, "Value", Operator.CaseColumnName1);
                    builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnCaseColumnName1Changed));
                    builder.AddAttribute(13, "ChildContent", (RenderFragment)(optionBuilder =>
                    {
                        // Each option carries only the column name as its text.
                        foreach (var column in ValidCaseColumns)
                        {
                            optionBuilder.OpenElement(14, "option");
                            optionBuilder.AddContent(15, column);
                            optionBuilder.CloseElement();
                        }
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                if (ValidCaseColumns != null)
                {
                    builder.OpenElement(16, "div");
                    builder.AddMarkupContent(17, "<label>Case Column 2</label>\r\n            ");
                    builder.OpenComponent<SuperSelect<string>>(18);
                    builder.AddComponentParameter(19, "Value", Operator.CaseColumnName2);
                    builder.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnCaseColumnName2Changed));
                    builder.AddAttribute(21, "ChildContent", (RenderFragment)(optionBuilder =>
                    {
                        foreach (var column in ValidCaseColumns)
                        {
                            optionBuilder.OpenElement(22, "option");
                            optionBuilder.AddContent(23, column);
                            optionBuilder.CloseElement();
                        }
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }
        }
    }
}
