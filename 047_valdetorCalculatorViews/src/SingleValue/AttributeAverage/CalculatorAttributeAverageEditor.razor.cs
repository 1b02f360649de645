/*
 * Editor for the average calculator, letting the user pick one attribute column from those valid
 * for the current case view. OnInitialized creates the calculator first and then calls
 * SetDefaultValues, which loads the candidate columns and, in Edit state, copies the stored column
 * name. ValidateInputSettings reports success to the base class through NotifyParent only when a
 * column name is set, and GetCalculator hands the edited calculator to the base. GetParameters
 * describes a block with the display name of its column.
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
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;

namespace valdetor.CalculatorViews.SingleValue.AttributeAverage
{
    public class CalculatorAttributeAverageEditor : ValdetorCalculatorEditorBase
    {
        private CalculatorAttributeAverage Calculator { get; set; }

        /// <summary>
        /// Candidate columns; while this is null the dropdown is not rendered.
        /// </summary>
        public List<SuperColumn> AttributeColumns { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                // Created before SetDefaultValues because the Edit-state copy writes into this
                // object.
                this.Calculator = new CalculatorAttributeAverage();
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
            // Both checks must pass; any other block gives an empty dictionary, and a matching one
            // gives the single key "Attribute Name".
            if (block is CalculatorBlock calculatorBlock && calculatorBlock.Calculator is CalculatorAttributeAverage calculatorAttributeAverage)
            {
                return new Dictionary<string, object>() { { "Attribute Name" , GetAttributeDisplayName(calculatorAttributeAverage?.AttributeColumnName, block)} };
            }
            return new Dictionary<string, object>();
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            this.AttributeColumns = CalculatorAttributeAverage.GetValidSuperColumns(caseView).ToList();
            if (this.EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
            {
                var calculatorBlock = this.EditorWrapper.ExistingBlock as CalculatorBlock;
                // A block that is not a CalculatorBlock with this calculator type makes a cast
                // give null, and the exception goes to RaiseException in OnInitialized.
                var calculator = calculatorBlock.Calculator as CalculatorAttributeAverage;
                this.Calculator.AttributeColumnName = calculator.AttributeColumnName;
            }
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
        /// <summary>
        /// Returns the same instance the dropdown writes into.
        /// </summary>
        protected override object GetCalculator()
        {
            return this.Calculator;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // If SetDefaultValues threw before the columns were loaded, nothing is rendered.
            if (this.AttributeColumns != null)
            {
                builder.OpenComponent<ValdetorDropdownAttributesSingle>(0);
                builder.AddAttribute(1, "LabelText", "Attribute Name");
                builder.AddAttribute(2, "Items", this.AttributeColumns);
                builder.AddAttribute(3, "SelectedItemName", this.Calculator.AttributeColumnName);
                // The dropdown reports a chosen column by name, which is stored directly on the
                // calculator.
                builder.AddAttribute(4, "SelectedItemNameChanged", EventCallback.Factory.Create<string>(this, value => this.Calculator.AttributeColumnName = value));
                builder.CloseComponent();
            }
        }
    }
}
