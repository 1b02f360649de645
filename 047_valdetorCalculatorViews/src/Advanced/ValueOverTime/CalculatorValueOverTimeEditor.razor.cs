/*
 * Sets up the editor for a value-over-time calculator and keeps a working calculator in sync with
 * the user's choices. On initialization it creates a new calculator and validator, then fills the
 * option lists from the case view. In add mode it applies defaults; in edit mode it copies the
 * settings of the existing block's calculator. The event handlers write single fields and
 * recompute the visibility flags, and choosing a new date attribute or summary function also
 * clears the fields that depend on it. ValidateInputSettings merges the validator's errors with an
 * extra date-activity rule and reports the result to the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Blazor.SimpleComponents.Dropdown;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Engine.FilterAndCalculator.Calculator.Advanced;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;

namespace valdetor.CalculatorViews.Advanced.ValueOverTime
{
    public partial class CalculatorValueOverTimeEditor : ValdetorCalculatorEditorBase
    {
        /// <summary>
        /// Working copy edited by the handlers and returned by GetCalculator. In edit mode it is a
        /// new instance filled field by field from the existing calculator, so the existing block
        /// is not modified while editing.
        /// </summary>
        private CalculatorValueOverTime Calculator { get; set; }
        private CalculatorValueOverTimeValidator Validator { get; set; }
        public List<EventSelectionType> ValidActivitySelectionTypes { get; private set; }
        public List<string> ValidActivityNames { get; private set; }
        public List<SuperColumn> ValidDateAttributeNames { get; private set; }
        public List<EnumAggregateFunction> ValidSummaryFunctions { get; private set; }
        public List<SuperColumn> ValidValueColumns { get; private set; }
        public List<DatePeriodEnum> ValidOverTimePeriod { get; private set; }
        public List<TimeSpanDurationTypeEnum> ValidTimeSpanDurationTypes { get; private set; }

        /// <summary>
        /// Recomputed by the Toggle methods. ShowActivityAttributes and ShowTimeSpanDurationType
        /// keep their previous value when their Toggle method's precondition fails.
        /// </summary>
        private bool ShowActivityAttributes { get; set; }
        private bool ShowValueColumns { get; set; }
        public bool ShowTimeSpanDurationType { get; private set; }

        /// <summary>
        /// Calculator must exist before SetDefaultValues runs, because that method writes straight
        /// into it.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                Calculator = new CalculatorValueOverTime();
                Validator = new CalculatorValueOverTimeValidator();
                SetDefaultValues(EditorWrapper.CaseView);
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }
        /// <summary>
        /// Returns a completed task and changes nothing, so awaiting it after a filter change has
        /// no effect on the title.
        /// </summary>
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            try
            {
                ValidActivitySelectionTypes = CalculatorValueOverTime.GetValidActivitySelectionTypes().ToList();
                // Activity names are sorted alphabetically, while every other list keeps the order
                // its source returns.
                ValidActivityNames = CalculatorValueOverTime.GetValidActivities(caseView)
                    .OrderBy(a => a)
                    .ToList();
                ValidDateAttributeNames = CalculatorValueOverTime.GetValidDateAttributeSuperColumns(caseView).ToList();
                ValidSummaryFunctions = CalculatorValueOverTime.GetValidEnumSummaryFunctions().ToList();
                ValidValueColumns = CalculatorValueOverTime.GetValidValueSuperColumns(caseView).ToList();
                // Offers every DatePeriodEnum value as a period, with no filtering against the
                // case view.
                ValidOverTimePeriod = Enum.GetValues(typeof(DatePeriodEnum)).Cast<DatePeriodEnum>().ToList();
                ValidTimeSpanDurationTypes = SetValidTimeSpanDurationTypes();

                // Both modes start from an empty filter list and Count. Edit mode then overwrites
                // Function and may load filters into this list.
                Calculator.FilterList = new SuperFilterList();
                Calculator.Function = EnumAggregateFunction.Count;

                switch (EditorWrapper.SettingsViewState)
                {
                    case ESettingsViewState.Add:
                        // Add mode sets only the period limit; all other fields keep
                        // CalculatorValueOverTime's own defaults.
                        Calculator.MaxTimePeriods = 12;
                        break;
                    case ESettingsViewState.Edit:
                        // If the block is not a CalculatorBlock or holds another calculator type,
                        // this is null and the next line throws. The catch below passes that
                        // exception to RaiseException.
                        var existingCalculator =
                            (EditorWrapper.ExistingBlock as valdetor.Engine.Blocks.CalculatorBlock).Calculator as
                            CalculatorValueOverTime;
                        Calculator.ActivitySelectionType = existingCalculator.ActivitySelectionType;
                        Calculator.DateActivityName = existingCalculator.DateActivityName;
                        Calculator.DateAttributeName = existingCalculator.DateAttributeName;
                        Calculator.Function = existingCalculator.Function;
                        Calculator.OverTimePeriod = existingCalculator.OverTimePeriod;
                        Calculator.TimespanAggregateDurationType = existingCalculator.TimespanAggregateDurationType;
                        Calculator.ValueColumnName = existingCalculator.ValueColumnName;
                        Calculator.MaxTimePeriods = existingCalculator.MaxTimePeriods;

                        // Filters are copied through their text form into the fresh list from
                        // above, so the working calculator never shares a SuperFilterList object
                        // with the existing one. An empty or null string leaves the list empty.
                        var filterString = existingCalculator?.FilterList?.SaveSettingsToString();

                        if (!string.IsNullOrEmpty(filterString))
                        {
                            Calculator.FilterList.LoadSettingsFromText(filterString);
                        }

                        break;
                }

                // Runs after the fields are filled so the flags match the loaded or default
                // values.
                ToggleActivityAttributeVisible();
                ToggleValueColumnVisibility();
                ToggleTimespanAggregateDurationTypeVisible();
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        private async Task HandleOnFilterListChanged(SuperFilterList filterList)
        {
            try
            {
                // Copies the incoming filters by text round-trip into the calculator's own list
                // instead of keeping the passed object.
                Calculator.FilterList.LoadSettingsFromText(filterList.SaveSettingsToString());
                await AutoGenerateTitle();
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        private List<TimeSpanDurationTypeEnum> SetValidTimeSpanDurationTypes()
        {
            return new List<TimeSpanDurationTypeEnum>()
            {
                TimeSpanDurationTypeEnum.Days,
                TimeSpanDurationTypeEnum.Hours,
                TimeSpanDurationTypeEnum.Minutes,
                TimeSpanDurationTypeEnum.None,
                TimeSpanDurationTypeEnum.Seconds
            };
        }

        private void ToggleActivityAttributeVisible()
        {
            // Without a case view or a chosen date attribute the flag is left as it was.
            if (EditorWrapper.CaseView != null && Calculator.DateAttributeName != null)
            {
                ShowActivityAttributes = EditorWrapper.CaseView.Log.IsEventColumn(Calculator.DateAttributeName);
            }
        }

        private void ToggleValueColumnVisibility()
        {
            // Count needs no value column, so the column picker is shown for every other function.
            ShowValueColumns = !(Calculator.Function == EnumAggregateFunction.Count);
        }

        private void ToggleTimespanAggregateDurationTypeVisible()
        {
            // The flag only turns on when the selected value column holds DateTime data. With no
            // column selected it keeps its previous value.
            if (!string.IsNullOrEmpty(Calculator.ValueColumnName))
            {
                var column = EditorWrapper.CaseView.Log.GetColumn(Calculator.ValueColumnName);
                ShowTimeSpanDurationType = column.DataType == Engine.Model.TypeEnum.DateTime;
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // A new list on each run keeps errors from earlier validations from piling up.
                ValidationErrorMessages = new List<string>();
                var validatorResult = Validator.Validate(Calculator);

                if (!validatorResult.IsValid)
                {
                    var errors = validatorResult.Errors
                        .Select(failure => failure.ErrorMessage);

                    ValidationErrorMessages.AddRange(errors);
                }

                // Extra rule beyond the validator: if the date attribute is an event column, a
                // date activity is required. For example, an event column with an empty
                // DateActivityName adds this message even when the validator passed.
                if (EditorWrapper.CaseView != null && EditorWrapper.CaseView.Log.IsEventColumn(Calculator.DateAttributeName))
                {
                    if (string.IsNullOrEmpty(Calculator.DateActivityName))
                    {
                        ValidationErrorMessages.Add("Date activity name should be defined");
                    }
                }

                // The parent receives true only when no message was collected from either source.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        protected override object GetCalculator()
        {
            return Calculator;
        }

        /// <summary>
        /// Maps the block's calculator settings to display labels. Any other block or calculator
        /// type, or an exception, yields an empty dictionary.
        /// </summary>
        public override Dictionary<string, object> GetParameters(Engine.Blocks.BaseBlock block)
        {
            try
            {
                if (block is Engine.Blocks.CalculatorBlock calculatorBlock &&
                    calculatorBlock.Calculator is CalculatorValueOverTime calculator)
                {
                    return new Dictionary<string, object>()
                    {
                        {"Date Attribute", calculator.DateAttributeName},
                        {"Date Activity", calculator.DateActivityName},
                        {"Period", calculator.OverTimePeriod},
                        {"Activity Selection", calculator.ActivitySelectionType},
                        {"Function", calculator.Function},
                        {"Value Attribute", calculator.ValueColumnName},
                        {"Max Time Period", calculator.MaxTimePeriods}
                    };
                }
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
            return new Dictionary<string, object>();
        }

        #region Event Handlers

        /// <summary>
        /// The flag is recomputed for the new attribute before the activity fields are cleared.
        /// Resetting the name to empty and the selection to All means no earlier activity choice
        /// carries over.
        /// </summary>
        private void HandleOnDateAttributeChanged(string args)
        {
            Calculator.DateAttributeName = args;
            ToggleActivityAttributeVisible();
            Calculator.DateActivityName = string.Empty;
            Calculator.ActivitySelectionType = EventSelectionType.All;
        }
        /// <summary>
        /// Clearing the value column after a function change means a column chosen for one function
        /// is not kept for another.
        /// </summary>
        private void HandleOnSummaryFunctionChanged(EnumAggregateFunction result)
        {
            Calculator.Function = result;
            ToggleValueColumnVisibility();
            Calculator.ValueColumnName = string.Empty;
        }
        /// <summary>
        /// The duration type option depends on the new column's data type, so it is rechecked here.
        /// </summary>
        private void HandleOnValueColumnChanged(string args)
        {
            Calculator.ValueColumnName = args;
            ToggleTimespanAggregateDurationTypeVisible();
        }

        #endregion
    }
}
