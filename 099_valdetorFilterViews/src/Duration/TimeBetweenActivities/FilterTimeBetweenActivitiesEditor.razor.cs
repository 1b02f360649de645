/*
 * Builds a Blazor editor for a filter that selects cases by the time between two chosen
 * activities, each taken at its first or last occurrence. OnInitialized runs SetDefaultValues,
 * which loads the activity list and either seeds a new filter with the log's minimum and maximum
 * duration or copies the existing block's filter. User choices land in plain properties through
 * the handlers and bindings set up in BuildRenderTree. ValidateInputSettings converts the typed
 * numbers to TimeSpans, rebuilds Filter from those properties, validates it and notifies the
 * parent. The working-calendar checkbox writes straight to Filter, so its flag is carried across
 * that rebuild.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation.Results;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Duration;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;
using valdetor.Shared.Extensions;
using valdetor.Super.Components.Select;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.FilterViews.Duration.TimeBetweenActivities
{
    /// <summary>
    /// Editor component for FilterTimeBetweenActivities. Its state is split between the Filter
    /// object and the loose properties below, and ValidateInputSettings merges the two.
    /// </summary>
    public class FilterTimeBetweenActivitiesEditor : ValdetorFilterEditorBase
    {
        /// <summary>
        /// Working filter. SetDefaultValues sets it, HandleUseWorkingCalendarChanged changes it in
        /// place, and ValidateInputSettings replaces it with a new instance. GetFilter hands out
        /// whichever instance is current at that moment.
        /// </summary>
        FilterTimeBetweenActivities Filter { get; set; }

        /// <summary>
        /// Created in SetDefaultValues and used only by ValidateInputSettings, so validation needs
        /// SetDefaultValues to have run first.
        /// </summary>
        private FilterTimeBetweenActivitiesValidator FilterValidator { get; set; }
        
        /// <summary>
        /// Activity names offered in both activity dropdowns, with duplicates already removed by
        /// GetActivities. The list is empty rather than null when no activity table is found, so
        /// the render loops never see null.
        /// </summary>
        public List<string> ActivityNames { get; private set; }

        /// <summary>
        /// All the duration types you can choose from.
        /// </summary>
        public TimeSpanDurationTypeEnum[] AllDurationTypes { get; private set; }
        
        /// <summary>
        /// Unit in which MinTime, MaxTime and CurrentCompareValueNumber are read. Both setup paths
        /// set it to Day, and the unit dropdown in the non-Between layout changes it.
        /// </summary>
        public TimeSpanDurationTypeEnum SelectedTimespanType { get; set; }

        /// <summary>
        /// TimeSpan results produced by SetCompareValues from MinTime and MaxTime. Despite the
        /// name, they hold any length of time, not whole days.
        /// </summary>
        public TimeSpan? MinDays { get; set; }
        public TimeSpan? MaxDays { get; set; }
        /// <summary>
        /// Raw numbers typed into the Between inputs, in the unit given by SelectedTimespanType.
        /// SetDefaultValues fills them from the filter's bounds as TotalDays, which matches the Day
        /// unit it sets. For example, a 36-hour bound shows as 1.5.
        /// </summary>
        public double? MinTime { get; set; }
        public double? MaxTime { get; set; }

        /// <summary>
        /// Raw number typed into the single compare input. SetCompareValues turns it into
        /// CurrentCompareValue.
        /// </summary>
        public double? CurrentCompareValueNumber { get; set; }
        
        /// <summary>
        /// Keep-or-remove choice bound to the checkbox. It is copied into the filter only when
        /// ValidateInputSettings rebuilds Filter.
        /// </summary>
        public bool RemoveFilter { get; set; }

        public string ActivityName1 { get; set; }

        public string ActivityName2 { get; set; }

        /// <summary>
        /// Default occurrence choices. The Add case copies them into the new filter, so the
        /// starting range runs from the first occurrence of one activity to the last occurrence of
        /// the other.
        /// </summary>
        public FirstOrLastEnum ActivityNameFirstLast1 { get; set; } = FirstOrLastEnum.First;

        public FirstOrLastEnum ActivityNameFirstLast2 { get; set; } = FirstOrLastEnum.Last;
        
        /// <summary>
        /// Chosen comparison. It decides whether BuildRenderTree shows the two Between inputs or
        /// the single compare value with a unit selector.
        /// </summary>
        public CompareMethodEnum CurrentCompareMethod { get; set; }
        
        /// <summary>
        /// Fixed list of comparisons offered in the dropdown, filled in SetDefaultValues.
        /// </summary>
        public List<CompareMethodEnum> CompareMethods { get; set; }
        
        /// <summary>
        /// Compare value as a TimeSpan. Only SetCompareValues and the Edit setup write it, and
        /// HandleOnCompareTypeChanged clears it.
        /// </summary>
        public TimeSpan? CurrentCompareValue { get; private set; }

        /// <summary>
        /// Gets whether the working calendar is enabled for this filter.
        /// </summary>
        private bool UseWorkingCalendarEnabled => Filter?.UseWorkingCalendar ?? EditorWrapper?.CaseView?.Log?.UseWorkingCalendarByDefault ?? false;

        /// <summary>
        /// Handles change event for the Use Working Calendar checkbox.
        /// </summary>
        private void HandleUseWorkingCalendarChanged(ChangeEventArgs args)
        {
            // A change is ignored when no filter exists yet or when the event value is not a bool,
            // so the previous setting stays.
            if (Filter != null)
            {
                if (args.Value is bool value)
                {
                    // Written onto Filter directly rather than into a property.
                    // ValidateInputSettings reads it back before replacing Filter, so the choice
                    // survives.
                    Filter.UseWorkingCalendar = value;
                }
            }
        }

        protected override void OnInitialized()
        {
            try
            {
                // The component's case view is passed as the caseView argument. SetDefaultValues
                // also reads EditorWrapper.CaseView itself, so both refer to the same view here.
                SetDefaultValues(EditorWrapper.CaseView);
            }
            catch (Exception e)
            {
                // Setup failures go to RaiseException instead of escaping the lifecycle method.
                RaiseException(e);
            }
        }


        /// <summary>
        /// Fill in the block edit parameters for the given block.
        /// </summary>
        /// <param name="block"></param>
        /// <returns></returns>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            // Both casts are safe casts. A block that is not a FilterBlock, or that carries a
            // different filter type, gives null and the method returns null.
            var filter = ((block as FilterBlock)?.Filter) as FilterTimeBetweenActivities;
            if (filter != null)
            {
                // The three entries that are always present. Activity names may be null when the
                // filter never had them set.
                var parameters = new Dictionary<string, object>
                {
                    { "First Activity", filter.ActivityName1 },
                    { "Last Activity", filter.ActivityName2 },
                    { "Compare Type", $"{filter.CompareMethod}" }, 
                };
                // The optional values are added only when set, so a filter with no compare value
                // or bounds lists no entry for them. The "Days" labels still receive whole
                // TimeSpan values.
                if (filter.CompareValue != null)
                {
                    parameters.Add("Value", filter.CompareValue.Value);
                }
                if (filter.MinTimeSpan != null)
                {
                    parameters.Add("Minimum Days", filter.MinTimeSpan.Value);
                }
                if (filter.MaxTimeSpan != null)
                {
                    parameters.Add("Maximum Days", filter.MaxTimeSpan.Value);
                }
                // Turns the flag into a readable word for display.
                parameters.Add("Cases", filter.RemoveFilter ? "Removed": "Kept");
                return parameters;
            }
            return null;
        }
        
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            try
            {
                // A new validator is built on every setup call.
                FilterValidator = new FilterTimeBetweenActivitiesValidator();
                
                // Becomes an empty list when GetActivities finds no table.
                ActivityNames = GetActivities(caseView)?.ToList() ?? new List<string>();
                // The enum member whose underlying value is zero is left out of the unit dropdown.
                AllDurationTypes = Enum.GetValues<TimeSpanDurationTypeEnum>().Where(ts => ts != 0).ToArray();
                CompareMethods = new List<CompareMethodEnum>()
                {
                    CompareMethodEnum.GreaterThan,
                    CompareMethodEnum.GreaterThanOrEqual,
                    CompareMethodEnum.LessThan,
                    CompareMethodEnum.LessThanOrEqual,
                    CompareMethodEnum.Equal,
                    CompareMethodEnum.Between,
                };
                
                // Only Add and Edit are handled. Any other state leaves Filter unset, and
                // BuildRenderTree then reads Filter.RemoveFilter.
                switch (EditorWrapper.SettingsViewState)
                {
                    case ESettingsViewState.Add:
                    {
                        // A new filter starts with the case view's full minimum and maximum
                        // duration as its bounds and with the default occurrence choices. Activity
                        // names and the compare value stay unset until the user picks them.
                        Filter = new FilterTimeBetweenActivities
                        {
                            MinTimeSpan = FilterTimeBetweenActivities.GetMinDuration(EditorWrapper.CaseView),
                            MaxTimeSpan = FilterTimeBetweenActivities.GetMaxDuration(EditorWrapper.CaseView),
                            ActivityNameFirstLast1 = ActivityNameFirstLast1,
                            ActivityNameFirstLast2 = ActivityNameFirstLast2,
                        };
                        // The bounds are shown in days to match the Day unit set just below. A
                        // null bound stays null.
                        MinTime = Filter.MinTimeSpan?.TotalDays;
                        MaxTime = Filter.MaxTimeSpan?.TotalDays;
                                
                        SelectedTimespanType = TimeSpanDurationTypeEnum.Day;
                        CurrentCompareMethod = CompareMethodEnum.GreaterThan;
                        break;
                    }
                    case ESettingsViewState.Edit:
                    {
                        // Edit assumes the existing block is a FilterBlock holding this filter
                        // type. Either cast yields null otherwise, and the member accesses that
                        // follow would throw into the catch below.
                        var filterBlock = EditorWrapper.ExistingBlock as FilterBlock;
                        var filter = filterBlock.Filter as FilterTimeBetweenActivities;
                        // The values are copied into a new instance, so changes made while
                        // editing, including the working-calendar toggle, touch this copy and not
                        // the existing block's filter.
                        Filter = new FilterTimeBetweenActivities
                        {
                            MinTimeSpan = filter.MinTimeSpan,
                            MaxTimeSpan = filter.MaxTimeSpan,
                            ActivityNameFirstLast1 = filter.ActivityNameFirstLast1,
                            ActivityNameFirstLast2 = filter.ActivityNameFirstLast2,

                            ActivityName1 = filter.ActivityName1,
                            ActivityName2 = filter.ActivityName2,

                            RemoveFilter = filter.RemoveFilter,

                            CompareMethod = filter.CompareMethod,
                            CompareValue = filter.CompareValue,
                            UseWorkingCalendar = filter.UseWorkingCalendar,
                        };
                        // The edit properties are mirrored from the copy so the inputs open with
                        // the saved values. Every TimeSpan is expressed in days because the unit
                        // is reset to Day.
                        MinTime = Filter.MinTimeSpan?.TotalDays;
                        MaxTime = Filter.MaxTimeSpan?.TotalDays;

                        ActivityName1 = Filter.ActivityName1;
                        ActivityName2 = Filter.ActivityName2;

                        ActivityNameFirstLast1 = Filter.ActivityNameFirstLast1;
                        ActivityNameFirstLast2 = Filter.ActivityNameFirstLast2;

                        RemoveFilter = Filter.RemoveFilter;

                        SelectedTimespanType = TimeSpanDurationTypeEnum.Day;
                        CurrentCompareMethod = Filter.CompareMethod;
                        CurrentCompareValue = Filter.CompareValue;
                        // A 12-hour compare value, for example, shows as 0.5 with the unit set to
                        // Day.
                        CurrentCompareValueNumber = Filter.CompareValue?.TotalDays;
                        
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure during setup, including a failed cast in the Edit case, is passed to
                // RaiseException.
                RaiseException(e);
            }
        }
        
        private HashSet<string> GetActivities(SuperCaseView caseView)
        {
            // Fetches the activity values valid for this case view as a data table, or null.
            var results = Engine.FilterAndCalculator.Filter.Duration.FilterTimeBetweenActivities.GetValidActivityValues(caseView);
            if (results != null)
            {
                // Reads the "ActivityName" column of each row. The HashSet makes repeated names
                // collapse to one, and a null cell becomes a null entry.
                return results.AsEnumerable().Select(r => r.Field<string>("ActivityName")).ToHashSet();
            }
            else
            {
                // Null tells SetDefaultValues to fall back to an empty list.
                return null;
            }
        }

        protected override IFilter GetFilter()
        {
            return Filter;
        }

        /// <summary>
        /// Converts the typed numbers into TimeSpans in the selected unit. Each value is written
        /// only when its number is present, so a cleared input leaves whatever TimeSpan was stored
        /// before. Week, Month and Year use fixed day counts of 7, 30 and 365.
        /// </summary>
        public void SetCompareValues()
        {
            switch (SelectedTimespanType)
            {
                case TimeSpanDurationTypeEnum.Second:
                    {
                        if (MinTime.HasValue)
                        {
                            // TimeSpan.FromSeconds and the related helpers throw for NaN or
                            // out-of-range values. Such errors reach the caller's catch block.
                            MinDays = TimeSpan.FromSeconds(MinTime.Value);
                        }
                        if (MaxTime.HasValue)
                        {
                            MaxDays = TimeSpan.FromSeconds(MaxTime.Value);
                        }
                        if (CurrentCompareValueNumber.HasValue)
                        {
                            CurrentCompareValue = TimeSpan.FromSeconds(CurrentCompareValueNumber.Value);
                        }
                        break;
                    }
                case TimeSpanDurationTypeEnum.Minute:
                    {
                        if (MinTime.HasValue)
                        {
                            MinDays = TimeSpan.FromMinutes(MinTime.Value);
                        }
                        if (MaxTime.HasValue)
                        {
                            MaxDays = TimeSpan.FromMinutes(MaxTime.Value);
                        }
                        if (CurrentCompareValueNumber.HasValue)
                        {
                            CurrentCompareValue = TimeSpan.FromMinutes(CurrentCompareValueNumber.Value);
                        }
                        break;
                    }
                case TimeSpanDurationTypeEnum.Hour:
                    {
                        if (MinTime.HasValue)
                        {
                            MinDays = TimeSpan.FromHours(MinTime.Value);
                        }
                        if (MaxTime.HasValue)
                        {
                            MaxDays = TimeSpan.FromHours(MaxTime.Value);
                        }
                        if (CurrentCompareValueNumber.HasValue)
                        {
                            CurrentCompareValue = TimeSpan.FromHours(CurrentCompareValueNumber.Value);
                        }
                        break;
                    }
                case TimeSpanDurationTypeEnum.Day:
                    {
                        if (MinTime.HasValue)
                        {
                            MinDays = TimeSpan.FromDays(MinTime.Value);
                        }
                        if (MaxTime.HasValue)
                        {
                            MaxDays = TimeSpan.FromDays(MaxTime.Value);
                        }
                        if (CurrentCompareValueNumber.HasValue)
                        {
                            CurrentCompareValue = TimeSpan.FromDays(CurrentCompareValueNumber.Value);
                        }
                        break;
                    }
                case TimeSpanDurationTypeEnum.Week:
                    {
                        if (MinTime.HasValue)
                        {
                            // A week is seven days. For example, MinTime 2 gives MinDays of 14
                            // days.
                            MinDays = TimeSpan.FromDays(MinTime.Value*7);
                        }
                        if (MaxTime.HasValue)
                        {
                            MaxDays = TimeSpan.FromDays(MaxTime.Value*7);
                        }
                        if (CurrentCompareValueNumber.HasValue)
                        {
                            CurrentCompareValue = TimeSpan.FromDays(CurrentCompareValueNumber.Value*7);
                        }
                        break;
                    }
                case TimeSpanDurationTypeEnum.Month:
                    {
                        if (MinTime.HasValue)
                        {
                            // A month is counted as exactly 30 days, so 1.5 months becomes 45
                            // days.
                            MinDays = TimeSpan.FromDays(MinTime.Value*30);
                        }
                        if (MaxTime.HasValue)
                        {
                            MaxDays = TimeSpan.FromDays(MaxTime.Value*30);
                        }
                        if (CurrentCompareValueNumber.HasValue)
                        {
                            CurrentCompareValue = TimeSpan.FromDays(CurrentCompareValueNumber.Value*30);
                        }
                        break;
                    }
                case TimeSpanDurationTypeEnum.Year:
                    {
                        if (MinTime.HasValue)
                        {
                            // A year is counted as 365 days, with no leap-day adjustment.
                            MinDays = TimeSpan.FromDays(MinTime.Value*365);
                        }
                        if (MaxTime.HasValue)
                        {
                            MaxDays = TimeSpan.FromDays(MaxTime.Value*365);
                        }
                        if (CurrentCompareValueNumber.HasValue)
                        {
                            CurrentCompareValue = TimeSpan.FromDays(CurrentCompareValueNumber.Value*365);
                        }
                        break;
                    }
                default:
                    {
                        // Reached only if SelectedTimespanType holds a value without a case, such
                        // as the zero member left out of the dropdown. The bounds and compare
                        // value are then left as they were.
                        RaiseException(new ArgumentOutOfRangeException("Cannot determine min and max duration type."));
                        break;
                    }
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // Typed numbers must be converted first, because the rebuild below reads MinDays,
                // MaxDays and CurrentCompareValue.
                SetCompareValues();
                // Saved before Filter is replaced, since the working-calendar choice lives only on
                // the old instance.
                var preserveUseWorkingCalendar = Filter?.UseWorkingCalendar;
                // A fresh filter is built from the editor properties on every validation, so stale
                // values on the previous instance are dropped.
                Filter = new FilterTimeBetweenActivities
                {
                    CompareMethod = CurrentCompareMethod,
                    MinTimeSpan = MinDays,
                    MaxTimeSpan = MaxDays,
                    CompareValue = CurrentCompareValue,
                    RemoveFilter = RemoveFilter,
                    ActivityName1 = ActivityName1,
                    ActivityName2 = ActivityName2,
                    ActivityNameFirstLast1 = ActivityNameFirstLast1,
                    ActivityNameFirstLast2 = ActivityNameFirstLast2,
                    UseWorkingCalendar = preserveUseWorkingCalendar,
                };
                // The validator's rules decide validity, and only the failure messages are kept.
                var result = FilterValidator.Validate(Filter);
                if (!result.IsValid)
                {
                    // Messages are replaced only on failure, so a successful run leaves any
                    // earlier list in place.
                    ValidationErrorMessages = result.Errors.Select(failure => failure.ErrorMessage).ToList();
                }
                // The parent is told the outcome whether validation passed or failed.
                NotifyParent(result.IsValid);
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// No title is generated for this filter, and a completed task is returned so callers can
        /// still await it.
        /// </summary>
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Handle the change event for the Start activity.
        /// </summary>
        /// <param name="args"></param>
        private void HandleOnMinTypeChanged(string args)
        {
            try
            {
                // Text that does not parse leaves the current First/Last choice unchanged.
                if (Enum.TryParse(args, out FirstOrLastEnum result))
                {
                    ActivityNameFirstLast1 = result;
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// Handle the change event for the End activity.
        /// </summary>
        /// <param name="args"></param>
        private void HandleOnMaxTypeChanged(string args)
        {
            try
            {
                // Same parsing rule as the first dropdown, applied to the second activity's
                // occurrence.
                if (Enum.TryParse(args, out FirstOrLastEnum result))
                {
                    ActivityNameFirstLast2 = result;
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }
        
        /// <summary>
        /// Handle the change event for the Start activity.
        /// </summary>
        /// <param name="args"></param>
        private void HandleOnActivityNameOneChanged(string args)
        {
            try
            {
                // The selected option text is stored as is. Whether it exists among the activities
                // is left to validation.
                ActivityName1 = args;
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }
        
        /// <summary>
        /// Handle the change event for the End activity.
        /// </summary>
        /// <param name="args"></param>
        private void HandleOnActivityNameTwoChanged(string args)
        {
            try
            {
                ActivityName2 = args;
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }
        
        /// <summary>
        /// Handle the change event for the compare type.
        /// </summary>
        /// <param name="args"></param>
        private void HandleOnCompareTypeChanged(string args)
        {
            try
            {
                // Parsing ignores case. On success, the bounds and the compare TimeSpan are
                // cleared so values entered for one comparison do not carry into another, for
                // example Between bounds into GreaterThan. CurrentCompareValueNumber is not
                // cleared here.
                if (Enum.TryParse(args, true, out CompareMethodEnum result))
                {
                    MaxDays = null;
                    MaxTime = null;
                    MinDays = null;
                    MinTime = null;
                    CurrentCompareValue = null;
                    CurrentCompareMethod = result;
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Hand-written render tree. Each sequence number is a fixed literal, which Blazor's
            // diffing relies on, so numbers must stay unique and unchanged when elements are
            // added. Inside loops the same numbers repeat for every item.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-space-x-2 tw-w-full tw-items-center tw-flex-wrap");
            builder.AddMarkupContent(2, "<div class=\"flex-shrink-0 tw-mb-2\">Select cases in which time between</div>");

            // First activity
            builder.OpenComponent<SuperSelect<string>>(3);
            builder.AddComponentParameter(4, "Id", "activityOne");
            builder.AddComponentParameter(5, "Value", ActivityName1);
            builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnActivityNameOneChanged));
            builder.AddComponentParameter(7, "CssClass", "tw-flex-1 tw-min-w-56 tw-max-w-xs");
            // Options are produced from ActivityNames, and each option's value and label are the
            // activity name.
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(options =>
            {
                foreach (var activityName in ActivityNames)
                {
                    options.OpenElement(9, "option");
                    options.AddAttribute(10, "value", activityName);
                    options.AddContent(11, activityName);
                    options.CloseElement();
                }
            }));
            builder.CloseComponent();

            // First or last occurrence of the first activity
            builder.OpenComponent<SuperSelect<string>>(12);
            builder.AddComponentParameter(13, "Id", "minType");
            builder.AddComponentParameter(14, "Value", ActivityNameFirstLast1.ToString());
            builder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnMinTypeChanged));
            builder.AddComponentParameter(16, "CssClass", "tw-flex-1 tw-min-w-32 tw-max-w-xs");
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(options =>
            {
                // Lists every FirstOrLastEnum member, so the option values match the strings that
                // HandleOnMinTypeChanged parses back.
                foreach (var firstOrLast in Enum.GetValues(typeof(FirstOrLastEnum)))
                {
                    options.OpenElement(18, "option");
                    options.AddAttribute(19, "value", firstOrLast);
                    options.AddContent(20, firstOrLast);
                    options.CloseElement();
                }
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(21, "<div class=\"flex-shrink-0\">and</div>");

            // Second activity
            builder.OpenComponent<SuperSelect<string>>(22);
            builder.AddComponentParameter(23, "Id", "activityTwo");
            builder.AddComponentParameter(24, "Value", ActivityName2);
            builder.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnActivityNameTwoChanged));
            builder.AddComponentParameter(26, "CssClass", "tw-flex-1 tw-min-w-56 tw-max-w-xs");
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(options =>
            {
                foreach (var activityName in ActivityNames)
                {
                    options.OpenElement(28, "option");
                    options.AddAttribute(29, "value", activityName);
                    options.AddContent(30, activityName);
                    options.CloseElement();
                }
            }));
            builder.CloseComponent();

            // First or last occurrence of the second activity
            builder.OpenComponent<SuperSelect<string>>(31);
            builder.AddComponentParameter(32, "Id", "maxType");
            builder.AddComponentParameter(33, "Value", ActivityNameFirstLast2.ToString());
            builder.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnMaxTypeChanged));
            builder.AddComponentParameter(35, "CssClass", "tw-flex-1 tw-min-w-32 tw-max-w-xs");
            builder.AddAttribute(36, "ChildContent", (RenderFragment)(options =>
            {
                foreach (var firstOrLast in Enum.GetValues(typeof(FirstOrLastEnum)))
                {
                    options.OpenElement(37, "option");
                    options.AddAttribute(38, "value", firstOrLast);
                    options.AddContent(39, firstOrLast);
                    options.CloseElement();
                }
            }));
            builder.CloseComponent();

            // Compare method
            builder.OpenComponent<SuperSelect<string>>(40);
            builder.AddComponentParameter(41, "Id", "compareType");
            builder.AddComponentParameter(42, "Value", CurrentCompareMethod.ToString());
            builder.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnCompareTypeChanged));
            builder.AddComponentParameter(44, "ValueField", "Value");
            builder.AddComponentParameter(45, "CssClass", "tw-flex-1 tw-min-w-64  tw-max-w-sm");
            builder.AddAttribute(46, "ChildContent", (RenderFragment)(options =>
            {
                foreach (var compareMethod in CompareMethods)
                {
                    options.OpenElement(47, "option");
                    options.AddAttribute(48, "value", (object)compareMethod);
                    options.AddContent(49, compareMethod.GetDisplayName());
                    options.CloseElement();
                }
            }));
            builder.CloseComponent();

            // Between shows two number inputs with no unit selector. Their numbers are converted
            // in the unit last chosen in the other layout, which is Day after setup.
            if (CurrentCompareMethod == CompareMethodEnum.Between)
            {
                builder.OpenElement(50, "input");
                builder.AddAttribute(51, "type", "text");
                builder.AddAttribute(52, "class", "form-control tw-mb-2 tw-flex-1 tw-min-w-16 tw-max-w-xs");
                builder.AddAttribute(53, "id", "minTime");
                builder.AddAttribute(54, "placeholder", "Minimum Time");
                builder.AddAttribute(55, "value", BindConverter.FormatValue(MinTime));
                // The binder writes the parsed number straight into MinTime on change. The
                // TimeSpan is derived only later, during validation.
                builder.AddAttribute(56, "onchange", EventCallback.Factory.CreateBinder(this, value => MinTime = value, MinTime));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();

                builder.AddMarkupContent(57, "<div class=\"flex-shrink-0 tw-mb-2\">and</div>");

                builder.OpenElement(58, "input");
                builder.AddAttribute(59, "type", "text");
                builder.AddAttribute(60, "class", "form-control tw-mb-2 tw-flex-1 tw-min-w-16 tw-max-w-xs");
                builder.AddAttribute(61, "id", "maxTime");
                builder.AddAttribute(62, "placeholder", "Maximum Time");
                builder.AddAttribute(63, "value", BindConverter.FormatValue(MaxTime));
                builder.AddAttribute(64, "onchange", EventCallback.Factory.CreateBinder(this, value => MaxTime = value, MaxTime));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(65, "div");
                builder.AddAttribute(66, "class", "tw-relative tw-grow ");

                // Single compare value input. The unit dropdown next to it sets
                // SelectedTimespanType, which SetCompareValues reads.
                builder.OpenElement(67, "input");
                builder.AddAttribute(68, "type", "text");
                builder.AddAttribute(69, "class", "tw-w-full tw-rounded-lg tw-border  tw-px-2 tw-py-1.5 focus:tw-border-containerwrapper focus:tw-ring-0");
                builder.AddAttribute(70, "placeholder", "Compare Value");
                builder.AddAttribute(71, "value", BindConverter.FormatValue(CurrentCompareValueNumber));
                builder.AddAttribute(72, "onchange", EventCallback.Factory.CreateBinder(this, value => CurrentCompareValueNumber = value, CurrentCompareValueNumber));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();

                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "tw-absolute tw-border-l tw-inset-y-0 tw-right-0 tw-flex tw-items-center");
                builder.OpenElement(75, "select");
                builder.AddAttribute(76, "class", "tw-h-full tw-rounded-md tw-border-0 tw-border-transparent tw-bg-transparent tw-py-0 tw-pl-2 tw-pr-7 tw-text-gray-500 tw-ring-0 focus:tw-border-0 focus:tw-border-containerwrapper focus:tw-ring-0 sm:tw-text-sm");
                builder.AddAttribute(77, "value", BindConverter.FormatValue(SelectedTimespanType));
                builder.AddAttribute(78, "onchange", EventCallback.Factory.CreateBinder<TimeSpanDurationTypeEnum>(this, value => SelectedTimespanType = value, SelectedTimespanType));
                builder.SetUpdatesAttributeName("value");
                // Only units from AllDurationTypes appear, so the zero member cannot be chosen
                // here.
                foreach (var durationType in AllDurationTypes)
                {
                    builder.OpenElement(79, "option");
                    builder.AddAttribute(80, "value", (object)durationType);
                    builder.AddContent(81, durationType);
                    builder.CloseElement();
                }
                // Closes the select, then the absolutely positioned wrapper, and then the relative
                // container.
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            // Closes the outer flex row opened at the start of the method.
            builder.CloseElement();

            // Remove or keep the selected cases
            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "form-group tw-mt-4");
            // The branch follows Filter.RemoveFilter, not the bound RemoveFilter property. The two
            // branches differ only in the "checked" attribute and in their sequence numbers.
            if (Filter.RemoveFilter)
            {
                builder.OpenElement(84, "div");
                builder.AddAttribute(85, "class", "form-check");
                builder.OpenElement(86, "input");
                builder.AddAttribute(87, "type", "checkbox");
                builder.AddAttribute(88, "class", "form-check-input");
                builder.AddAttribute(89, "id", "removeFilter");
                builder.AddAttribute(90, "checked");
                builder.AddAttribute(91, "value", BindConverter.FormatValue(RemoveFilter));
                // Changes go to the RemoveFilter property and reach Filter only at the next
                // ValidateInputSettings.
                builder.AddAttribute(92, "onchange", EventCallback.Factory.CreateBinder(this, value => RemoveFilter = value, RemoveFilter));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(93, "<label class=\"form-check-label\" for=\"removeFilter\">Remove selected cases</label>");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(94, "div");
                builder.AddAttribute(95, "class", "form-check");
                builder.OpenElement(96, "input");
                builder.AddAttribute(97, "type", "checkbox");
                builder.AddAttribute(98, "class", "form-check-input");
                builder.AddAttribute(99, "id", "removeFilter");
                builder.AddAttribute(100, "value", BindConverter.FormatValue(RemoveFilter));
                builder.AddAttribute(101, "onchange", EventCallback.Factory.CreateBinder(this, value => RemoveFilter = value, RemoveFilter));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(102, "<label class=\"form-check-label\" for=\"removeFilter\">Remove selected cases</label>");
                builder.CloseElement();
            }
            builder.CloseElement();

            // Working calendar option, only when the log has a calendar
            if (EditorWrapper?.CaseView?.Log?.WorkingCalendar != null)
            {
                builder.OpenElement(103, "div");
                builder.AddAttribute(104, "class", "form-group tw-mt-4");
                builder.AddMarkupContent(105, "<label class=\"tw-text-sm tw-text-muted tw-mb-1\">Duration Calculation Mode</label>");
                builder.OpenElement(106, "div");
                builder.AddAttribute(107, "class", "form-check");
                builder.OpenElement(108, "input");
                builder.AddAttribute(109, "type", "checkbox");
                builder.AddAttribute(110, "class", "form-check-input");
                builder.AddAttribute(111, "id", "useWorkingCalendar");
                // The initial state comes from the filter's flag or the log default. The change
                // handler writes back to Filter rather than through a binder.
                builder.AddAttribute(112, "checked", UseWorkingCalendarEnabled);
                builder.AddAttribute(113, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleUseWorkingCalendarChanged));
                builder.CloseElement();
                builder.AddMarkupContent(114, "<label class=\"form-check-label\" for=\"useWorkingCalendar\">\r\n                Use Working Calendar (business hours only)\r\n            </label>");
                builder.CloseElement();
                builder.AddMarkupContent(115, "<small class=\"tw-text-muted\">\r\n            When enabled, durations exclude nights, weekends, and holidays defined in the working calendar.\r\n        </small>");
                builder.CloseElement();
            }
        }
    }
}
