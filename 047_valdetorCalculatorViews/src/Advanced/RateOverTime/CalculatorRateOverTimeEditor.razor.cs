/*
 * Blazor editor that builds a rate-over-time calculator from the user's choices. Initialization
 * creates a fresh calculator and validator and loads the option lists from the calculator's static
 * helpers. In edit mode it copies the existing block's settings through the same change handlers
 * the dropdowns use, so the visibility flags are recomputed. BuildRenderTree shows controls only
 * for lists that are loaded and sections those flags enable, and writes each choice straight into
 * Calculator. The attribute filter is edited on a separate CurrentFilter copy that validation
 * writes back into Calculator.AttributeFilter before reporting to the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculators.Advanced;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Studio.Blazor.FilterAndCalculatorComponents.ActivitySelection;
using valdetor.Studio.Blazor.FilterAndCalculatorComponents.FilterAttribute;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;

namespace valdetor.CalculatorViews.Advanced.RateOverTime
{
    public class CalculatorRateOverTimeEditor : ValdetorCalculatorEditorBase
    {
        #region Fields

        /// <summary>
        /// The object being edited and returned by GetCalculator; SetDefaultValues replaces it,
        /// discarding any earlier edits.
        /// </summary>
        CalculatorRateOverTime Calculator { get; set; }

        CalculatorRateOverTimeValidator Validator { get; set; }

        /// <summary>
        /// Option lists stay null until SetDefaultValues fills them, and BuildRenderTree skips any
        /// dropdown whose list is still null.
        /// </summary>
        List<SuperColumn> ValidDateAttributes { get; set; }
        List<EventSelectionType> ValidActivitySelectionTypes { get; set; }
        List<DatePeriodEnum> ValidOverTimePeriods { get; set; }
        List<EnumAggregateFunction> ValidAggregateFunctions { get; set; }
        List<SuperColumn> ValidValueColumns { get; set; }

        /// <summary>
        /// Set only by HandleOnDateAttributeChanged: true when the chosen date attribute is an
        /// event column of the case view's log.
        /// </summary>
        bool ShowActivityAttributes { get; set; }
        /// <summary>
        /// Set only by HandleOnAggregateFunctionChanged: false for Count, which needs no value
        /// column.
        /// </summary>
        bool ShowValueColumns { get; set; }
        
        /// <summary>
        /// Filled by the reference capture in BuildRenderTree, so it stays null until the filter
        /// component has rendered.
        /// </summary>
        ValdetorFilterAttribute ValdetorFilterAttribute { get; set; }
        /// <summary>
        /// Working copy of the filter handed to the child component; Calculator.AttributeFilter is
        /// updated from it only in ValidateInputSettings.
        /// </summary>
        FilterAttribute CurrentFilter { get; set; }

        #endregion

        /// <summary>
        /// Failures are passed to RaiseException instead of propagating out of the Blazor lifecycle
        /// call.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                this.SetDefaultValues(this.EditorWrapper.CaseView);
            }
            catch (Exception exception)
            {
                base.RaiseException(exception);
            }
        }

        /// <summary>
        /// Completes at once without setting any title.
        /// </summary>
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            try
            {
                // A new calculator is created in both modes; in edit mode the stored values are
                // copied onto it below.
                Calculator = new CalculatorRateOverTime();
                Validator = new CalculatorRateOverTimeValidator();

                SetValidDateAttributes(caseView);
                SetValidActivitySelectionTypes();
                SetValidOverTimePeriods();
                SetValidAggregateFunctions();
                SetValidValueColumnNames(caseView);

                // The order of steps matters: HandleOnDateAttributeChanged clears DateActivityName
                // and resets ActivitySelectionType to First, and HandleOnAggregateFunctionChanged
                // nulls ValueColumnName, so each stored value is assigned only after its handler
                // has run.
                if (EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
                {
                    var existingCalculator = (EditorWrapper.ExistingBlock as CalculatorBlock).Calculator as CalculatorRateOverTime;
                    HandleOnDateAttributeChanged(existingCalculator.DateAttributeName);
                    Calculator.DateActivityName = existingCalculator.DateActivityName;
                    Calculator.ActivitySelectionType = existingCalculator.ActivitySelectionType;
                    HandleOnAggregateFunctionChanged(existingCalculator.Function);
                    Calculator.ValueColumnName = existingCalculator.ValueColumnName;
                    Calculator.OverTimePeriod = existingCalculator.OverTimePeriod;
                    // Copies the stored filter field by field into the new calculator's
                    // AttributeFilter rather than assigning the stored object.
                    SetFilterAttributes(existingCalculator.AttributeFilter);
                }
                // Runs in both modes after the restore above, so in edit mode CurrentFilter starts
                // from the restored filter values.
                InitializeCurrentFilter();

            }
            catch (Exception exception)
            {
                base.RaiseException(exception);
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // A new list on each call keeps messages from earlier validations from piling up.
                this.ValidationErrorMessages = new List<string>();

                var validationResult = Validator.Validate(Calculator);

                if (!validationResult.IsValid)
                {
                    this.ValidationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));
                }

                // A rule the validator class does not hold: an event column used as the date
                // attribute needs an activity name. With no case view the check is skipped.
                if (this.EditorWrapper.CaseView != null && this.EditorWrapper.CaseView.Log.IsEventColumn(Calculator.DateAttributeName) && string.IsNullOrEmpty(Calculator.DateActivityName))
                {
                    ValidationErrorMessages.Add("Date activity name should be defined");
                }

                // ValdetorFilterAttribute is filled by the reference capture in BuildRenderTree, so
                // validation assumes the filter component has rendered at least once.
                var filterAttributeValidationResult = ValdetorFilterAttribute.ValidateInputSettings();

                // Messages from the filter component are appended after the calculator's own
                // messages.
                var filterAttributeValidationMessages = filterAttributeValidationResult.Result;
                if (filterAttributeValidationMessages.Any())
                {
                    ValidationErrorMessages.AddRange(filterAttributeValidationMessages);
                }

                // Writes the edited filter into the calculator whether or not validation passed,
                // so GetCalculator returns the latest filter values.
                SetFilterAttributes(CurrentFilter);

                // The parent is told the settings are valid only when no message was collected
                // from any of the three sources.
                this.NotifyParent(!this.ValidationErrorMessages.Any());
            }
            catch (Exception exception)
            {
                base.RaiseException(exception);
            }
        }

        protected override object GetCalculator()
        {
            return this.Calculator;
        }

        /// <summary>
        /// Builds the label/value summary shown for a block. Only the date attribute, aggregate
        /// function and, when a filter exists, its column, compare method and compare value are
        /// listed. Any other block or calculator type, or a caught exception, yields an empty
        /// dictionary.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            try
            {
                if (block is CalculatorBlock calculatorBlock && calculatorBlock.Calculator is CalculatorRateOverTime calculator)
                {
                    // Enum.GetName returns null for a value that is not a defined member, so an
                    // empty string is shown in its place.
                    var dictionary = new Dictionary<string, object>
                    {
                        { "Date Attribute", GetAttributeDisplayName(calculator.DateAttributeName,  block) },
                        { "Aggregate Function", Enum.GetName(calculator.Function) ?? "" },
                    };

                    if (calculator.AttributeFilter != null)
                    {
                        dictionary.Add("Filter Attribute", GetAttributeDisplayName(calculator.AttributeFilter.ColumnName, block));
                        dictionary.Add("Compare Method", Enum.GetName(calculator.AttributeFilter.CompareMethod) ?? "");
                        dictionary.Add("Compare Value", calculator.AttributeFilter.CompareValue);
                    }

                    return dictionary;
                }
            }
            catch (Exception exception)
            {
                base.RaiseException(exception);
            }

            return new Dictionary<string, object>();
        }

        #region Rendering

        /// <summary>
        /// Sequence numbers are fixed constants so the renderer can match each component across
        /// renders even though some blocks are skipped by the conditions.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Calculator != null)
            {
                if (ValidDateAttributes != null)
                {
                    builder.OpenComponent<ValdetorDropdownAttributesSingle>(0);
                    builder.AddComponentParameter(1, "LabelText", "Date Attribute");
                    builder.AddComponentParameter(2, "Items", ValidDateAttributes.ToList());
                    // The date dropdown gets two callbacks: OnSelectedItemNameChanged runs the
                    // handler that recomputes the activity section and resets its fields, and
                    // SelectedItemNameChanged stores the chosen name.
                    builder.AddComponentParameter(3, "OnSelectedItemNameChanged", EventCallback.Factory.Create<string>(this, HandleOnDateAttributeChanged));
                    builder.AddComponentParameter(4, "SelectedItemName", Calculator.DateAttributeName);
                    builder.AddComponentParameter(5, "SelectedItemNameChanged", EventCallback.Factory.Create<string>(this, value => { Calculator.DateAttributeName = value; }));
                    builder.CloseComponent();
                }

                // The activity selector and selection-type dropdown appear only while the chosen
                // date attribute is an event column.
                if (ShowActivityAttributes)
                {
                    builder.OpenComponent<ActivitySelector>(6);
                    builder.AddComponentParameter(7, "CaseView", EditorWrapper.CaseView);
                    builder.AddComponentParameter(8, "SelectedActivity", Calculator.DateActivityName);
                    builder.AddComponentParameter(9, "SelectedActivityChanged", EventCallback.Factory.Create<string>(this, activity => { Calculator.DateActivityName = activity; }));
                    builder.CloseComponent();

                    if (ValidActivitySelectionTypes != null)
                    {
                        builder.OpenComponent<ValdetorDropdownEnumSingle<EventSelectionType>>(10);
                        builder.AddComponentParameter(11, "LabelText", "Activity Selection Type");
                        builder.AddComponentParameter(12, "Items", ValidActivitySelectionTypes.ToList());
                        builder.AddComponentParameter(13, "SelectedItem", Calculator.ActivitySelectionType);
                        builder.AddComponentParameter(14, "SelectedItemChanged", EventCallback.Factory.Create<EventSelectionType>(this, value => { Calculator.ActivitySelectionType = value; }));
                        builder.CloseComponent();
                    }
                }

                if (ValidOverTimePeriods != null)
                {
                    builder.OpenComponent<ValdetorDropdownEnumSingle<DatePeriodEnum>>(15);
                    builder.AddComponentParameter(16, "LabelText", "Over Time Period");
                    builder.AddComponentParameter(17, "Items", ValidOverTimePeriods.ToList());
                    builder.AddComponentParameter(18, "SelectedItem", Calculator.OverTimePeriod);
                    builder.AddComponentParameter(19, "SelectedItemChanged", EventCallback.Factory.Create<DatePeriodEnum>(this, value => { Calculator.OverTimePeriod = value; }));
                    builder.CloseComponent();
                }

                if (ValidAggregateFunctions != null)
                {
                    builder.OpenComponent<ValdetorDropdownEnumSingle<EnumAggregateFunction>>(20);
                    builder.AddComponentParameter(21, "LabelText", "Aggregate Function");
                    builder.AddComponentParameter(22, "Items", ValidAggregateFunctions.ToList());
                    // As with the date dropdown, OnSelectedItemChanged runs the handler that
                    // toggles the value column and clears it, while SelectedItemChanged only
                    // stores the function.
                    builder.AddComponentParameter(23, "OnSelectedItemChanged", EventCallback.Factory.Create<EnumAggregateFunction>(this, HandleOnAggregateFunctionChanged));
                    builder.AddComponentParameter(24, "SelectedItem", Calculator.Function);
                    builder.AddComponentParameter(25, "SelectedItemChanged", EventCallback.Factory.Create<EnumAggregateFunction>(this, value => { Calculator.Function = value; }));
                    builder.CloseComponent();
                }

                // The value attribute dropdown is hidden for Count, matching the validator, which
                // requires ValueColumnName only for other functions.
                if (ShowValueColumns && ValidValueColumns != null)
                {
                    builder.OpenComponent<ValdetorDropdownAttributesSingle>(26);
                    builder.AddComponentParameter(27, "LabelText", "Value Attribute");
                    builder.AddComponentParameter(28, "Items", ValidValueColumns.ToList());
                    builder.AddComponentParameter(29, "SelectedItemName", Calculator.ValueColumnName);
                    builder.AddComponentParameter(30, "SelectedItemNameChanged", EventCallback.Factory.Create<string>(this, value => { Calculator.ValueColumnName = value; }));
                    builder.CloseComponent();
                }

                // CurrentFilter is set by InitializeCurrentFilter, so this is null only if
                // SetDefaultValues failed before reaching it.
                if (CurrentFilter != null)
                {
                    builder.OpenComponent<ValdetorFilterAttribute>(31);
                    builder.AddComponentParameter(32, "CaseView", EditorWrapper.CaseView);
                    builder.AddComponentParameter(33, "SettingsViewState", EditorWrapper.SettingsViewState);
                    builder.AddComponentParameter(34, "Filter", CurrentFilter);
                    // Filter edits replace CurrentFilter only; Calculator sees them when
                    // ValidateInputSettings copies them across.
                    builder.AddComponentParameter(35, "FilterChanged", EventCallback.Factory.Create<FilterAttribute>(this, value => { CurrentFilter = value; }));
                    // Keeps a handle on the rendered filter component so ValidateInputSettings can
                    // ask it for its own messages.
                    builder.AddComponentReferenceCapture(36, reference => { ValdetorFilterAttribute = (ValdetorFilterAttribute)reference; });
                    builder.CloseComponent();
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Copies all seven filter fields from the given filter onto the calculator's existing
        /// AttributeFilter instance, which stays the same object.
        /// </summary>
        private void SetFilterAttributes(FilterAttribute currentFilter)
        {
            Calculator.AttributeFilter.ColumnName = currentFilter.ColumnName;
            Calculator.AttributeFilter.CompareArray = currentFilter.CompareArray;
            Calculator.AttributeFilter.CompareArrayType = currentFilter.CompareArrayType;
            Calculator.AttributeFilter.CompareMethod = currentFilter.CompareMethod;
            Calculator.AttributeFilter.CompareValue = currentFilter.CompareValue;
            Calculator.AttributeFilter.RemoveFilter = currentFilter.RemoveFilter;
            Calculator.AttributeFilter.TimeSpanUnits = currentFilter.TimeSpanUnits;
        }

        /// <summary>
        /// Builds a separate FilterAttribute from the calculator's filter, so the child component
        /// works on its own object rather than on Calculator.AttributeFilter.
        /// </summary>
        private void InitializeCurrentFilter()
        {
            CurrentFilter = new FilterAttribute();
            CurrentFilter.ColumnName = Calculator.AttributeFilter.ColumnName;
            CurrentFilter.CompareArray = Calculator.AttributeFilter.CompareArray;
            CurrentFilter.CompareArrayType = Calculator.AttributeFilter.CompareArrayType;
            CurrentFilter.CompareMethod = Calculator.AttributeFilter.CompareMethod;
            CurrentFilter.CompareValue = Calculator.AttributeFilter.CompareValue;
            CurrentFilter.RemoveFilter = Calculator.AttributeFilter.RemoveFilter;
            CurrentFilter.TimeSpanUnits = Calculator.AttributeFilter.TimeSpanUnits;
        }

        private void SetValidDateAttributes(SuperCaseView caseView)
        {
            ValidDateAttributes = CalculatorRateOverTime
                .GetValidDateSuperColumns(caseView)
                .ToList<SuperColumn>();
        }
        
        private void SetValidActivitySelectionTypes()
        {
            ValidActivitySelectionTypes = CalculatorRateOverTime
                .GetValidActivitySelectionTypes()
                .ToList<EventSelectionType>();
        }

        private void SetValidOverTimePeriods()
        {
            // All DatePeriodEnum values are offered, while the other lists come from the
            // calculator's own helpers.
            ValidOverTimePeriods = Enum.GetValues<DatePeriodEnum>().ToList();
        }

        private void SetValidAggregateFunctions()
        {
            ValidAggregateFunctions = CalculatorRateOverTime
                .GetValidEnumSummaryFunctions()
                .ToList<EnumAggregateFunction>();
        }

        private void SetValidValueColumnNames(SuperCaseView caseView)
        {
            ValidValueColumns = CalculatorRateOverTime
                .GetValidValueSuperColumns(caseView)
                .ToList<SuperColumn>();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Picking an event column shows the activity controls, while a non-event column or a null
        /// name hides them. Either way DateActivityName is cleared and ActivitySelectionType reset
        /// to First, even when the same attribute is picked again, so no activity chosen for an
        /// earlier attribute carries over.
        /// </summary>
        private void HandleOnDateAttributeChanged(string args)
        {
            Calculator.DateAttributeName = args;
            if (
                EditorWrapper.CaseView != null &&
                Calculator.DateAttributeName != null &&
                EditorWrapper.CaseView.Log.IsEventColumn(Calculator.DateAttributeName))
            {
                ShowActivityAttributes = true;
            }
            else
            {
                ShowActivityAttributes = false;
            }
            Calculator.DateActivityName = null;
            Calculator.ActivitySelectionType = EventSelectionType.First;
        }

        /// <summary>
        /// Switching to Count hides the value dropdown and switching from Count to any other
        /// function shows it. ValueColumnName is cleared in both cases, so a column must be chosen
        /// again before validation passes.
        /// </summary>
        private void HandleOnAggregateFunctionChanged(EnumAggregateFunction result)
        {
            Calculator.Function = result;
            ShowValueColumns = Calculator.Function != EnumAggregateFunction.Count;
            Calculator.ValueColumnName = null;
        }


        #endregion
    }
}
