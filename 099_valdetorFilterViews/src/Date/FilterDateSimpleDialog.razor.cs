/*
 * Backs a Blazor dialog that builds a new date filter for a case view or edits an existing one. On
 * initialization it checks the case view, loads every time filter type and the activities and date
 * attributes the case view offers, and then prepares a working filter. If ExistingFilter holds a
 * FilterDate, its settings are copied (edit mode); otherwise a Contained filter is created that
 * spans the case view's calculated time range. The chosen range is held in StartDate and EndDate
 * until Submit or Update writes it into the filter and raises the matching callback. Most handlers
 * report exceptions through the message service instead of letting them propagate.
 */
using Microsoft.AspNetCore.Components;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculators.Info;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Date;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.FilterViews.Date
{
    public partial class FilterDateSimpleDialog : ComponentBase
    {
        [Parameter]
        public SuperCaseView CaseView { get; set; }

        [Parameter]
        public FilterBlock ExistingFilter { get; set; }

        [Parameter]
        public EventCallback<FilterDate> OnSubmit { get; set; }

        [Parameter]
        public EventCallback<FilterBlock> OnUpdate { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        /// <summary>
        /// The working filter. In edit mode it is a new FilterDate whose fields are copied from
        /// ExistingFilter's filter, so the original filter is not replaced until Update assigns
        /// this one back.
        /// </summary>
        public FilterDate Filter { get; set; }

        /// <summary>
        /// Set only during initialization, and only when ExistingFilter carried a FilterDate.
        /// </summary>
        public bool EditMode { get; private set; }

        public List<SuperColumn> ValidAttributes { get; private set; } = new();
        public List<SuperActivityInfo> ValidActivities { get; private set; } = new();

        public List<ETimeFilterType> ValidDateTypes { get; private set; } = new();

        /// <summary>
        /// The range shown by the dialog is kept apart from the filter's DateSelection objects and
        /// is copied into them on Submit or Update.
        /// </summary>
        public DateTime StartDate { get; private set; }

        public DateTime EndDate { get; private set; }

        protected override void OnInitialized()
        {
            try
            {
                // This check throws into the catch below, so a missing CaseView shows an error and
                // leaves Filter unset.
                ArgumentNullException.ThrowIfNull(CaseView, nameof(CaseView));
                ValidDateTypes = Enum.GetValues<ETimeFilterType>().ToList();

                SetValidActivityNames();
                SetValidAttributeNames();

                // Only a FilterDate payload starts edit mode. An ExistingFilter that carries
                // another kind of filter falls through to a fresh default filter.
                if (ExistingFilter != null && ExistingFilter.Filter is FilterDate filterDate)
                {
                    Filter = new FilterDate
                    {
                        ActivityName = filterDate.ActivityName,
                        StartDateSelection = filterDate.StartDateSelection,
                        EndDateSelection = filterDate.EndDateSelection,
                        AttributeName = filterDate.AttributeName,
                        FilterType = filterDate.FilterType,
                        RemoveFilter = filterDate.RemoveFilter
                    };
                    EditMode = true;

                    // Edit mode needs both selections and their Time values. A missing one ends
                    // initialization with EditMode already true and Filter already assigned.
                    ArgumentNullException.ThrowIfNull(Filter.StartDateSelection, nameof(Filter.StartDateSelection));
                    ArgumentNullException.ThrowIfNull(Filter.StartDateSelection.Time, nameof(Filter.StartDateSelection) + "." + nameof(Filter.StartDateSelection.Time));
                    StartDate = Filter.StartDateSelection.Time.Value;

                    ArgumentNullException.ThrowIfNull(Filter.EndDateSelection, nameof(Filter.EndDateSelection));
                    ArgumentNullException.ThrowIfNull(Filter.EndDateSelection.Time, nameof(Filter.EndDateSelection) + "." + nameof(Filter.EndDateSelection.Time));
                    EndDate = Filter.EndDateSelection.Time.Value;
                }
                else
                {
                    // A new filter starts out covering the case view's whole span, from the start
                    // and end times that CalculatorTimeInfo computes.
                    var timeInfo = new CalculatorTimeInfo().Calculate(CaseView);
                    StartDate = timeInfo.StartTime;
                    EndDate = timeInfo.EndTime;

                    Filter = new FilterDate
                    {
                        FilterType = ETimeFilterType.Contained,
                        StartDateSelection = new DateSelection(StartDate),
                        EndDateSelection = new DateSelection(EndDate),
                    };
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        private void HandleOnTimeFilterChanged(ETimeFilterType result)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(Filter, nameof(Filter));

                Filter.FilterType = result;
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        async private Task Submit()
        {
            ArgumentNullException.ThrowIfNull(Filter, nameof(Filter));

            // Submit replaces both selections with new objects built from the current range. It
            // has no catch, so a null Filter throws to the caller.
            Filter.StartDateSelection = new DateSelection(StartDate);
            Filter.EndDateSelection = new DateSelection(EndDate);
            await OnSubmit.InvokeAsync(Filter);
        }

        async private Task Update()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(ExistingFilter, nameof(ExistingFilter));
                ArgumentNullException.ThrowIfNull(Filter, nameof(Filter));
                ArgumentNullException.ThrowIfNull(Filter.StartDateSelection);
                ArgumentNullException.ThrowIfNull(Filter.EndDateSelection);

                // Update sets Time on the selection objects the working filter holds. In edit mode
                // these are the same instances taken from the original filter. It then swaps the
                // working filter into ExistingFilter before raising OnUpdate.
                Filter.StartDateSelection.Time = StartDate;
                Filter.EndDateSelection.Time = EndDate;

                ExistingFilter.Filter = Filter;
                await OnUpdate.InvokeAsync(ExistingFilter);
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        private async Task HandleDateUpdate((DateTime startDate, DateTime endDate) dateRange)
        {
            StartDate = dateRange.startDate;
            EndDate = dateRange.endDate;

            // Storing the range first and then awaiting this short delay makes the handler finish
            // asynchronously before a re-render is requested through InvokeAsync.
            await Task.Delay(1);

            await InvokeAsync(StateHasChanged);
        }

        private void SetValidAttributeNames()
        {
            try
            {
                // OnInitialized has already thrown on a null CaseView before calling this, so the
                // empty-list branch covers direct calls only.
                if (CaseView != null)
                {
                    // If this throws, the list keeps its previous value, which starts out empty.
                    ValidAttributes = FilterDate.GetValidDateAttribute(CaseView).ToList();
                }
                else
                {
                    ValidAttributes = new List<SuperColumn>();
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        private void SetValidActivityNames()
        {
            try
            {
                if (CaseView != null)
                {
                    ValidActivities = FilterDate.GetValidActivityInfos(CaseView).ToList();
                }
                else
                {
                    ValidActivities = new List<SuperActivityInfo>();
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        private void HandleOnAttributeValueChanged(string? args)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(Filter, nameof(Filter));
                // Choosing an attribute clears the activity, so the filter names only one source.
                // A null choice is stored as an empty string.
                Filter.AttributeName = args ?? string.Empty;
                Filter.ActivityName = string.Empty;
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        private void HandleOnActivityValueChanged(string? args)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(Filter, nameof(Filter));
                // This mirrors the attribute handler: choosing an activity clears AttributeName.
                Filter.ActivityName = args ?? string.Empty;
                Filter.AttributeName = string.Empty;
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        private async Task Cancel()
        {
            // Cancel only raises OnClose. The working filter is dropped without being assigned to
            // ExistingFilter.
            await OnClose.InvokeAsync();
        }
    }
}
