/*
 * Provides the Blazor settings editor for a trend comparison calculator. It holds a
 * CalculatorTrend under edit, fills option lists from the case view, and renders dropdowns, text
 * inputs, filter panels and a checkbox that write straight back into that calculator.
 * OnInitialized creates the calculator and validator, then calls SetDefaultValues, which loads the
 * option lists and, in edit mode, copies settings from the existing block. The handlers for
 * aggregate function, value attribute and value activity update flags that BuildRenderTree reads
 * to show or hide dependent controls. ValidateInputSettings runs the FluentValidation validator on
 * the calculator and reports the outcome to the parent, while GetParameters turns a saved block's
 * settings into labelled display values.
 */
using FluentValidation.Results;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Compare;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.Compare.Trend
{
    /// <summary>
    /// EditorWrapper, ValidationErrorMessages, RaiseException and NotifyParent are not declared
    /// here; they come from the base class chain.
    /// </summary>
    public class CalculatorTrendEditor : ValdetorCalculatorEditorBase
    {
        /// <summary>
        /// Every input writes into this instance directly, and GetCalculator hands the same
        /// instance back to the base. It stays null until OnInitialized runs, and BuildRenderTree
        /// checks for that.
        /// </summary>
        private CalculatorTrend Calculator { get; set; }
        private List<EnumAggregateFunction> ValidSummaryFunctions { get; set; }
        private List<SuperColumn> ValidValueColumnNames { get; set; }
        private List<string> ValidValueActivityNames { get; set; }
        /// <summary>
        /// Rebuilt by SetValidActivitySelection whenever the value activity changes, because
        /// choosing an activity narrows the choices to three.
        /// </summary>
        private List<EventSelectionType> ValidActivitySelection { get; set; }
        private List<TimeSpanDurationTypeEnum> ValidTimeDuration { get; set; }
        private List<TrendTypeEnum> ValidTrendTypes { get; set; }
        private List<SuperColumn> ValidBreakdownAttributes { get; set; }
        /// <summary>
        /// While true, BuildRenderTree leaves out the Aggregate Function dropdown.
        /// HandleOnValueColumnNameChanged sets it for one render and then clears it, so the
        /// dropdown is removed and then built again.
        /// </summary>
        private bool ResetFunctions { get; set; }
        /// <summary>
        /// Same role as ResetFunctions, but for the Activity Selection dropdown, driven by
        /// HandleOnValueActivityNameChanged.
        /// </summary>
        private bool ResetActivitySelection { get; set; }
        private CalculatorTrendValidator Validator { get; set; }
        private bool Ready { get; set; }
        /// <summary>
        /// True unless the function is Count or CaseCount, and gates the Value Attribute, Value
        /// Activity and Activity Selection controls. It starts false, so those controls stay hidden
        /// until a function is picked or loaded in edit mode.
        /// </summary>
        private bool ShowActivityControl { get; set; }
        /// <summary>
        /// Set when the chosen value column is an event column in the case view log. Value Activity
        /// and Activity Selection appear only then, and a false value clears the activity name.
        /// </summary>
        private bool IsEventColumn { get; set; }
        /// <summary>
        /// Set when the chosen value column has the TimeSpan data type; it alone decides whether
        /// Duration Unit is shown.
        /// </summary>
        private bool IsTimeSpanColumn { get; set; }

        protected override void OnInitialized()
        {
            // Any failure during setup, including a failed cast in edit mode, goes to
            // RaiseException instead of escaping the lifecycle method.
            try
            {
                // Initialize calculator and validator
                Calculator = new CalculatorTrend();
                Validator = new CalculatorTrendValidator();

                // Initialize settings
                SetDefaultValues(EditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override object GetCalculator()
        {
            return Calculator;
        }

        /// <summary>
        /// Builds read-only label/value pairs describing a saved trend block, each value passed
        /// through GetAttributeDisplayName with the block for context.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            // Both casts use as, so a block that is not a calculator block, or whose calculator is
            // not a trend, falls through to the empty dictionary.
            var calculatorBlock = block as CalculatorBlock;
            var calculatorTrend = calculatorBlock?.Calculator as CalculatorTrend;

            if (calculatorTrend != null)
            {
                // Null or empty names show as (Blank), and enum settings pass through ToString.
                // For example, a null ValueColumnName with Function Count yields (Blank) for Value
                // Attribute and Count for Aggregate Function, before display-name mapping.
                return new Dictionary<string, object>
                {
                    { "Value Attribute", GetAttributeDisplayName(string.IsNullOrEmpty(calculatorTrend.ValueColumnName) ? "(Blank)" : calculatorTrend.ValueColumnName, block) },
                    { "Aggregate Function", GetAttributeDisplayName(calculatorTrend.Function.ToString(), block) },
                    { "Value Activity", GetAttributeDisplayName(string.IsNullOrEmpty(calculatorTrend.ValueActivityName) ? "(Blank)" : calculatorTrend.ValueActivityName, block) },
                    { "Activity Selection", GetAttributeDisplayName(calculatorTrend.ActivitySelection.ToString(), block) },
                    { "Duration Unit", GetAttributeDisplayName(calculatorTrend.TimespanAggregateDurationType.ToString(), block) }
                };
            }

            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Trend blocks get no generated title; an already completed task is returned.
        /// </summary>
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Fills every option list, applies edit-mode values, then sets the activity selection
        /// options for whatever activity name results.
        /// </summary>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            // The option lists are filled first, so every dropdown has its items before edit-mode
            // values are applied.
            SetValidValueColumnNames(caseView);
            SetValidValueActivityNames(caseView);
            SetValidTimeDurations();
            SetValidSummaryFunctions();
            SetValidTrendTypes();
            SetValidBreakdownAttributes(caseView);

            // Settings properties when adding new block from Menu
            if (EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
            {
                // Copies the existing block's settings. If the existing block is not a
                // CalculatorBlock, or its calculator is not a trend, a null is dereferenced and
                // the exception reaches RaiseException in OnInitialized.
                var existingCalculator = (EditorWrapper.ExistingBlock as CalculatorBlock).Calculator as CalculatorTrend;

                Calculator.FilterList1 = existingCalculator.FilterList1;
                Calculator.FilterList2 = existingCalculator.FilterList2;
                Calculator.ValueColumnName = existingCalculator.ValueColumnName;
                Calculator.ValueActivityName = existingCalculator.ValueActivityName;
                // Going through the handler sets ShowActivityControl as well as Function. For
                // Count or CaseCount it also clears the column and activity names that were just
                // copied.
                HandleOnFunctionChange(existingCalculator.Function);
                // Passes the possibly cleared column name. The handler is async void and returns
                // at its first await. IsEventColumn and IsTimeSpanColumn are therefore set, and a
                // non-event column's activity name cleared, only after SetDefaultValues has
                // finished.
                HandleOnValueColumnNameChanged(Calculator.ValueColumnName);
                Calculator.ActivitySelection = existingCalculator.ActivitySelection;
                Calculator.TimespanAggregateDurationType = existingCalculator.TimespanAggregateDurationType;
                Calculator.IsIncreaseGood = existingCalculator.IsIncreaseGood;
                Calculator.BreakdownAttributeName = existingCalculator.BreakdownAttributeName;
                Calculator.TrendType = existingCalculator.TrendType;
                Calculator.TrendGroupName1 = existingCalculator.TrendGroupName1;
                Calculator.TrendGroupName2 = existingCalculator.TrendGroupName2;
            }

            // Runs in both modes. In add mode the activity name is unset, so every
            // EventSelectionType value is offered.
            SetValidActivitySelection(Calculator.ValueActivityName);
        }

        /// <summary>
        /// Replaces earlier messages with the validator's current errors and tells the parent
        /// whether the settings are valid. For example, two failing rules leave two messages and a
        /// call to NotifyParent(false).
        /// </summary>
        public override void ValidateInputSettings()
        {
            // Clear out Validation Error
            ValidationErrorMessages.Clear();

            // Validate Settings
            ValidationResult results = Validator.Validate(Calculator);

            // Add ErrorMessages
            if (!results.IsValid)
            {
                ValidationErrorMessages.AddRange(results.Errors.Select(x => x.ErrorMessage));
            }

            // Notify Parent of success or failure
            NotifyParent(!ValidationErrorMessages.Any());
        }

        private void SetValidBreakdownAttributes(SuperCaseView caseView)
        {
            // Items for the Breakdown Attribute dropdown, which is shown only when Trend Type is
            // MultipleValues.
            ValidBreakdownAttributes = CalculatorTrend.GetValidBreakdownAttributeSuperColumns(caseView).ToList();
        }

        private void SetValidTrendTypes()
        {
            // Every TrendTypeEnum value is allowed.
            ValidTrendTypes = Enum.GetValues<TrendTypeEnum>().ToList();
        }

        private void SetValidValueColumnNames(SuperCaseView caseView)
        {
            ValidValueColumnNames = CalculatorTrend.GetValidValueSuperColumns(caseView).ToList();
        }

        private void SetValidSummaryFunctions()
        {
            // Exclude "None" (DependantValue) and "DistinctCount"
            ValidSummaryFunctions = Enum.GetValues<EnumAggregateFunction>()
                .Where(f => f != EnumAggregateFunction.DependantValue && f != EnumAggregateFunction.DistinctCount)
                .ToList();
        }

        private void SetValidValueActivityNames(SuperCaseView caseView)
        {
            // Every activity name in the case view, used by the Value Activity dropdown.
            ValidValueActivityNames = caseView.GetAllActivities().ToList();
        }

        /// <summary>
        /// With an activity chosen, the list is Any, BeforeEvent and AfterEvent. With a null or
        /// empty name it is every EventSelectionType value.
        /// </summary>
        private void SetValidActivitySelection(string valueActivityName)
        {
            if (!string.IsNullOrEmpty(valueActivityName))
            {
                ValidActivitySelection = new List<EventSelectionType>
                {
                    EventSelectionType.Any,
                    EventSelectionType.BeforeEvent,
                    EventSelectionType.AfterEvent
                };
            }
            else
            {
                ValidActivitySelection = Enum.GetValues<EventSelectionType>().ToList();
            }
        }

        private void SetValidTimeDurations()
        {
            // Only allow valid unit duration types in the ValidTimeDuration List
            var validDurations = new List<TimeSpanDurationTypeEnum>();

            // Enum order is kept. None and DateTime are skipped and every other unit is added, so
            // a new enum member shows up without changes here.
            foreach (TimeSpanDurationTypeEnum timeSpanDuration in Enum.GetValues(typeof(TimeSpanDurationTypeEnum)))
            {
                switch (timeSpanDuration)
                {
                    case TimeSpanDurationTypeEnum.None:
                    case TimeSpanDurationTypeEnum.DateTime:
                        break;
                    default:
                        validDurations.Add(timeSpanDuration);
                        break;
                }
            }

            ValidTimeDuration = validDurations;
        }

        private void HandleOnFunctionChange(EnumAggregateFunction args)
        {
            try
            {
                Calculator.Function = args;

                // Show activity control if function is NOT a plain count
                ShowActivityControl = Calculator.Function != EnumAggregateFunction.Count &&
                                     Calculator.Function != EnumAggregateFunction.CaseCount;

                if (!ShowActivityControl)
                {
                    Calculator.ValueColumnName = null;
                    Calculator.ValueActivityName = null;
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Stores the column, then recomputes the event and TimeSpan flags in two render passes so
        /// the Aggregate Function dropdown is recreated.
        /// </summary>
        private async void HandleOnValueColumnNameChanged(string args)
        {
            try
            {
                Calculator.ValueColumnName = args;
                // Hides the Aggregate Function dropdown for one render. The short delay yields, so
                // the render without the dropdown goes through before the flag is cleared and the
                // dropdown is built again.
                ResetFunctions = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                if (!string.IsNullOrEmpty(args))
                {
                    // Only a non-empty name is looked up. If GetColumn returns null, the column is
                    // treated as not TimeSpan.
                    IsEventColumn = EditorWrapper.CaseView.Log.IsEventColumn(Calculator.ValueColumnName);
                    var column = EditorWrapper.CaseView.Log.GetColumn(Calculator.ValueColumnName);
                    IsTimeSpanColumn = column != null && column.DataType == valdetor.Engine.Model.TypeEnum.TimeSpan;
                }
                else
                {
                    IsEventColumn = false;
                    IsTimeSpanColumn = false;
                }

                // A value activity only applies to event columns, so any other column clears it.
                if (!IsEventColumn)
                {
                    Calculator.ValueActivityName = null;
                }

                // Brings the Aggregate Function dropdown back with the new column applied.
                ResetFunctions = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Uses the same two-render pattern as the column handler. Here the Activity Selection
        /// dropdown is dropped and recreated, so it picks up the option list rebuilt between the
        /// two renders.
        /// </summary>
        private async void HandleOnValueActivityNameChanged(string args)
        {
            try
            {
                Calculator.ValueActivityName = args;
                ResetActivitySelection = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                SetValidActivitySelection(Calculator.ValueActivityName);
                ResetActivitySelection = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// The filter panel reports a whole list, which replaces group 1's list outright.
        /// </summary>
        private void HandleOnFilterList1Changed(SuperFilterList args)
        {
            try
            {
                Calculator.FilterList1 = args;
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// The same as the group 1 handler, but for FilterList2.
        /// </summary>
        private void HandleOnFilterList2Changed(SuperFilterList args)
        {
            try
            {
                Calculator.FilterList2 = args;
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Builds the editor markup by hand. Each control reads its current value from Calculator
        /// and writes changes back through an EventCallback bound to this component, which
        /// re-renders it.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is rendered before OnInitialized has created the calculator, or if creating
            // it failed.
            if (Calculator == null)
            {
                return;
            }

            // The outer two-column grid is closed after the value controls, so Duration Unit and
            // Is Increase Good render below it, outside the grid.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-grid tw-grid-cols-2 tw-gap-4");

            // Trend type
            builder.OpenComponent<ValdetorDropdownEnumSingle<TrendTypeEnum>>(2);
            builder.AddComponentParameter(3, "LabelText", "Trend Type");
            builder.AddComponentParameter(4, "Items", ValidTrendTypes);
            // The lambda callback only stores the value. The re-render it triggers shows or hides
            // the breakdown dropdown when switching to or from MultipleValues.
            builder.AddComponentParameter(5, "SelectedItem", Calculator.TrendType);
            builder.AddComponentParameter(6, "SelectedItemChanged",
                EventCallback.Factory.Create<TrendTypeEnum>(this, value => Calculator.TrendType = value));
            builder.CloseComponent();

            // Breakdown attribute
            if (Calculator.TrendType == TrendTypeEnum.MultipleValues)
            {
                builder.OpenComponent<ValdetorDropdownAttributesSingle>(7);
                builder.AddComponentParameter(8, "LabelText", "Breakdown Attribute");
                builder.AddComponentParameter(9, "Items", ValidBreakdownAttributes.ToList());
                builder.AddComponentParameter(10, "SelectedItemName", Calculator.BreakdownAttributeName);
                builder.AddComponentParameter(11, "SelectedItemNameChanged",
                    EventCallback.Factory.Create<string>(this, value => Calculator.BreakdownAttributeName = value));
                builder.CloseComponent();
            }
            else
            {
                // The invisible placeholder fills the second grid cell, so the group panels below
                // keep the same positions either way.
                builder.AddMarkupContent(12, "<div class=\"tw-invisible\"></div>");
            }

            // Trend group 2
            builder.OpenElement(13, "div");
            // The Trend Group 2 panel is emitted before Trend Group 1 and binds TrendGroupName2
            // and FilterList2.
            builder.AddAttribute(14, "class", "tw-border tw-rounded-lg tw-border-blue-200 tw-px-4 tw-py-3 tw-my-4");
            builder.AddMarkupContent(15, "<p class=\"tw--mt-5 tw-w-28 tw-text-sm tw-text-center tw-bg-background tw-font-semibold\">Trend Group 2</p>");

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "tw-block tw-my-2");
            builder.OpenComponent<ValdetorSimpleInputText>(18);
            builder.AddComponentParameter(19, "LabelText", "Group Name");
            builder.AddComponentParameter(20, "Value", Calculator.TrendGroupName2);
            builder.AddComponentParameter(21, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => Calculator.TrendGroupName2 = value));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "tw-block tw-my-2");
            builder.AddMarkupContent(25, "<span class=\"tw-block\">Filter</span>");
            builder.OpenComponent<SuperFilter>(26);
            // The filter editor starts from the calculator's current list and reports changes
            // through HandleOnFilterList2Changed.
            builder.AddComponentParameter(27, "Filters", Calculator.FilterList2);
            builder.AddComponentParameter(28, "CaseView", EditorWrapper?.CaseView);
            builder.AddComponentParameter(29, "OnFiltersChanged",
                EventCallback.Factory.Create<SuperFilterList>(this, HandleOnFilterList2Changed));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            // Trend group 1
            builder.OpenElement(31, "div");
            // Trend Group 1 mirrors the group 2 panel but binds TrendGroupName1 and FilterList1.
            builder.AddAttribute(32, "class", "tw-border tw-rounded-lg tw-border-blue-200 tw-px-4 tw-py-3 tw-my-4");
            builder.AddMarkupContent(33, "<p class=\"tw--mt-5 tw-w-28 tw-text-sm tw-text-center tw-bg-background tw-font-semibold\">Trend Group 1</p>");

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "tw-block tw-my-2");
            builder.OpenComponent<ValdetorSimpleInputText>(36);
            builder.AddComponentParameter(37, "LabelText", "Group Name");
            builder.AddComponentParameter(38, "Value", Calculator.TrendGroupName1);
            builder.AddComponentParameter(39, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => Calculator.TrendGroupName1 = value));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "tw-block tw-my-2");
            builder.AddMarkupContent(43, "<span class=\"tw-block\">Filter</span>");
            builder.OpenComponent<SuperFilter>(44);
            builder.AddComponentParameter(45, "Filters", Calculator.FilterList1);
            builder.AddComponentParameter(46, "CaseView", EditorWrapper?.CaseView);
            builder.AddComponentParameter(47, "OnFiltersChanged",
                EventCallback.Factory.Create<SuperFilterList>(this, HandleOnFilterList1Changed));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            // Aggregate function
            if (ValidSummaryFunctions != null && !ResetFunctions)
            {
                // Skipped while ResetFunctions is set, so a value column change rebuilds this
                // dropdown. OnSelectedItemChanged routes through HandleOnFunctionChange for its
                // side effects, while SelectedItemChanged only stores the value.
                builder.OpenComponent<ValdetorDropdownEnumSingle<EnumAggregateFunction>>(48);
                builder.AddComponentParameter(49, "LabelText", "Aggregate Function");
                builder.AddComponentParameter(50, "Items", ValidSummaryFunctions);
                builder.AddComponentParameter(51, "OnSelectedItemChanged",
                    EventCallback.Factory.Create<EnumAggregateFunction>(this, HandleOnFunctionChange));
                builder.AddComponentParameter(52, "SelectedItem", Calculator.Function);
                builder.AddComponentParameter(53, "SelectedItemChanged",
                    EventCallback.Factory.Create<EnumAggregateFunction>(this, value => Calculator.Function = value));
                builder.CloseComponent();
            }

            // All value controls are hidden for Count and CaseCount.
            if (ShowActivityControl)
            {
                // Value attribute
                if (ValidValueColumnNames != null)
                {
                    // OnSelectedItemNameChanged runs HandleOnValueColumnNameChanged, which
                    // recomputes the event and TimeSpan flags. SelectedItemNameChanged only stores
                    // the name.
                    builder.OpenComponent<ValdetorDropdownAttributesSingle>(54);
                    builder.AddComponentParameter(55, "LabelText", "Value Attribute");
                    builder.AddComponentParameter(56, "Items", ValidValueColumnNames);
                    builder.AddComponentParameter(57, "OnSelectedItemNameChanged",
                        EventCallback.Factory.Create<string>(this, HandleOnValueColumnNameChanged));
                    builder.AddComponentParameter(58, "SelectedItemName", Calculator.ValueColumnName);
                    builder.AddComponentParameter(59, "SelectedItemNameChanged",
                        EventCallback.Factory.Create<string>(this, value => Calculator.ValueColumnName = value));
                    builder.CloseComponent();
                }

                // The activity controls also require the chosen column to be an event column.
                if (IsEventColumn)
                {
                    // Value activity
                    if (ValidValueActivityNames != null)
                    {
                        builder.OpenComponent<ValdetorDropdownTextSingle>(60);
                        builder.AddComponentParameter(61, "LabelText", "Value Activity");
                        // AllowNulls lets the user clear the activity, which widens the Activity
                        // Selection options back to every value.
                        builder.AddComponentParameter(62, "AllowNulls", true);
                        builder.AddComponentParameter(63, "Items", ValidValueActivityNames);
                        builder.AddComponentParameter(64, "OnSelectedItemChanged",
                            EventCallback.Factory.Create<string>(this, HandleOnValueActivityNameChanged));
                        builder.AddComponentParameter(65, "SelectedItem", Calculator.ValueActivityName);
                        builder.AddComponentParameter(66, "SelectedItemChanged",
                            EventCallback.Factory.Create<string>(this, value => Calculator.ValueActivityName = value));
                        builder.CloseComponent();
                    }

                    // Activity selection
                    if (ValidActivitySelection != null && !ResetActivitySelection)
                    {
                        // Skipped during ResetActivitySelection, so the dropdown is rebuilt with
                        // the new option list.
                        builder.OpenComponent<ValdetorDropdownEnumSingle<EventSelectionType>>(67);
                        builder.AddComponentParameter(68, "LabelText", "Activity Selection");
                        builder.AddComponentParameter(69, "Items", ValidActivitySelection);
                        builder.AddComponentParameter(70, "SelectedItem", Calculator.ActivitySelection);
                        builder.AddComponentParameter(71, "SelectedItemChanged",
                            EventCallback.Factory.Create<EventSelectionType>(this, value => Calculator.ActivitySelection = value));
                        builder.CloseComponent();
                    }
                }
            }

            // Closes the outer grid div opened at the top.
            builder.CloseElement();

            // Duration unit
            if (IsTimeSpanColumn && ValidTimeDuration != null)
            {
                // Shown for TimeSpan value columns. This depends only on IsTimeSpanColumn, not on
                // ShowActivityControl.
                builder.OpenComponent<ValdetorDropdownEnumSingle<TimeSpanDurationTypeEnum>>(72);
                builder.AddComponentParameter(73, "LabelText", "Duration Unit");
                builder.AddComponentParameter(74, "Items", ValidTimeDuration);
                builder.AddComponentParameter(75, "SelectedItem", Calculator.TimespanAggregateDurationType);
                builder.AddComponentParameter(76, "SelectedItemChanged",
                    EventCallback.Factory.Create<TimeSpanDurationTypeEnum>(this, value => Calculator.TimespanAggregateDurationType = value));
                builder.CloseComponent();
            }

            // Is increase good
            builder.OpenComponent<ValdetorSimpleInputCheckbox>(77);
            // The checkbox is always shown and writes IsIncreaseGood directly.
            builder.AddComponentParameter(78, "LabelText", "Is Increase Good");
            builder.AddComponentParameter(79, "Value", Calculator.IsIncreaseGood);
            builder.AddComponentParameter(80, "ValueChanged",
                EventCallback.Factory.Create<bool>(this, value => Calculator.IsIncreaseGood = value));
            builder.CloseComponent();
        }
    }
}
