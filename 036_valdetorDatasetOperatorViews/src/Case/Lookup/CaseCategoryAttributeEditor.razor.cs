/*
 * Provides the settings editor for a case category attribute operator. It takes the operator held
 * by the shared editor wrapper, or makes a new one, and renders three controls: a filter, a text
 * box for the new attribute name, and a multi-select of attribute names that are valid for the
 * current case view. Every change handler follows the same order: update the operator, call
 * SaveOperator so the wrapper holds both the object and its serialized settings, then regenerate
 * the title. ValidateInputSettings runs the FluentValidation rules at the end of the file and
 * tells the parent whether they pass.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment.Operators.Case.Lookup;
using valdetor.Engine.FilterAndCalculator.Filter;
using FluentValidation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatasetOperatorViews.Case.Lookup
{
    public class CaseCategoryAttributeEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// Working copy of the operator; SaveOperator stores this same reference into the wrapper,
        /// so later edits act on the object the wrapper holds.
        /// </summary>
        private OperatorCaseCategoryAttribute Operator { get; set; }

        private CaseCategoryAttributeValidator Validator { get; set; }

        /// <summary>
        /// Filter state shown by the filter component; rebuilt from the operator's saved filter
        /// text at start and replaced by the component's list on each change.
        /// </summary>
        public SuperFilterList FilterList { get; private set; }

        /// <summary>
        /// Choices for the multi-select; when null the attribute block is not rendered at all.
        /// </summary>
        public List<string> ValidAttributeNames { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                // Setup errors go to RaiseException with this file and method name; if one occurs
                // before Operator is assigned, BuildRenderTree renders nothing.
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex, "CaseCategoryAttributeEditor.razor.cs", "OnInitialized");
            }
        }

        protected override void SetDefaultValuesOnInitialized(valdetor.Engine.Model.Super.SuperCaseView caseView)
        {
            // Materialized once per initialization, so later changes to the case view are not
            // reflected until the component initializes again.
            ValidAttributeNames = OperatorCaseCategoryAttribute.GetValidAttributeNames(caseView).ToList();
            FilterList = new SuperFilterList();
            Validator = new CaseCategoryAttributeValidator();
            // The as-cast yields null when the wrapper holds no operator or one of another type;
            // either case falls back to a new default operator below.
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorCaseCategoryAttribute;
            if (Operator is null)
            {
                Operator = new OperatorCaseCategoryAttribute();
            }

            // The editor's FilterList is rebuilt from the operator's saved settings text rather
            // than sharing the operator's object; with no saved list the editor starts with an
            // empty one.
            if (Operator.FilterList is not null)
            {
                FilterList.LoadSettingsFromText(Operator.FilterListSettings);
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // Messages are reset on each run so errors from an earlier validation do not
                // linger; NotifyParent receives true only when the list ends up empty.
                ValidationErrorMessages = new List<string>();
                var validation = Validator.Validate(Operator);
                if (!validation.IsValid)
                {
                    ValidationErrorMessages.AddRange(validation.Errors.Select(failure => failure.ErrorMessage));
                }

                NotifyParent(ValidationErrorMessages.Any() == false);
            }
            catch (Exception ex)
            {
                RaiseException(ex, "CaseCategoryAttributeEditor.razor.cs", "ValidateInputSettings");
            }
        }

        /// <summary>
        /// Called after every edit so that both the live operator and its serialized settings
        /// string in the wrapper show the latest values.
        /// </summary>
        private void SaveOperator()
        {
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        private async Task HandleOnAttributeNamesChanged(string[] values)
        {
            try
            {
                // A null selection is ignored, leaving the previous AttributeNames, the saved
                // settings and the title unchanged.
                if (values is not null)
                {
                    Operator.AttributeNames = values;
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex, "CaseCategoryAttributeEditor.razor.cs", "HandleOnAttributeNamesChanged");
            }
        }

        private async Task HandleOnFilterListChanged(SuperFilterList filterList)
        {
            try
            {
                // From here on the editor and the operator refer to the same list object supplied
                // by the filter component.
                FilterList = filterList;
                Operator.FilterList = FilterList;
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                RaiseException(ex, "CaseCategoryAttributeEditor.razor.cs", "HandleOnFilterListChanged");
            }
        }


        private async Task HandleOnNewAttributeNameChanged(ChangeEventArgs args)
        {
            try
            {
                // Null arguments or values are skipped; any other value is stored as its string
                // form.
                if ((args is not null) && (args.Value is not null))
                {
                    Operator.NewAttributeName = $"{args.Value}";
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex, "CaseCategoryAttributeEditor.razor.cs", "HandleOnNewAttributeNameChanged");
            }
        }


        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Nothing renders until initialization has set Operator. Sequence numbers are fixed
            // per source position so Blazor's diff can match elements between renders, which is
            // why the option loop reuses 18 and 19 for every item.
            if (Operator is not null)
            {
                __builder.OpenComponent<valdetor.BlockViews.CommonViews.Filter.SuperFilter>(0);
                __builder.AddComponentParameter(1, "Filters", (object?)FilterList);
                __builder.AddComponentParameter(2, "CaseView", (object?)DatasetOperatorEditorWrapper.CaseView);
                __builder.AddComponentParameter(3, "OnFiltersChanged", (object?)(EventCallback.Factory.Create<SuperFilterList>(this, HandleOnFilterListChanged)));
                __builder.CloseComponent();
                __builder.OpenElement(4, "div");
                __builder.AddMarkupContent(5, "<label for=\"newAttributeName\">New Attribute Name</label>\r\n        ");
                __builder.OpenElement(6, "input");
                __builder.AddAttribute(7, "type", "text");
                __builder.AddAttribute(8, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                __builder.AddAttribute(9, "id", "newAttributeName");
                __builder.AddAttribute(10, "value", Operator.NewAttributeName);
                __builder.AddAttribute(11, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNewAttributeNameChanged));
                __builder.CloseElement();
                __builder.CloseElement();

                if (ValidAttributeNames != null)
                {
                    __builder.OpenElement(12, "div");
                    __builder.AddMarkupContent(13, "<label>Attribute Names</label>\r\n            ");

                    // The selection is bound through Values and ValuesChanged, so each change
                    // passes through HandleOnAttributeNamesChanged, which saves and retitles.
                    __builder.OpenComponent<valdetor.Super.Components.Select.SuperMultiSelect<string[]>>(14);
                    __builder.AddComponentParameter(15, "Values", Operator.AttributeNames);
                    __builder.AddComponentParameter(16, "ValuesChanged", EventCallback.Factory.Create<string[]>(this, HandleOnAttributeNamesChanged));
                    __builder.AddComponentParameter(17, "ChildContent", (RenderFragment)((__builder2) => {
                        foreach (string caseType in ValidAttributeNames)
                        {
                            __builder2.OpenElement(18, "option");
                            __builder2.AddContent(19, caseType);
                            __builder2.CloseElement();
                        }
                    }));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }
            }
        }
    }

    /// <summary>
    /// Rules checked by ValidateInputSettings; each failing rule contributes one message.
    /// </summary>
    internal class CaseCategoryAttributeValidator : AbstractValidator<OperatorCaseCategoryAttribute>
    {
        public CaseCategoryAttributeValidator()
        {
            // NotEmpty also rejects empty or whitespace-only text, so the name must contain
            // visible characters.
            RuleFor(f => f.NewAttributeName).NotNull().NotEmpty();
            // At least two names must be selected: ["A"] fails with the message below, ["A", "B"]
            // passes, and null fails rather than throwing.
            RuleFor(x => x.AttributeNames)
            .Must(x => (x != null) && (x.Length > 1))
            .WithMessage("Attribute Name must not be null & have 2 or more selected values.");
        }
    }
}
