/*
 * Builds the settings editor for a calculator that works on one attribute column. On
 * initialization it lists the case view's valid columns, creates a fresh calculator and, when
 * editing, copies the column name from the block being edited. The rendered dropdown writes the
 * chosen column straight into that calculator, which the base class reads through GetCalculator.
 * Readiness goes to the parent through NotifyParent, and is true only once a column name is set.
 * GetParameters turns a saved block back into a labelled summary.
 */
namespace valdetor.CalculatorViews.SingleValue.AttributeMin
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using valdetor.BlockViews;
    using valdetor.Blazor.SimpleComponents.Dropdown;
    using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;
    using valdetor.CalculatorViews;
    using valdetor.Engine.Blocks;
    using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;
    using valdetor.Engine.Model;
    using valdetor.Engine.Model.Super;
    
    public class CalculatorAttributeMinEditor : ValdetorCalculatorEditorBase
    {
        private CalculatorAttributeMin Calculator { get; set; }
        public List<SuperColumn> AttributeColumns { get; set; }

        /// <summary>
        /// Any exception from setting defaults, such as a failed cast of the edited block in Edit
        /// state, is passed to RaiseException rather than thrown to the renderer.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                SetDefaultValues(EditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                this.RaiseException(ex);
            }
        }
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            var calculatorBlock = block as CalculatorBlock;
            // Both casts use as, so a block of another kind or with another calculator type falls
            // through to the empty dictionary instead of throwing.
            var calculator = calculatorBlock?.Calculator as CalculatorAttributeMin;
            if (calculator != null)
            {
                return new Dictionary<string, object>()
                {
                    {"Attribute Name", GetAttributeDisplayName(calculator.AttributeColumnName, block)}
                };
            }

            return new Dictionary<string, object>();
        }
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            AttributeColumns = CalculatorAttributeMin.GetValidSuperColumns(caseView).ToList();
            // A new calculator is always created, and in Add state it keeps the column name it
            // starts with, so validation only reports ready once the user picks a column.
            Calculator = new CalculatorAttributeMin();
            switch (EditorWrapper.SettingsViewState)
            {
                case ESettingsViewState.Add:
                    break;

                case ESettingsViewState.Edit:
                    // Only the column name is copied from the existing calculator, so edits made
                    // here change this editor's own instance and not the block's calculator.
                    var existingCalculator = (EditorWrapper.ExistingBlock as CalculatorBlock).Calculator as CalculatorAttributeMin;
                    Calculator.AttributeColumnName = existingCalculator.AttributeColumnName;
                    break;
            }
            ValidateInputSettings();
        }
        public override void ValidateInputSettings()
        {
            try
            {
                if (String.IsNullOrEmpty(Calculator.AttributeColumnName))
                {
                    NotifyParent(false);
                }
                else
                {
                    NotifyParent(true);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
        protected override object GetCalculator() => Calculator;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The dropdown renders only after SetDefaultValues has filled the column list. The
            // change callback is created with this component as receiver, so the editor re-renders
            // after a pick.
            if (AttributeColumns != null)
            {
                builder.OpenComponent<ValdetorDropdownAttributesSingle>(0);
                builder.AddComponentParameter(1, "LabelText", "Attribute Name");
                builder.AddComponentParameter(2, "Items", AttributeColumns);
                builder.AddComponentParameter(3, "SelectedItemName", Calculator.AttributeColumnName);
                builder.AddComponentParameter(4, "SelectedItemNameChanged", EventCallback.Factory.Create<string>(this, value => Calculator.AttributeColumnName = value));
                builder.CloseComponent();
            }
        }
    }
}
