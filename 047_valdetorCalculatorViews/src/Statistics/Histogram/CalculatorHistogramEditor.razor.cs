/*
 * Edits the settings of a histogram calculator. OnInitialized creates a fresh calculator and
 * validator, then SetDefaultValues fills the option lists from the case view. In Edit mode
 * SetDefaultValues also copies the saved settings from the existing block's calculator, and it
 * ends by validating. BuildRenderTree renders dropdowns and number inputs whose callbacks write
 * straight into Calculator, and some handlers also reset dependent fields such as the value column
 * or duration units. GetCalculator hands this edited instance to the base class, while
 * GetParameters summarises a saved block's settings as label/value pairs.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.Statistics;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;
using valdetor.Engine.SuperMath;

namespace valdetor.CalculatorViews.Statistics.Histogram
{
    public class CalculatorHistogramEditor : ValdetorCalculatorEditorBase
    {
        protected override void OnInitialized()
        {
            // Calculator and validator must exist before SetDefaultValues runs, because it writes
            // into Calculator and finishes with ValidateInputSettings.
            Calculator = new CalculatorHistogram();
            CalculatorValidator = new CalculatorHistogramValidator();
            this.SetDefaultValues(this.EditorWrapper.CaseView);

        }

        /// <summary>
        /// No title is generated for histograms; the task completes at once.
        /// </summary>
        public override System.Threading.Tasks.Task AutoGenerateTitle()
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            // If the block is not a CalculatorBlock holding a CalculatorHistogram, the result is
            // an empty dictionary.
            var calculator = (block as CalculatorBlock)?.Calculator as CalculatorHistogram;
            if (calculator != null)
            {
                var allSettings = new Dictionary<string, object>
                {
                    {"Attribute", calculator?.ColumnName ?? ""},
                    {"Aggregate Function", $"{calculator?.Function}"},
                };

                // "Value Attribute" is listed only for functions other than Count, matching
                // ShowValueColumns in the editor. For example, Count yields four entries
                // (Attribute, Aggregate Function, Number of Bins, Calculation Mode), and any other
                // function yields five.
                if (calculator?.Function != EnumAggregateFunction.Count)
                {
                    allSettings.Add("Value Attribute", calculator?.ValueColumnName ?? "");
                }
                allSettings.Add("Number of Bins", $"{calculator?.NumberOfBins}");
                allSettings.Add("Calculation Mode", $"{calculator?.CalculationMode}");
                return allSettings;
            }
            else
            {
                return new Dictionary<string, object>();
            }

        }

        /// <summary>
        /// The instance under edit; every input callback mutates it directly, and GetCalculator
        /// returns it.
        /// </summary>
        CalculatorHistogram Calculator { get; set; }

        CalculatorHistogramValidator CalculatorValidator { get; set; }

        public List<SuperColumn> ValidAttributeColumns { get; private set; }

        public List<CalculationModeEnum> CalculationModes { get; private set; }

        /// <summary>
        /// Compared against TimeSpan in BuildRenderTree to decide whether the Duration Units
        /// dropdown appears.
        /// </summary>
        public Engine.Model.TypeEnum SelectedColumnType { get; private set; }

        List<EnumAggregateFunction> ValidAggregateFunctions { get; set; }

        /// <summary>
        /// True when the aggregate function is not Count; it controls whether the Value Attribute
        /// dropdown is rendered.
        /// </summary>
        bool ShowValueColumns { get; set; }

        List<TimeSpanDurationTypeEnum> ValidDurationType { get; set; }


        public List<SuperColumn> ValidValueColumnNames { get; private set; }

        public SuperColumn AttributeColumn { get; set; }

        public SuperColumn ValueAttributeColumn { get; set; }



        protected override void SetDefaultValues(Engine.Model.Super.SuperCaseView caseView)
        {
            ValidAttributeColumns = CalculatorHistogram.GetValidAttibuteColumns(caseView).ToList();
            CalculationModes = System.Enum.GetValues<CalculationModeEnum>().ToList();
            ValidAggregateFunctions = CalculatorHistogram.GetValidAggregateFunctions().ToList();
            ValidValueColumnNames = CalculatorHistogram.GetValidValueColumns(caseView).ToList();
            SetValidDurationType();


            // Add mode only sets CalculationMode to Automatic, so the other settings keep the
            // values of a new CalculatorHistogram. Edit mode copies the saved settings field by
            // field and resolves the column names to SuperColumn objects for the dropdowns.
            switch (this.EditorWrapper.SettingsViewState)
            {
                case ESettingsViewState.Add:

                    Calculator.CalculationMode = CalculationModeEnum.Automatic;
                    break;
                case ESettingsViewState.Edit:

                    var existingCalculator = (this.EditorWrapper.ExistingBlock as CalculatorBlock).Calculator as CalculatorHistogram;
                    Calculator.ColumnName = existingCalculator.ColumnName;
                    if (!string.IsNullOrEmpty(existingCalculator.ColumnName))
                    {
                        AttributeColumn = caseView.Log.GetColumn(existingCalculator.ColumnName);
                    }

                    // Taken from the resolved attribute column so the duration-unit dropdown
                    // matches the saved column's type.
                    SelectedColumnType = AttributeColumn.DataType;
                    Calculator.NumberOfBins = existingCalculator.NumberOfBins;
                    Calculator.CalculationMode = existingCalculator.CalculationMode;
                    Calculator.MinValue = existingCalculator.MinValue;
                    Calculator.MaxValue = existingCalculator.MaxValue;
                    Calculator.Function = existingCalculator.Function;
                    // Uses the same rule as HandleOnAggregateFunctionChanged, so a saved non-Count
                    // function reopens with the value dropdown visible.
                    ShowValueColumns = Calculator.Function != EnumAggregateFunction.Count;
                    Calculator.TimespanDurationType = existingCalculator.TimespanDurationType;

                    Calculator.ValueColumnName = existingCalculator.ValueColumnName;
                    if (!string.IsNullOrEmpty(Calculator.ValueColumnName))
                    {
                        ValueAttributeColumn = caseView.Log.GetColumn(existingCalculator.ValueColumnName);
                    }

                    break;
            }

            // Validates once on load so the parent learns the initial state. For example, in Add
            // mode the empty ColumnName fails the NotEmpty rule.
            ValidateInputSettings();
        }

        // This validates the input settings and calls the NotifyParent
        public override void ValidateInputSettings()
        {
            // Failures become plain message strings, and NotifyParent receives the IsValid result
            // either way.
            var validationLogic = CalculatorValidator.Validate(Calculator);
            if (!validationLogic.IsValid)
            {
                ValidationErrorMessages = validationLogic.Errors.Select(failure => failure.ErrorMessage).ToList();
            }


            NotifyParent(validationLogic.IsValid);
        }

        /// <summary>
        /// This is an abstract method that must be implemented in the derived class. Returns the Calculator that is being edited
        /// </summary>
        protected override object GetCalculator()
        {
            return Calculator;
        }

        private void ColumnNameChanged(SuperColumn column)
        {
            AttributeColumn = column;
            // The duration units depend on the column type, so choosing a new attribute resets
            // them to Default.
            Calculator.ColumnName = column.ColumnName;
            SelectedColumnType = column.DataType;
            Calculator.TimespanDurationType = TimeSpanDurationTypeEnum.Default;
        }

        private void ValueColumnNameChanged(SuperColumn column)
        {
            ValueAttributeColumn = column;
            Calculator.ValueColumnName = column.ColumnName;
        }

        /// <summary>
        /// Only resets the duration units; the new mode itself is stored by the separate
        /// SelectedItemChanged callback in BuildRenderTree.
        /// </summary>
        void CalculationModeChanged(CalculationModeEnum calculationMode)
        {
            try
            {
                Calculator.TimespanDurationType = TimeSpanDurationTypeEnum.Default;

            }
            catch (System.Exception ex)
            {

                RaiseException(ex);
            }
        }

        void SetValidDurationType()
        {
            var validDurationType = System.Enum.GetValues<TimeSpanDurationTypeEnum>().ToList();

            // Default and Unknown are left out so the user picks a concrete unit; the handlers
            // still set Default internally when resetting.
            validDurationType.Remove(TimeSpanDurationTypeEnum.Default);
            validDurationType.Remove(TimeSpanDurationTypeEnum.Unknown);
            ValidDurationType = validDurationType;
        }

        void HandleOnAggregateFunctionChanged(EnumAggregateFunction args)
        {
            try
            {
                // Every function change clears the value column, so a column chosen for an earlier
                // function is not carried over; Count also hides the value dropdown.
                ShowValueColumns = args != EnumAggregateFunction.Count;
                Calculator.ValueColumnName = null;
                ValueAttributeColumn = null;
                Calculator.TimespanDurationType = TimeSpanDurationTypeEnum.Default;
            }
            catch (System.Exception ex)
            {

                RaiseException(ex);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The option lists are filled in SetDefaultValues, and each dropdown is skipped while
            // its list is still null.
            if (ValidAttributeColumns != null)
            {
                builder.OpenComponent<ValdetorDropdownAttributesSingle>(0);
                builder.AddComponentParameter(1, "LabelText", "Attribute");
                builder.AddComponentParameter(2, "Items", ValidAttributeColumns);
                builder.AddComponentParameter(3, "SelectedItemName", AttributeColumn?.ColumnName);
                builder.AddComponentParameter(4, "OnSelectedItemChanged", EventCallback.Factory.Create<SuperColumn>(this, ColumnNameChanged));
                builder.CloseComponent();
            }

            if (ValidAggregateFunctions != null)
            {
                builder.OpenComponent<ValdetorDropdownEnumSingle<EnumAggregateFunction>>(5);
                builder.AddComponentParameter(6, "LabelText", "Aggregate Function");
                builder.AddComponentParameter(7, "Items", ValidAggregateFunctions);
                builder.AddComponentParameter(8, "OnSelectedItemChanged", EventCallback.Factory.Create<EnumAggregateFunction>(this, HandleOnAggregateFunctionChanged));
                builder.AddComponentParameter(9, "SelectedItem", Calculator.Function);
                // This dropdown takes two callbacks: OnSelectedItemChanged runs the reset handler,
                // and SelectedItemChanged stores the chosen function in Calculator.
                builder.AddComponentParameter(10, "SelectedItemChanged", EventCallback.Factory.Create<EnumAggregateFunction>(this, value => Calculator.Function = value));
                builder.CloseComponent();
            }

            if (ShowValueColumns && ValidValueColumnNames != null)
            {
                builder.OpenComponent<ValdetorDropdownAttributesSingle>(11);
                builder.AddComponentParameter(12, "LabelText", "Value Attribute");
                builder.AddComponentParameter(13, "Items", ValidValueColumnNames);
                builder.AddComponentParameter(14, "SelectedItemName", ValueAttributeColumn?.ColumnName);
                builder.AddComponentParameter(15, "OnSelectedItemChanged", EventCallback.Factory.Create<SuperColumn>(this, ValueColumnNameChanged));
                builder.CloseComponent();
            }

            // The bin count and calculation mode inputs are always rendered, whatever the
            // attribute or function.
            builder.OpenComponent<ValdetorSimpleInputNumber<int>>(16);
            builder.AddComponentParameter(17, "LabelText", "Number of Bins");
            builder.AddComponentParameter(18, "Value", Calculator.NumberOfBins);
            builder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<int>(this, value => Calculator.NumberOfBins = value));
            builder.CloseComponent();

            builder.OpenComponent<ValdetorDropdownEnumSingle<CalculationModeEnum>>(21);
            builder.AddComponentParameter(22, "LabelText", "Calculation Mode");
            builder.AddComponentParameter(23, "Items", CalculationModes);
            builder.AddComponentParameter(24, "OnSelectedItemChanged", EventCallback.Factory.Create<CalculationModeEnum>(this, CalculationModeChanged));
            builder.AddComponentParameter(25, "SelectedItem", Calculator.CalculationMode);
            builder.AddComponentParameter(26, "SelectedItemChanged", EventCallback.Factory.Create<CalculationModeEnum>(this, value => Calculator.CalculationMode = value));
            builder.CloseComponent();

            // Minimum and maximum are editable only in Manual mode, which is also the only mode
            // where the validator requires MaxValue to be at least MinValue.
            if (Calculator.CalculationMode == CalculationModeEnum.Manual)
            {
                builder.OpenComponent<ValdetorSimpleInputNumber<double>>(27);
                builder.AddComponentParameter(28, "LabelText", "Minimum Value");
                builder.AddComponentParameter(29, "Value", Calculator.MinValue);
                builder.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<double>(this, value => Calculator.MinValue = value));
                builder.CloseComponent();

                builder.OpenComponent<ValdetorSimpleInputNumber<double>>(31);
                builder.AddComponentParameter(32, "LabelText", "Maximum Value");
                builder.AddComponentParameter(33, "Value", Calculator.MaxValue);
                builder.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<double>(this, value => Calculator.MaxValue = value));
                builder.CloseComponent();

                // Duration units appear only for a TimeSpan attribute in Manual mode; a TimeSpan
                // column in Automatic mode shows no unit choice.
                if (SelectedColumnType == Engine.Model.TypeEnum.TimeSpan && ValidDurationType != null)
                {
                    builder.OpenComponent<ValdetorDropdownEnumSingle<TimeSpanDurationTypeEnum>>(35);
                    builder.AddComponentParameter(36, "LabelText", "Duration Units");
                    builder.AddComponentParameter(37, "Items", ValidDurationType);
                    builder.AddComponentParameter(38, "SelectedItem", Calculator.TimespanDurationType);
                    builder.AddComponentParameter(39, "SelectedItemChanged", EventCallback.Factory.Create<TimeSpanDurationTypeEnum>(this, value => Calculator.TimespanDurationType = value));
                    builder.CloseComponent();
                }
            }
        }

    }

}
