/*
 * Builds and edits the settings of a CalculatorCasesByCategoryOverTime through a Blazor form whose
 * render tree is written by hand. On initialization it creates a fresh calculator and validator,
 * fills every option list from the case view, and then either seeds defaults (Add) or copies the
 * existing block's settings (Edit). Both paths go through the same change handlers that the
 * on-screen selectors call. Those handlers write into Calculator and set the flags that
 * BuildRenderTree reads to show or hide dependent rows. ValidateInputSettings gathers the
 * validator's messages plus a date-activity rule and reports the outcome through NotifyParent,
 * while GetParameters summarizes a saved block.
 */
using FluentValidation.Results;
using valdetor.BlockViews;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.FilterAndCalculator.Calculator.Advanced;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Studio.Blazor.NaturalLanguageComponents.Selector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Engine.Blocks;
using valdetor.Super.Components.Status;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.CalculatorViews.Advanced.CasesByCategoryOverTime
{
    /// <summary>
    /// Every edited setting lives in the private Calculator instance, and GetCalculator hands that
    /// same object to the base class.
    /// </summary>
    public class CalculatorCasesByCategoryOverTimeEditor : ValdetorCalculatorEditorBase
    {

        /// <summary>
        /// Does no setup of its own; all initialization happens in OnInitialized, once
        /// EditorWrapper is available to read.
        /// </summary>
        public CalculatorCasesByCategoryOverTimeEditor()
        {
        }

        /// <summary>
        /// Working calculator for this editor; in Edit mode its values are copied from the existing
        /// block's calculator rather than that object being edited in place.
        /// </summary>
        private CalculatorCasesByCategoryOverTime Calculator { get; set; }

        /// <summary>
        /// Date-activity options: a "(Blank)" entry with an empty string value first, then activity
        /// names sorted with the default string comparer, each used as both display text and value.
        /// </summary>
        private List<SelectorValue> ValidActivities { get; set; }

        /// <summary>
        /// Values are boxed EventSelectionType members; GetActivitySelectionTypeValue casts them
        /// back to that enum, so this list must hold nothing else.
        /// </summary>
        private List<SelectorValue> ValidActivitySelectionTypes { get; set; }

        /// <summary>
        /// Category options: "(Blank)" with an empty value first, then log columns whose Value is
        /// the column name and whose display text is the column's display name.
        /// </summary>
        private List<SelectorValue> ValidCategoryColumns { get; set; }

        /// <summary>
        /// Date-column options, built the same way as the category list, starting with "(Blank)"
        /// and an empty value.
        /// </summary>
        private List<SelectorValue> ValidDateAttributeNames { get; set; }

        /// <summary>
        /// Values are boxed EnumAggregateFunction members, cast back to that enum in
        /// GetEnumSummaryFunctionValue.
        /// </summary>
        private List<SelectorValue> ValidEnumSummaryFunctions { get; set; }

        /// <summary>
        /// Value-column options, with "(Blank)" first, then resolved log columns keyed by column
        /// name.
        /// </summary>
        private List<SelectorValue> ValidValueColumns { get; set; }

        /// <summary>
        /// Holds every DatePeriodEnum member, each boxed as its enum value.
        /// </summary>
        private List<SelectorValue> ValidOverTimePeriod { get; set; }

        /// <summary>
        /// True only when the chosen date column is non-empty and is an event column of the log;
        /// BuildRenderTree shows the activity and repeat-selection selectors only while it is set.
        /// </summary>
        private bool ActivityColumnSelected { get; set; }

        /// <summary>
        /// True when the summary function is CaseCount; it hides the "of &lt;value column&gt;"
        /// selector, because a case count needs no value column.
        /// </summary>
        private bool CaseCountSelected { get; set; }

        private CalculatorCasesByCategoryOverTimeValidator Validator { get; set; }

        /// <summary>
        /// True when the chosen value column's data type is TimeSpan; it gates the whole
        /// time-duration row in BuildRenderTree.
        /// </summary>
        private bool TimeSpanValueSelected { get; set; }

        /// <summary>
        /// Fixed unit list whose first entry, Second, is the unit Add mode picks by default.
        /// </summary>
        private List<SelectorValue> ValidTimeDuration { get; set; }

        /// <summary>
        /// Values are the strings bool.TrueString and bool.FalseString, so they match
        /// AutomaticDurationCalculation.ToString() and parse back with bool.TryParse.
        /// </summary>
        private List<SelectorValue> ValidTimeDurationCalculationMode { get; set; }

        /// <summary>
        /// Hides the Max Time Period input. It is set in Add mode, set in Edit mode when
        /// MaxTimePeriods ends at 0, and switched on or off by filter-list changes.
        /// </summary>
        public bool HideMaxTimePeriod { get; private set; }

        /// <summary>
        /// Stays false until the first render completes, so the very first render shows the loading
        /// indicator instead of the form.
        /// </summary>
        public bool Ready { get; private set; }

        /// <summary>
        /// The validator and calculator must exist before SetDefaultValues runs, because the change
        /// handlers it calls write straight into Calculator.
        /// </summary>
        protected override void OnInitialized()
        {
            Validator = new CalculatorCasesByCategoryOverTimeValidator();
            Calculator = new CalculatorCasesByCategoryOverTime();
            SetDefaultValues(EditorWrapper.CaseView);
        }

        /// <summary>
        /// Generates no title and finishes at once.
        /// </summary>
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// On the first render only, it sets Ready, yields for a millisecond, and then asks for a
        /// re-render through the dispatcher, so the loading view is replaced by the form. Later
        /// renders do nothing here.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    Ready = true;
                    await Task.Delay(1);
                    await this.InvokeAsync(StateHasChanged);
                }
                catch (Exception ex)
                {
                    // Errors are passed to RaiseException instead of escaping the render cycle.
                    RaiseException(ex);
                }
            }
        }

        /// <summary>
        /// The option lists are built first, because the Add branch takes its defaults from their
        /// first entries and the Get...Value lookups read them during rendering. States other than
        /// Add and Edit get only the lists and an empty filter list.
        /// </summary>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            try
            {
                SetValidActivities(caseView);
                SetValidActivityEventSelectionType();
                SetValidCategoryColumns(caseView);
                SetValidDateAttributeNames(caseView);
                SetValidEnumSummaryFunctions();
                SetValidValueColumns(caseView);
                SetValidOverTimePeriod();
                SetValidTimeDurations();
                SetValidTimeDurationCalculationMode();

                // Always replaced with a new empty list, so Edit mode can load into it and the
                // render and validation code can read List.Count without a null check.
                Calculator.FilterList = new SuperFilterList();

                switch (EditorWrapper.SettingsViewState)
                {
                    // Add defaults: the category, date column and value column lists always start
                    // with "(Blank)", so their FirstOrDefault values are empty strings. For
                    // example, the date column becomes "", which makes ActivityColumnSelected
                    // false and resets the activity to "" and the selection type to First.
                    case (ESettingsViewState.Add):
                        HideMaxTimePeriod = true;
                        // The order of these calls matters: the date-column handler can clear the
                        // activity fields, and the summary-function handler can clear the value
                        // column, before the calls that follow set those fields again.
                        HandleOnCategoryColumnChanged(new SelectorValue()
                        {
                            Value = ValidCategoryColumns?.FirstOrDefault()?.Value?.ToString(),
                        });
                        // PeriodMonth is passed as an enum value; the handler turns it into the
                        // string "PeriodMonth" and parses it back.
                        HandleOnOverTimePeriodChanged(new SelectorValue()
                        {
                            Value = DatePeriodEnum.PeriodMonth,
                        });
                        HandleOnDateAttributeNameChanged(new SelectorValue()
                        {
                            Value = ValidDateAttributeNames?.FirstOrDefault()?.Value?.ToString(),
                        });
                        HandleOnActivityChanged(new SelectorValue()
                        {
                            Value = ValidActivities?.FirstOrDefault()?.Value?.ToString(),
                        });
                        // The enum lists hold enum values, so ToString gives the member name and
                        // Enum.TryParse recovers it. If the list is empty, the string is null,
                        // parsing fails and the handler is skipped.
                        if (Enum.TryParse(typeof(EventSelectionType), ValidActivitySelectionTypes?.FirstOrDefault()?.Value?.ToString(), out var eventSelectionType))
                            HandleOnActivitySelectionTypeChanged(new SelectorValue()
                            {
                                Value = (EventSelectionType)eventSelectionType,
                            });
                        // Picks the first summary function from the calculator's list. If that
                        // function is CaseCount, the handler also empties the value column.
                        if (Enum.TryParse(typeof(EnumAggregateFunction), ValidEnumSummaryFunctions?.FirstOrDefault()?.Value?.ToString(), out var summaryFunction))
                            HandleOnEnumSummaryFunctionChanged(new SelectorValue()
                            {
                                Value = (EnumAggregateFunction)summaryFunction,
                            });
                        // The first value-column entry is "(Blank)", so ValueColumnName becomes ""
                        // and TimeSpanValueSelected stays false.
                        HandleOnValueColumnsChanged(new SelectorValue()
                        {
                            Value = ValidValueColumns?.FirstOrDefault()?.Value?.ToString(),
                        });
                        // New calculators start with automatic duration calculation, so the unit
                        // selector stays hidden until the user switches to manual.
                        HandleOnTimeDurationCalculationModeChanged(new SelectorValue()
                        {
                            Value = bool.TrueString
                        });
                        // ValidTimeDuration begins with Second: "Second" parses, and the handler
                        // sets TimespanAggregateDurationType to Second.
                        if (Enum.TryParse(typeof(TimeSpanDurationTypeEnum), ValidTimeDuration?.FirstOrDefault()?.Value?.ToString(), out var timeDuration))
                            HandleOnTimeDurationChanged(new SelectorValue()
                            {
                                Value = (TimeSpanDurationTypeEnum)timeDuration,
                            });
                        // Add mode starts with at most 10 categories, ordered descending.
                        Calculator.MaxCategories = 10;
                        Calculator.CategoryOrdering = EnumOrdering.Descending;
                        break;

                    // set the value based on the user settings in the existing block
                    case (ESettingsViewState.Edit):
                        // The existing block is assumed to be a CalculatorBlock holding this
                        // calculator type; if it is not, the cast yields null and the exception
                        // that follows goes to RaiseException.
                        var calculator = (EditorWrapper.ExistingBlock as CalculatorBlock).Calculator as CalculatorCasesByCategoryOverTime;
                        HandleOnCategoryColumnChanged(new SelectorValue()
                        {
                            Value = calculator.CategoryColumnName,
                        });
                        HandleOnOverTimePeriodChanged(new SelectorValue()
                        {
                            Value = calculator.OverTimePeriod,
                        });
                        HandleOnDateAttributeNameChanged(new SelectorValue()
                        {
                            Value = calculator.DateAttributeName,
                        });
                        // The activity and selection type are applied after the date column, so
                        // the stored values overwrite anything the date-column handler cleared.
                        HandleOnActivityChanged(new SelectorValue()
                        {
                            Value = calculator.DateActivityName,
                        });
                        HandleOnActivitySelectionTypeChanged(new SelectorValue()
                        {
                            Value = calculator.ActivitySelectionType,
                        });
                        HandleOnEnumSummaryFunctionChanged(new SelectorValue()
                        {
                            Value = calculator.Function,
                        });
                        HandleOnValueColumnsChanged(new SelectorValue()
                        {
                            Value = calculator.ValueColumnName,
                        });
                        // AutomaticDurationCalculation.ToString() gives "True" or "False", which
                        // the handler parses with bool.TryParse.
                        HandleOnTimeDurationCalculationModeChanged(new SelectorValue()
                        {
                            Value = calculator.AutomaticDurationCalculation.ToString(),
                        });
                        HandleOnTimeDurationChanged(new SelectorValue()
                        {
                            Value = calculator.TimespanAggregateDurationType,
                        });
                        if (calculator.FilterList != null)
                        {
                            Calculator.FilterList.LoadSettingsFromText(calculator.FilterList.SaveSettingsToString());
                        }

                        // Any filter forces MaxTimePeriods to 0. For example, 2 filters with a
                        // stored value of 12 gives 0 and a hidden input; no filters with 12 keeps
                        // 12 and a visible input.
                        if (Calculator.FilterList.List.Count > 0)
                        {
                            Calculator.MaxTimePeriods = 0;
                        }
                        else
                        {
                            Calculator.MaxTimePeriods = calculator.MaxTimePeriods;
                        }
                        Calculator.MaxCategories = calculator.MaxCategories;
                        Calculator.CategoryOrdering = calculator.CategoryOrdering;

                        // A period limit of 0, whether forced by filters or stored that way, hides
                        // the Max Time Period input.
                        if (Calculator.MaxTimePeriods == 0)
                        {
                            HideMaxTimePeriod = true;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Starts a fresh message list on every call, so messages from an earlier run do not carry
        /// over. NotifyParent receives true only when no message was added.
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                ValidationErrorMessages = new List<string>();

                var results = Validator.Validate(Calculator);
                if (!results.IsValid)
                {
                    ValidationErrorMessages.AddRange(results.Errors.Select(failure => failure.ErrorMessage));
                }

                // An extra rule the validator does not cover: a date taken from an event column
                // needs an activity. For example, an event-column date with DateActivityName ""
                // adds this message and reports false. The rule is skipped when there is no case
                // view.
                if (EditorWrapper.CaseView != null && EditorWrapper.CaseView.Log.IsEventColumn(Calculator.DateAttributeName) && string.IsNullOrEmpty(Calculator.DateActivityName))
                {
                    ValidationErrorMessages.Add("Date activity name should be defined");
                }

                // Validation also changes the calculator: when filters are present, MaxTimePeriods
                // is reset to 0, matching the rule used in Edit mode.
                if (Calculator.FilterList.List.Count > 0)
                {
                    Calculator.MaxTimePeriods = 0;
                }

                this.NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Returns the live instance, so later edits in the form also change the object the caller
        /// holds.
        /// </summary>
        protected override object GetCalculator()
        {
            return Calculator;
        }

        /// <summary>
        /// Reads the block it is given, not this editor's Calculator. It returns null when the
        /// block is not a CalculatorBlock with this calculator type, or when an exception was
        /// raised. Enum and int values are stored unconverted.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            try
            {
                var calculator = (block as CalculatorBlock)?.Calculator as CalculatorCasesByCategoryOverTime;
                if (calculator != null)
                    return new Dictionary<string, object>
                    {
                        {"Category",calculator.CategoryColumnName },
                        {"Period",calculator.OverTimePeriod },
                        {"Date Attribute", calculator.DateAttributeName },
                        {"Date Activity", calculator.DateActivityName },
                        {"Activity Selection", calculator.ActivitySelectionType },
                        {"Max Time Period", calculator.MaxTimePeriods }
                    };
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }

            return null;
        }

        #region set default values
        private void SetValidActivities(SuperCaseView caseView)
        {
            // Activity names are not resolved through GetColumns, so every name returned by the
            // calculator appears, with the same text for display and value.
            var validActivities = CalculatorCasesByCategoryOverTime.GetValidActivities(caseView).OrderBy(v => v).ToArray();
            ValidActivities = new List<SelectorValue>()
            {
                new SelectorValue(){
                    DisplayValue = "(Blank)",
                    Value = string.Empty
                },
            };
            ValidActivities.AddRange(validActivities.Select( v =>
                        new SelectorValue()
                        {
                            DisplayValue = v,
                            Value = v,
                        }));
        }

        private void SetValidActivityEventSelectionType()
        {
            // No "(Blank)" entry here; the types keep the order the calculator returns, and
            // Enum.GetName supplies the display text.
            var activitySelectionTypes = CalculatorCasesByCategoryOverTime.GetValidActivitySelectionTypes();
            ValidActivitySelectionTypes = activitySelectionTypes
                .Select(v =>
                     new SelectorValue()
                     {
                         DisplayValue = Enum.GetName(typeof(EventSelectionType), v),
                         Value = v,
                     })
                .ToList();
        }

        private void SetValidCategoryColumns(SuperCaseView caseView)
        {
            // Sorted by column name, not display name; GetColumns then drops any name the log does
            // not know, and returns nothing when there is no log, which leaves only "(Blank)".
            var columns = CalculatorCasesByCategoryOverTime.GetValidCategoryColumns(caseView)
                .OrderBy(v => v)
                .ToArray();
            ValidCategoryColumns = new List<SelectorValue>()
            {
                new SelectorValue(){
                    DisplayValue = "(Blank)",
                    Value = string.Empty
                },
            };
            var superColumns = GetColumns(columns, caseView?.Log);
            ValidCategoryColumns.AddRange(superColumns.Select(v =>
                         new SelectorValue()
                         {
                             DisplayValue = v.DisplayName,
                             Value = v.ColumnName,
                         }));
        }

        private void SetValidDateAttributeNames(SuperCaseView caseView)
        {
            // The date list is built like the category list: sorted names, resolved to log
            // columns, with unknown names dropped.
            var dates = CalculatorCasesByCategoryOverTime.GetValidDateAttributeNames(caseView)
                .OrderBy(v => v)
                .ToArray();
            var columns = GetColumns(dates, caseView?.Log);
            ValidDateAttributeNames = new List<SelectorValue>()
            {
                new SelectorValue(){
                    DisplayValue = "(Blank)",
                    Value = string.Empty
                },
            };
            ValidDateAttributeNames.AddRange(columns.Select(v =>
                         new SelectorValue()
                         {
                             DisplayValue = v.DisplayName,
                             Value = v.ColumnName,
                         }));
        }

        private void SetValidEnumSummaryFunctions()
        {
            // Every function returned by the calculator is offered, with no blank choice, so Add
            // mode always has a function to pick first.
            var ValidSummaryFunctions = CalculatorCasesByCategoryOverTime.GetValidEnumSummaryFunctions();
            ValidEnumSummaryFunctions = ValidSummaryFunctions
                .Select(v => new SelectorValue
                {
                    DisplayValue = Enum.GetName(typeof(EnumAggregateFunction), v),
                    Value = v,
                }).ToList();
        }

        private void SetValidValueColumns(SuperCaseView caseView)
        {
            // Value columns follow the same pattern: sorted names, resolved to log columns, with
            // "(Blank)" placed first.
            var columns = CalculatorCasesByCategoryOverTime.GetValidValueColumns(caseView)
                .OrderBy(v => v)
                .ToArray();
            var superColumns = GetColumns(columns, caseView?.Log);
            ValidValueColumns = new List<SelectorValue>()
            {
                new SelectorValue(){
                    DisplayValue = "(Blank)",
                    Value = string.Empty
                },
            };
            ValidValueColumns.AddRange(superColumns.Select(v =>
                         new SelectorValue()
                         {
                             DisplayValue = v.DisplayName,
                             Value = v.ColumnName,
                         }));
        }

        private void SetValidOverTimePeriod()
        {
            // Enum.GetValues returns the members ordered by their underlying value, and that order
            // is the order the period selector shows.
            var enumList = Enum.GetValues(typeof(DatePeriodEnum));
            List<SelectorValue> selectorValues = new List<SelectorValue>();
            foreach (DatePeriodEnum item in enumList)
            {
                selectorValues.Add(new SelectorValue
                {
                    DisplayValue = Enum.GetName(typeof(DatePeriodEnum), item),
                    Value = item
                });
            }

            ValidOverTimePeriod = selectorValues;
        }

        private void SetValidTimeDurationCalculationMode()
        {
            ValidTimeDurationCalculationMode = new List<SelectorValue>()
            {
                new(){DisplayValue = "automatically", Value = bool.TrueString},
                new(){DisplayValue = "manually", Value = bool.FalseString},
            };
        }

        private void SetValidTimeDurations()
        {
            ValidTimeDuration = new List<SelectorValue>()
            {
                new(){DisplayValue = TimeSpanDurationTypeEnum.Second.ToString(), Value = TimeSpanDurationTypeEnum.Second},
                new(){DisplayValue = TimeSpanDurationTypeEnum.Minute.ToString(), Value = TimeSpanDurationTypeEnum.Minute},
                new(){DisplayValue = TimeSpanDurationTypeEnum.Hour.ToString(), Value = TimeSpanDurationTypeEnum.Hour},
                new(){DisplayValue = TimeSpanDurationTypeEnum.Day.ToString(), Value = TimeSpanDurationTypeEnum.Day},
                new(){DisplayValue = TimeSpanDurationTypeEnum.Month.ToString(), Value = TimeSpanDurationTypeEnum.Month},
                new(){DisplayValue = TimeSpanDurationTypeEnum.Year.ToString(), Value = TimeSpanDurationTypeEnum.Year},
                new(){DisplayValue = TimeSpanDurationTypeEnum.NotApplicable.ToString(), Value = TimeSpanDurationTypeEnum.NotApplicable},
            };
        }

        /// <summary>
        /// Returns an empty list when either the names or the log is null. It keeps the input order
        /// and skips any name for which GetColumn returns null.
        /// </summary>
        private List<SuperColumn> GetColumns(IEnumerable<string> columnNames, SuperLog log)
        {
            if (columnNames == null)
            {
                return new List<SuperColumn>();
            }
            if (log == null)
            {
                return new List<SuperColumn>();
            }
            var resultValues = new List<SuperColumn>();
            foreach (var name in columnNames)
            {
                var item = log.GetColumn(name);
                if (item != null) resultValues.Add(item);
            }
            return resultValues;
        }

        #endregion

        #region Select current values

        // For the value to show in UI according to the calculator value
        private SelectorValue GetCategoryColumnValue()
        {
            // Each lookup casts Value to the list's element type and returns null when nothing
            // matches, such as a null CategoryColumnName. In that case the selector receives no
            // current value.
            return ValidCategoryColumns.FirstOrDefault(c => ((string)c.Value).Equals(Calculator.CategoryColumnName));
        }

        private SelectorValue GetOverTimePeriodValue()
        {
            // The enum lookups compare with Equals on the unboxed enum, so a list holding another
            // type would throw InvalidCastException here.
            return ValidOverTimePeriod.FirstOrDefault(c => ((DatePeriodEnum)c.Value).Equals(Calculator.OverTimePeriod));
        }

        private SelectorValue GetDateAtrributeNameValue()
        {
            return ValidDateAttributeNames.FirstOrDefault(c => ((string)c.Value).Equals(Calculator.DateAttributeName));
        }

        private SelectorValue GetDateActivityNameValue()
        {
            return ValidActivities.FirstOrDefault(c => ((string)c.Value).Equals(Calculator.DateActivityName));
        }

        private SelectorValue GetActivitySelectionTypeValue()
        {
            return ValidActivitySelectionTypes.FirstOrDefault(c => ((EventSelectionType)c.Value).Equals(Calculator.ActivitySelectionType));
        }

        private SelectorValue GetEnumSummaryFunctionValue()
        {
            return ValidEnumSummaryFunctions.FirstOrDefault(c => ((EnumAggregateFunction)c.Value).Equals(Calculator.Function));
        }

        private SelectorValue GetValueColumnValue()
        {
            return ValidValueColumns.FirstOrDefault(c => ((string)c.Value).Equals(Calculator.ValueColumnName));
        }

        private SelectorValue GetTimeDurationCalculationModeValue()
        {
            // Compares the strings "True" and "False" against the calculator flag rendered as
            // text.
            return ValidTimeDurationCalculationMode.FirstOrDefault(c => ((string)c.Value).Equals(Calculator.AutomaticDurationCalculation.ToString()));
        }

        private SelectorValue GetTimeDurationValue()
        {
            return ValidTimeDuration.FirstOrDefault(c => ((TimeSpanDurationTypeEnum)c.Value).Equals(Calculator.TimespanAggregateDurationType));
        }

        #endregion

        #region selector changed handlers
        /// <summary>
        /// A null selection is ignored; any other value is stored as a string, and "(Blank)" stores
        /// an empty string.
        /// </summary>
        private void HandleOnCategoryColumnChanged(SelectorValue selected)
        {
            try
            {
                if (selected != null)
                {
                    Calculator.CategoryColumnName = selected.Value?.ToString();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// The value is turned into text and parsed again. An enum value such as PeriodMonth
        /// round-trips through "PeriodMonth", while text that does not parse leaves the period
        /// unchanged.
        /// </summary>
        private void HandleOnOverTimePeriodChanged(SelectorValue selected)
        {
            try
            {
                if (selected != null)
                {
                    if (Enum.TryParse(typeof(DatePeriodEnum), selected.Value?.ToString(), out var result))
                    {
                        Calculator.OverTimePeriod = (DatePeriodEnum)result;
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void HandleOnDateAttributeNameChanged(SelectorValue selected)
        {
            try
            {
                if (selected != null)
                {
                    Calculator.DateAttributeName = selected.Value?.ToString();
                    // The log lookup runs only when the name is non-empty, which spares empty
                    // selections from calling IsEventColumn.
                    ActivityColumnSelected =
                        !string.IsNullOrEmpty(Calculator.DateAttributeName)
                        && EditorWrapper.CaseView.Log.IsEventColumn(Calculator.DateAttributeName);

                    // if the selected column isn't an activity column, clear activity related data
                    if (!ActivityColumnSelected)
                    {
                        // For a non-event date column, the activity is reset to empty and the
                        // repeat rule to First, so no hidden activity settings are kept.
                        HandleOnActivityChanged(new SelectorValue { Value = string.Empty });
                        HandleOnActivitySelectionTypeChanged(new SelectorValue { Value = EventSelectionType.First });
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void HandleOnActivityChanged(SelectorValue selected)
        {
            try
            {
                if (selected != null)
                {
                    // An empty string means no date activity; ValidateInputSettings reports this
                    // only when the date column is an event column.
                    Calculator.DateActivityName = selected.Value?.ToString();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void HandleOnActivitySelectionTypeChanged(SelectorValue selected)
        {
            try
            {
                if (selected != null)
                {
                    // Enum values and their name strings both parse; other input leaves the
                    // selection type as it was.
                    if (Enum.TryParse(typeof(EventSelectionType), selected.Value?.ToString(), out var result))
                    {
                        Calculator.ActivitySelectionType = (EventSelectionType)result;
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void HandleOnEnumSummaryFunctionChanged(SelectorValue selected)
        {
            try
            {
                if (selected != null)
                {
                    if (Enum.TryParse(typeof(EnumAggregateFunction), selected.Value?.ToString(), out var result))
                    {
                        Calculator.Function = (EnumAggregateFunction)result;
                        // The flag is recomputed on every successful parse, so moving away from
                        // CaseCount shows the value-column selector again.
                        CaseCountSelected = (Calculator.Function == EnumAggregateFunction.CaseCount);
                        if (CaseCountSelected)
                        {
                            // Set SelectedAttribute to empty value
                            HandleOnValueColumnsChanged(new SelectorValue { Value = string.Empty });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void HandleOnValueColumnsChanged(SelectorValue selected)
        {
            try
            {
                if (selected != null)
                {
                    Calculator.ValueColumnName = selected.Value?.ToString();
                    // The column's data type is read only when a name is set; a TimeSpan column
                    // turns on the duration-mode row.
                    TimeSpanValueSelected =
                        !string.IsNullOrEmpty(Calculator.ValueColumnName)
                        && EditorWrapper.CaseView.Log.GetColumn(Calculator.ValueColumnName).DataType == TypeEnum.TimeSpan;
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void HandleOnTimeDurationCalculationModeChanged(SelectorValue selected)
        {
            try
            {
                if (selected != null)
                {
                    // bool.TryParse accepts "True" and "False" without regard to case; any other
                    // text leaves the mode unchanged.
                    if (bool.TryParse(selected.Value?.ToString(), out var result))
                    {
                        Calculator.AutomaticDurationCalculation = result;
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void HandleOnTimeDurationChanged(SelectorValue selected)
        {
            try
            {
                if (selected != null)
                {
                    // Uses the generic TryParse overload, which has the same effect as the typed
                    // overloads in the other handlers.
                    if (Enum.TryParse(selected.Value?.ToString(), out TimeSpanDurationTypeEnum result))
                    {
                        Calculator.TimespanAggregateDurationType = result;
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void HandleOnFilterListChanged(SuperFilterList filterList)
        {
            try
            {
                // The input visibility follows the filter count: adding a first filter hides Max
                // Time Period, and removing the last one shows it again. MaxTimePeriods itself is
                // reset only in ValidateInputSettings.
                if (filterList.List.Count > 0)
                {
                    HideMaxTimePeriod = true;
                }
                else
                {
                    HideMaxTimePeriod = false;
                }
                // The filters are copied by text into the editor's own list instead of replacing
                // the reference, so the list object given to SuperFilter stays the same.
                Calculator.FilterList.LoadSettingsFromText(filterList.SaveSettingsToString());
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
        #endregion

        #region layout
        /// <summary>
        /// Sequence numbers are fixed literals for each branch, so Blazor's diff can match frames
        /// between renders even as rows appear and disappear.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Each selector sits in its own region keyed by the caller's sequence, which lets the
            // inner sequence numbers 0 to 3 repeat across selectors.
            void AddSelector(int sequence, SelectorValue value, IEnumerable<SelectorValue> values, Action<SelectorValue> onChanged)
            {
                builder.OpenRegion(sequence);
                builder.OpenComponent<NaturalLanguageSelector>(0);
                builder.AddAttribute(1, "Value", value);
                builder.AddAttribute(2, "Values", values);
                builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<SelectorValue>(this, onChanged));
                builder.CloseComponent();
                builder.CloseRegion();
            }

            // Until OnAfterRenderAsync sets Ready, only the loading indicator is rendered and the
            // method returns early.
            if (!Ready)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-flex tw-items-center tw-justify-center");
                builder.OpenComponent<SuperLoadingComponent>(2);
                builder.AddAttribute(3, "Text", "Loading...");
                builder.CloseComponent();
                builder.CloseElement();
                return;
            }

            // The filter editor receives the calculator's own list, and its change callback copies
            // the updated filters back into that list.
            if (Calculator.FilterList != null)
            {
                builder.OpenComponent<SuperFilter>(10);
                builder.AddAttribute(11, "Filters", Calculator.FilterList);
                builder.AddAttribute(12, "CaseView", EditorWrapper.CaseView);
                builder.AddAttribute(13, "OnFiltersChanged", EventCallback.Factory.Create<SuperFilterList>(this, HandleOnFilterListChanged));
                builder.CloseComponent();
            }

            // In the category row, the selector shows the entry whose value equals
            // Calculator.CategoryColumnName, or no entry if none matches.
            if (ValidActivities != null)
            {
                builder.OpenElement(20, "p");
                builder.AddAttribute(21, "class", "tw-flex tw-items-center");
                builder.AddMarkupContent(22, "Select category:");
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "tw-px-1");
                AddSelector(25, GetCategoryColumnValue(), ValidCategoryColumns, HandleOnCategoryColumnChanged);
                builder.CloseElement();
                builder.CloseElement();
            }

            if (ValidOverTimePeriod != null)
            {
                builder.OpenElement(30, "p");
                builder.AddAttribute(31, "class", "tw-flex tw-items-center");
                builder.AddMarkupContent(32, "Select period:");
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "tw-px-1");
                AddSelector(35, GetOverTimePeriodValue(), ValidOverTimePeriod, HandleOnOverTimePeriodChanged);
                builder.CloseElement();
                builder.CloseElement();
            }

            // The activity selector and the repeat-rule selector appear only after an event column
            // is chosen as the date.
            if (ValidDateAttributeNames != null && ValidActivities != null && ValidActivitySelectionTypes != null)
            {
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "tw-flex tw-items-center tw-gap-1 tw-flex-wrap");
                builder.AddMarkupContent(42, "<div class=\"tw-flex-shrink-0\">Select a case date used to assign the case to a period:</div>");
                builder.AddMarkupContent(43, "<div class=\"tw-flex-shrink-0\">Date</div>");
                AddSelector(44, GetDateAtrributeNameValue(), ValidDateAttributeNames, HandleOnDateAttributeNameChanged);
                if (ActivityColumnSelected)
                {
                    builder.AddMarkupContent(45, "<div class=\"tw-flex-shrink-0\">of activity</div>");
                    AddSelector(46, GetDateActivityNameValue(), ValidActivities, HandleOnActivityChanged);
                    builder.AddMarkupContent(47, "<div class=\"tw-flex-shrink-0\">If the activity is repeated in a case, select:</div>");
                    AddSelector(48, GetActivitySelectionTypeValue(), ValidActivitySelectionTypes, HandleOnActivitySelectionTypeChanged);
                }
                builder.CloseElement();
            }

            if (ValidEnumSummaryFunctions != null)
            {
                builder.OpenElement(50, "p");
                builder.AddAttribute(51, "class", "tw-flex tw-items-center");
                builder.AddMarkupContent(52, "<span>Select a value which will be shown for each period:</span>");
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "tw-px-1");
                AddSelector(55, GetEnumSummaryFunctionValue(), ValidEnumSummaryFunctions, HandleOnEnumSummaryFunctionChanged);
                builder.CloseElement();
                // The "of <value column>" part is left out for CaseCount, which needs no value
                // column.
                if (!CaseCountSelected)
                {
                    builder.AddMarkupContent(56, "<span>of</span>");
                    builder.OpenElement(57, "div");
                    builder.AddAttribute(58, "class", "tw-px-1");
                    AddSelector(59, GetValueColumnValue(), ValidValueColumns, HandleOnValueColumnsChanged);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Shown only for TimeSpan value columns; the unit selector inside it appears only when
            // the calculation mode is manual.
            if (TimeSpanValueSelected && ValidTimeDuration != null && ValidTimeDurationCalculationMode != null)
            {
                builder.OpenElement(60, "p");
                builder.AddAttribute(61, "class", "tw-flex tw-items-center");
                builder.AddMarkupContent(62, "<span>Calculate time duration</span>");
                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "class", "tw-px-1");
                AddSelector(65, GetTimeDurationCalculationModeValue(), ValidTimeDurationCalculationMode, HandleOnTimeDurationCalculationModeChanged);
                builder.CloseElement();
                if (!Calculator.AutomaticDurationCalculation)
                {
                    builder.AddMarkupContent(66, "<span>in</span>");
                    builder.OpenElement(67, "div");
                    builder.AddAttribute(68, "class", "tw-px-1");
                    AddSelector(69, GetTimeDurationValue(), ValidTimeDuration, HandleOnTimeDurationChanged);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // The ordering dropdown writes straight into Calculator.CategoryOrdering without
            // passing through a handler or a flag.
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "tw-pt-3");
            builder.OpenComponent<ValdetorDropdownEnumSingle<EnumOrdering>>(72);
            builder.AddAttribute(73, "LabelText", "Category  Ordering");
            builder.AddAttribute(74, "Items", Enum.GetValues<EnumOrdering>().ToList());
            builder.AddAttribute(75, "SelectedItem", Calculator.CategoryOrdering);
            builder.AddAttribute(76, "SelectedItemChanged", EventCallback.Factory.Create<EnumOrdering>(this, value => { Calculator.CategoryOrdering = value; }));
            builder.CloseComponent();
            builder.CloseElement();

            // The callback stores whatever number the input reports; when filters exist,
            // validation later overrides it with 0.
            if (!HideMaxTimePeriod)
            {
                builder.OpenComponent<ValdetorSimpleInputNumber<int>>(80);
                builder.AddAttribute(81, "LabelText", "Max Time Period");
                builder.AddAttribute(82, "Value", Calculator.MaxTimePeriods);
                builder.AddAttribute(83, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { Calculator.MaxTimePeriods = value; }));
                builder.CloseComponent();
            }

            // min and max are passed to the input component as attributes, and the callback stores
            // the value the component reports into MaxCategories.
            builder.OpenComponent<ValdetorSimpleInputNumber<int>>(90);
            builder.AddAttribute(91, "LabelText", "Max Categories");
            builder.AddAttribute(92, "min", "1");
            builder.AddAttribute(93, "max", "20");
            builder.AddAttribute(94, "Value", Calculator.MaxCategories);
            builder.AddAttribute(95, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { Calculator.MaxCategories = value; }));
            builder.CloseComponent();
        }
        #endregion
    }
}
