using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.Advanced;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Blazor.FilterAndCalculatorComponents.FilterAttribute;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;

namespace valdetor.CalculatorViews.Advanced.CaseOutcomeByCategory
{
    /// <summary>
    /// Editor for "Selected Cases by Category": the category attribute and the attribute filter that
    /// selects the outcome cases. The filter is edited on a copy, as the rate-over-time editor does,
    /// and copied onto the calculator's own filter when the settings are validated.
    /// </summary>
    public class CalculatorCaseOutcomeByCategoryEditor : ValdetorCalculatorEditorBase
    {
        private CalculatorCaseOutcomeByCategory Calculator { get; set; }

        private List<SuperColumn> CategoryColumns { get; set; }

        private FilterAttribute CurrentFilter { get; set; }

        private ValdetorFilterAttribute ValdetorFilterAttribute { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                this.SetDefaultValues(this.EditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            if (block is CalculatorBlock calculatorBlock && calculatorBlock.Calculator is CalculatorCaseOutcomeByCategory calculator)
            {
                return new Dictionary<string, object>
                {
                    { "Category", GetAttributeDisplayName(calculator.AttributeName, block) },
                    { "Filter Attribute", GetAttributeDisplayName(calculator.AttributeFilter.ColumnName, block) },
                    { "Compare Method", Enum.GetName(calculator.AttributeFilter.CompareMethod) ?? "" },
                    { "Compare Value", calculator.AttributeFilter.CompareValue }
                };
            }
            return new Dictionary<string, object>();
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            this.CategoryColumns = CalculatorCaseOutcomeByCategory.GetValidAttributeSuperColumns(caseView).ToList();
            this.Calculator = new CalculatorCaseOutcomeByCategory();
            if (this.EditorWrapper.SettingsViewState == ESettingsViewState.Edit
                && (this.EditorWrapper.ExistingBlock as CalculatorBlock)?.Calculator is CalculatorCaseOutcomeByCategory existing)
            {
                this.Calculator.AttributeName = existing.AttributeName;
                CopyFilter(existing.AttributeFilter, this.Calculator.AttributeFilter);
            }
            this.CurrentFilter = new FilterAttribute();
            CopyFilter(this.Calculator.AttributeFilter, this.CurrentFilter);
        }

        public override void ValidateInputSettings()
        {
            try
            {
                this.ValidationErrorMessages = new List<string>();
                if (string.IsNullOrEmpty(this.Calculator.AttributeName))
                {
                    this.ValidationErrorMessages.Add("Category attribute should be defined");
                }
                if (this.ValdetorFilterAttribute != null)
                {
                    this.ValidationErrorMessages.AddRange(this.ValdetorFilterAttribute.ValidateInputSettings().Result);
                }
                CopyFilter(this.CurrentFilter, this.Calculator.AttributeFilter);
                this.NotifyParent(!this.ValidationErrorMessages.Any());
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override object GetCalculator()
        {
            return this.Calculator;
        }

        private static void CopyFilter(FilterAttribute from, FilterAttribute to)
        {
            to.ColumnName = from.ColumnName;
            to.CompareArray = from.CompareArray;
            to.CompareArrayType = from.CompareArrayType;
            to.CompareMethod = from.CompareMethod;
            to.CompareValue = from.CompareValue;
            to.RemoveFilter = from.RemoveFilter;
            to.TimeSpanUnits = from.TimeSpanUnits;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (this.Calculator == null || this.CategoryColumns == null)
            {
                return;
            }

            builder.OpenComponent<ValdetorDropdownAttributesSingle>(0);
            builder.AddComponentParameter(1, "LabelText", "Category Attribute");
            builder.AddComponentParameter(2, "Items", this.CategoryColumns);
            builder.AddComponentParameter(3, "SelectedItemName", this.Calculator.AttributeName);
            builder.AddComponentParameter(4, "SelectedItemNameChanged", EventCallback.Factory.Create<string>(this, value => { this.Calculator.AttributeName = value; }));
            builder.CloseComponent();

            builder.OpenComponent<ValdetorFilterAttribute>(5);
            builder.AddComponentParameter(6, "CaseView", this.EditorWrapper.CaseView);
            builder.AddComponentParameter(7, "SettingsViewState", this.EditorWrapper.SettingsViewState);
            builder.AddComponentParameter(8, "Filter", this.CurrentFilter);
            builder.AddComponentParameter(9, "FilterChanged", EventCallback.Factory.Create<FilterAttribute>(this, value => { this.CurrentFilter = value; }));
            builder.AddComponentReferenceCapture(10, reference => { this.ValdetorFilterAttribute = (ValdetorFilterAttribute)reference; });
            builder.CloseComponent();
        }
    }
}
