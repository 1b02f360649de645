/*
 * Editor for the maximum calculator, letting the user choose one attribute column from names valid
 * for the case view. OnInitialized calls SetDefaultValues, which loads the candidate names as
 * plain strings, creates the calculator, copies the stored column name in Edit state and then
 * validates at once. ValidateInputSettings passes whether a column name is set to NotifyParent in
 * the base class, and GetCalculator exposes the calculator being edited. GetParameters describes a
 * block with its raw column name rather than a display name.
 */
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.JSInterop;
using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;

namespace valdetor.CalculatorViews.SingleValue.AttributeMax
{
    public class CalculatorAttributeMaxEditor : ValdetorCalculatorEditorBase
    {
        private CalculatorAttributeMax Calculator { get; set; }

        /// <summary>
        /// Candidate names as strings, unlike the column objects the average and median editors
        /// use.
        /// </summary>
        public List<String> AttributeColumns { get; set; }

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
            if (block is CalculatorBlock calculatorBlock && calculatorBlock.Calculator is CalculatorAttributeMax calculatorAttributeAverage)
            {
                // The stored column name is shown as it is, with no display-name lookup.
                return new Dictionary<string, object>() { { "Attribute Name" , calculatorAttributeAverage.AttributeColumnName } };
            }
            return new Dictionary<string, object>();
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            this.AttributeColumns = CalculatorAttributeMax.GetValidColumns(caseView).ToList();
            // Created after the column list, so if GetValidColumns throws, Calculator stays null.
            this.Calculator = new CalculatorAttributeMax();
            if(this.EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
            {
                var calculatorBlock = this.EditorWrapper.ExistingBlock as CalculatorBlock;
                var calculator = calculatorBlock.Calculator as CalculatorAttributeMax;
                // A block that is not a CalculatorBlock with this calculator type makes a cast
                // give null, and the exception goes to RaiseException.
                this.Calculator.AttributeColumnName = calculator.AttributeColumnName;
            }
            // Validating right away tells the parent the starting state: true in Edit state with a
            // stored name, false for a new calculator with no name.
            ValidateInputSettings();
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // Only null or empty counts as unset; the name is not checked against
                // AttributeColumns.
                if(String.IsNullOrEmpty(this.Calculator.AttributeColumnName))
                {
                    this.NotifyParent(false);
                }
                else
                {
                    this.NotifyParent(true);
                }
               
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

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is rendered until the candidate names have loaded.
            if (this.AttributeColumns != null)
            {
                builder.OpenComponent<ValdetorDropdownTextSingle>(0);
                builder.AddAttribute(1, "LabelText", "Attribute Name");
                builder.AddAttribute(2, "Items", this.AttributeColumns);
                // The text dropdown binds by item string through SelectedItem and
                // SelectedItemChanged.
                builder.AddAttribute(3, "SelectedItem", this.Calculator.AttributeColumnName);
                builder.AddAttribute(4, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, value => this.Calculator.AttributeColumnName = value));
                builder.CloseComponent();
            }
        }
    }
}
