/*
 * Holds the editing state for a date filter. The filter has a start bound and an end bound, and
 * each one is either a fixed date, a relative time variable with a period count and direction, or
 * unused. The filter also has a type and the activity or attribute it applies to. When a case view
 * is supplied, initialization builds the option lists and then replays the same handlers the UI
 * uses, either with defaults (Add) or with values copied from the incoming filter (Edit). Each
 * handler mutates the shared Filter instance in place and, unless it throws, raises OnValueChanged
 * with it. ValidateInputSettings rebuilds both selections from the component fields before it
 * validates them.
 */
using FluentValidation;
using valdetor.BlockViews;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Date;
using valdetor.Engine.FilterAndCalculator.Filter.Duration;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Helpers;
using valdetor.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Blazor.FilterAndCalculatorComponents.FilterPeriod
{
    public partial class ValdetorFilterDate : ComponentBase
    {
        /// <summary>
        /// Chooses the culture FormatDate uses; with no value, dates are formatted with en-US.
        /// </summary>
        [Parameter]
        public System.Guid? TenantId { get; set; }

        [Inject]
        private ILogger<ValdetorFilterDate> Log { get; set; }

        [Inject]
        protected MessageService MessageService { get; set; }

        /// <summary>
        /// Edited in place by the handlers. In Edit mode its incoming values seed the component
        /// state, and SetDefaultValues creates an empty one when none is passed.
        /// </summary>
        [Parameter]
        public FilterDate Filter { get; set; }

        [Parameter]
        public SuperCaseView CaseView { get; set; }

        /// <summary>
        /// Add starts from defaults and Edit starts from the incoming Filter; any other value
        /// builds only the option lists.
        /// </summary>
        [Parameter]
        public ESettingsViewState SettingsViewState { get; set; }

        /// <summary>
        /// Receives exceptions caught by the handlers instead of letting them leave the component.
        /// </summary>
        [Parameter]
        public EventCallback<System.Exception> OnException { get; set; }

        /// <summary>
        /// Raised after each change with the same Filter instance, not a copy.
        /// </summary>
        [Parameter]
        public EventCallback<FilterDate> OnValueChanged { get; set; }

        [Parameter]
        public EventCallback<FilterDate> FilterChanged { get; set; }

        /// <summary>
        /// When true, InitializeEndDateSelection builds a fixed-date end from EndDate whatever end
        /// mode is chosen.
        /// </summary>
        [Parameter]
        public bool DisableEndDate { get; set; } = false;

        /// <summary>
        /// Created in SetDefaultValues only when CaseView is set; ValidateInputSettings runs it
        /// against Filter.
        /// </summary>
        public FilterDateValidator Validator { get; set; }

        #region Start Date

        /// <summary>
        /// True when the start bound is a fixed date, meaning the Date entry, whose time variable
        /// is null, is chosen.
        /// </summary>
        public bool IsDateSelectedForStartDate { get; private set; }

        public System.DateTime StartDate { get; private set; }

        /// <summary>
        /// An entry of ValidTimeVariables: a null TimeVariable means fixed date, and NotUsed means
        /// no start bound.
        /// </summary>
        public TimeVariablesPairs StartDateMode { get; private set; }

        public TimeDirectionEnum StartPeriodDirection { get; private set; }

        /// <summary>
        /// Never negative, because HandleOnStartPeriodChanged stores 0 for any value below 1.
        /// </summary>
        public int StartPeriod { get; private set; }

        /// <summary>
        /// The resolved date for relative modes only; fixed-date and unused modes leave the
        /// previous value in place.
        /// </summary>
        public System.DateTime? PreviewStartDate { get; private set; }

        #endregion Start Date

        #region End Date

        /// <summary>
        /// Same meaning as StartDateMode, applied to the end bound.
        /// </summary>
        public TimeVariablesPairs EndDateMode { get; private set; }

        public bool IsDateSelectedForEndDate { get; private set; }

        public System.DateTime EndDate { get; private set; }

        public int EndPeriod { get; private set; }

        public TimeDirectionEnum EndPeriodDirection { get; private set; }

        /// <summary>
        /// Same rules as PreviewStartDate, applied to the end bound.
        /// </summary>
        public System.DateTime? PreviewEndDate { get; private set; }

        #endregion End Date

        #region Filter Activities

        /// <summary>
        /// Whether the chosen attribute is an event column; only then does validation require an
        /// activity for Attribute filters.
        /// </summary>
        public bool IsAttributeEventColumn { get; private set; }

        #endregion Filter Activities

        public List<SuperActivityInfo> ValidActivities { get; private set; }

        public SuperColumn[] ValidAttributes { get; private set; }

        /// <summary>
        /// The option list searched by GetTimeVariable and the mode handlers, so it must be filled
        /// before they run.
        /// </summary>
        public List<TimeVariablesPairs> ValidTimeVariables { get; private set; }

        /// <summary>
        /// Holds only Past and Future.
        /// </summary>
        public List<TimeDirectionEnum> ValidTimeDirectionEnums { get; private set; }

        /// <summary>
        /// SetDefaultValues already reports its own exceptions; this catch covers anything that
        /// escapes it.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                await SetDefaultValues();
            }
            catch (System.Exception exception)
            {
                await OnException.InvokeAsync(exception);
            }
        }

        /// <summary>
        /// Returns the list entry for a variable, or null when the list is missing or has no match.
        /// A null result sends the mode handlers into fixed-date mode.
        /// </summary>
        private TimeVariablesPairs GetTimeVariable(TimeVariableEnum variableEnum)
        {
            return ValidTimeVariables?.FirstOrDefault(x => x.TimeVariable == variableEnum);
        }

        /// <summary>
        /// Does nothing without a case view, because the option lists and the resolved dates are
        /// all derived from it.
        /// </summary>
        private async Task SetDefaultValues()
        {
            try
            {
                if (this.CaseView != null)
                {
                    this.Filter ??= new FilterDate();

                    Validator = new FilterDateValidator();

                    // The option lists come first because the mode handlers below look up entries
                    // in ValidTimeVariables.
                    this.SetValidTimeVariables();

                    await SetValidActivityNames();

                    await SetValidAttributeNames();

                    SetTimeDirectionEnums();

                    switch (SettingsViewState)
                    {
                        case ESettingsViewState.Add:
                            {
                                // Order matters. The mode handler decides fixed date or relative,
                                // and the date handler rebuilds the selection from that mode. The
                                // period handler recreates the selection that the NotUsed mode
                                // left null, so the direction handler has an object to write into.
                                await HandleOnStartDateModeChanged(GetTimeVariable(TimeVariableEnum.NotUsed));
                                await HandleOnStartDateChanged(System.DateTime.Now);
                                await HandleOnStartPeriodChanged(0);
                                await HandleOnStartPeriodDirectionChanged(TimeDirectionEnum.Past);

                                await HandleOnEndDateModeChanged(GetTimeVariable(TimeVariableEnum.NotUsed));
                                await HandleOnEndDateChanged(System.DateTime.Now);
                                await HandleOnEndPeriodChanged(0);
                                await HandleOnEndPeriodDirectionChanged(TimeDirectionEnum.Past);

                                await HandleOnTimeFilterChanged(ETimeFilterType.Contained);

                                break;
                            }
                        case ESettingsViewState.Edit:
                            {
                                // A snapshot of the incoming values. It is needed because the mode
                                // handlers replace Filter's selections and
                                // HandleOnTimeFilterChanged may clear the names before they are
                                // read back. Each mode handler replaces Filter's selection before
                                // any later handler edits it, so the stored originals stay intact.
                                var currentFilter = new FilterDate
                                {
                                    StartDateSelection = Filter.StartDateSelection,
                                    EndDateSelection = Filter.EndDateSelection,
                                    ActivityName = Filter.ActivityName,
                                    AttributeName = Filter.AttributeName,
                                    RemoveFilter = Filter.RemoveFilter,
                                    FilterType = Filter.FilterType
                                };

                                // A missing start bound is loaded exactly as in Add: NotUsed, zero
                                // periods and Past.
                                if (currentFilter.StartDateSelection == null)
                                {
                                    await HandleOnStartDateModeChanged(GetTimeVariable(TimeVariableEnum.NotUsed));
                                    await HandleOnStartDateChanged(System.DateTime.Now);
                                    await HandleOnStartPeriodChanged(0);
                                    await HandleOnStartPeriodDirectionChanged(TimeDirectionEnum.Past);
                                }
                                else
                                {
                                    // A stored selection whose variable is NotUsed opens in
                                    // fixed-date mode: passing null chooses the Date entry, and
                                    // the stored Time then becomes StartDate.
                                    if (currentFilter.StartDateSelection.Variable == TimeVariableEnum.NotUsed)
                                    {
                                        await HandleOnStartDateModeChanged(null);
                                    }
                                    else
                                    {
                                        await HandleOnStartDateModeChanged(GetTimeVariable(currentFilter.StartDateSelection.Variable));
                                    }

                                    // In relative modes this rebuilds the selection with the
                                    // current StartPeriod and direction, and the next two calls
                                    // overwrite them with the stored values.
                                    await HandleOnStartDateChanged(currentFilter.StartDateSelection?.Time ?? System.DateTime.Now);
                                    await HandleOnStartPeriodChanged(currentFilter.StartDateSelection.NumberOfPeriods);
                                    await HandleOnStartPeriodDirectionChanged(currentFilter.StartDateSelection.TimeDirection);
                                }

                                // Same sequence as the start bound, applied to the end bound.
                                if (currentFilter.EndDateSelection == null)
                                {
                                    await HandleOnEndDateModeChanged(GetTimeVariable(TimeVariableEnum.NotUsed));
                                    await HandleOnEndDateChanged(System.DateTime.Now);
                                    await HandleOnEndPeriodChanged(0);
                                    await HandleOnEndPeriodDirectionChanged(TimeDirectionEnum.Past);
                                }
                                else
                                {
                                    if (currentFilter.EndDateSelection.Variable == TimeVariableEnum.NotUsed)
                                    {
                                        await HandleOnEndDateModeChanged(null);
                                    }
                                    else
                                    {
                                        await HandleOnEndDateModeChanged(GetTimeVariable(currentFilter.EndDateSelection.Variable));
                                    }

                                    await HandleOnEndDateChanged(currentFilter.EndDateSelection?.Time ?? System.DateTime.Now);
                                    await HandleOnEndPeriodChanged(currentFilter.EndDateSelection.NumberOfPeriods);
                                    await HandleOnEndPeriodDirectionChanged(currentFilter.EndDateSelection.TimeDirection);
                                }

                                // Applying the type may blank ActivityName and AttributeName. The
                                // stored names and remove flag are therefore restored from the
                                // snapshot afterwards, which overrides both the clearing and the
                                // Events reset.
                                await HandleOnTimeFilterChanged(currentFilter.FilterType);

                                Filter.ActivityName = currentFilter.ActivityName;
                                Filter.AttributeName = currentFilter.AttributeName;
                                Filter.RemoveFilter = currentFilter.RemoveFilter;

                                break;
                            }
                    }

                    // Add leaves AttributeName empty, because the Contained type clears it, so
                    // this only takes effect for an edited filter that names an attribute.
                    if (!string.IsNullOrEmpty(Filter.AttributeName))
                    {
                        IsAttributeEventColumn = this.CaseView.Log.IsEventColumn(Filter.AttributeName);
                    }
                }
            }
            catch (System.Exception exception)
            {
                await OnException.InvokeAsync(exception);
            }
        }

        private void SetTimeDirectionEnums()
        {
            ValidTimeDirectionEnums = new List<TimeDirectionEnum>()
            {
                TimeDirectionEnum.Past,
                TimeDirectionEnum.Future
            };
        }

        /// <summary>
        /// Returns the validator messages followed by this method's own checks; an empty sequence
        /// means valid. If an exception occurs, it goes to OnException and an empty sequence is
        /// returned.
        /// </summary>
        public async Task<IEnumerable<string>> ValidateInputSettings()
        {
            try
            {
                var errors = new List<string>();
                // Rebuilds both selections from the component fields so the validator sees the
                // current UI state rather than whatever the last handler left.
                InitializeStartDateSelection();
                InitializeEndDateSelection();

                var results = Validator.Validate(Filter);

                if (!results.IsValid)
                {
                    errors = results.Errors.Select(e => e.ErrorMessage).ToList();
                }

                // The order check needs both bounds, so an unused (null) bound skips it. Both
                // bounds are resolved to real dates against the case view, so a relative start is
                // compared with a fixed end on equal terms.
                if (Filter.StartDateSelection != null && Filter.EndDateSelection != null)
                {
                    var actualStartDate = FilterDate.GetActualDate(Filter.StartDateSelection, CaseView);
                    var actualEndDate = FilterDate.GetActualDate(Filter.EndDateSelection, CaseView);
                    if (actualStartDate > actualEndDate)
                    {
                        errors.Add("Start date must be less than the end date");
                    }
                }

                // Applies only to Attribute filters on an event column, which is the case where
                // HandleOnTimeFilterChanged keeps ActivityName.
                if (IsAttributeEventColumn && Filter.FilterType == ETimeFilterType.Attribute && string.IsNullOrEmpty(Filter.ActivityName))
                {
                    errors.Add("'Activity Value' must not be empty.");
                }

                return errors;
            }
            catch (System.Exception exception)
            {
                await OnException.InvokeAsync(exception);
            }

            return Enumerable.Empty<string>();
        }

        #region UI Action handlers

        /// <summary>
        /// Example: switching from Attribute to Activity clears AttributeName but keeps
        /// ActivityName, while switching to Contained clears both.
        /// </summary>
        private async Task HandleOnTimeFilterChanged(ETimeFilterType result)
        {
            try
            {
                // ActivityName is kept for both Activity and Attribute,
                // because an event-column attribute is paired with an activity. AttributeName is
                // kept only for Attribute.
                Filter.FilterType = result;

                if (Filter.FilterType != ETimeFilterType.Attribute)
                {
                    Filter.AttributeName = string.Empty;

                    if (Filter.FilterType != ETimeFilterType.Activity)
                    {
                        Filter.ActivityName = string.Empty;
                    }
                }

                // The razor hides the remove checkbox for Events, so the flag
                // is forced off here to avoid a hidden true value.
                if (Filter.FilterType == ETimeFilterType.Events)
                {
                    Filter.RemoveFilter = false;
                }

                await OnValueChanged.InvokeAsync(Filter);
            }
            catch (System.Exception exception)
            {
                await OnException.InvokeAsync(exception);
            }
        }

        /// <summary>
        /// A direction whose numeric value is not positive falls back to Past. Only the field and
        /// the preview change here; Filter.EndDateSelection receives the direction when
        /// InitializeEndDateSelection rebuilds it, or through
        /// HandleOnEndPeriodDirectionAfterChanged.
        /// </summary>
        private async Task HandleOnEndPeriodDirectionChanged(TimeDirectionEnum timeDirection)
        {
            try
            {
                EndPeriodDirection = (int)timeDirection > 0 ? timeDirection : TimeDirectionEnum.Past;
                SetPreviewEndDate();

                await OnValueChanged.InvokeAsync(Filter);
            }
            catch (System.Exception exception)
            {
                await OnException.InvokeAsync(exception);
            }
        }

        /// <summary>
        /// Reads the direction already stored in EndPeriodDirection instead of taking a parameter,
        /// and clamps it the same way. It also writes the direction into the end selection, which
        /// must exist.
        /// </summary>
        private async Task HandleOnEndPeriodDirectionAfterChanged()
        {
            try
            {
                EndPeriodDirection = (int)EndPeriodDirection > 0 ? EndPeriodDirection : TimeDirectionEnum.Past;
                SetPreviewEndDate();
                Filter.EndDateSelection.TimeDirection = EndPeriodDirection;

                await OnValueChanged.InvokeAsync(Filter);
            }
            catch (System.Exception exception)
            {
                await OnException.InvokeAsync(exception);
            }
        }

        /// <summary>
        /// Example: -3 or 0 stores 0, and 4 stores 4. A zero count recreates a missing selection
        /// from the current mode, so the NumberOfPeriods write below has a target; a positive count
        /// expects the selection to exist already.
        /// </summary>
        private async Task HandleOnEndPeriodChanged(int result)
        {
            try
            {
                if (result > 0)
                {
                    EndPeriod = result;
                }
                else
                {
                    EndPeriod = 0;

                    if (Filter?.EndDateSelection == null)
                    {
                        // A mode with no variable, such as the Date entry, yields the enum's
                        // default value here.
                        Filter.EndDateSelection = new DateSelection(EndDateMode.TimeVariable.GetValueOrDefault(), EndPeriod, EndPeriodDirection);
                    }
                }

                SetPreviewEndDate();
                Filter.EndDateSelection.NumberOfPeriods = EndPeriod;

                await OnValueChanged.InvokeAsync(Filter);
            }
            catch (System.Exception exception)
            {
                await OnException.InvokeAsync(exception);
            }
        }

        /// <summary>
        /// Stores the date and rebuilds the end selection from the current mode, so the date takes
        /// effect only in fixed-date mode or when DisableEndDate is set.
        /// </summary>
        private async Task HandleOnEndDateChanged(System.DateTime result)
        {
            try
            {
                EndDate = result;
                InitializeEndDateSelection();

                await OnValueChanged.InvokeAsync(Filter);
            }
            catch (System.Exception exception)
            {
                await OnException.InvokeAsync(exception);
            }
        }

        /// <summary>
        /// Any entry that carries a variable, NotUsed included, starts a fresh selection holding
        /// just that variable. A null entry or the Date entry clears the selection and switches to
        /// fixed-date mode; the selection stays null until the date handler or
        /// InitializeEndDateSelection rebuilds it.
        /// </summary>
        private async Task HandleOnEndDateModeChanged(TimeVariablesPairs timeVariablesPairs)
        {
            try
            {
                if (timeVariablesPairs?.TimeVariable != null)
                {
                    Filter.EndDateSelection = new DateSelection { Variable = timeVariablesPairs.TimeVariable.Value };

                    // Re-resolved from ValidTimeVariables by value, so the field holds the list's
                    // own entry.
                    EndDateMode = ValidTimeVariables.FirstOrDefault(x => x.TimeVariable == timeVariablesPairs.TimeVariable);
                    IsDateSelectedForEndDate = false;
                }
                else
                {
                    Filter.EndDateSelection = null;
                    EndDateMode = ValidTimeVariables.FirstOrDefault(x => x.TimeVariable == null);
                    IsDateSelectedForEndDate = true;
                }
                SetPreviewEndDate();

                await OnValueChanged.InvokeAsync(Filter);
            }
            catch (System.Exception exception)
            {
                await OnException.InvokeAsync(exception);
            }
        }

        /// <summary>
        /// Works like the end variant: uses the field value, clamps non-positive values to Past,
        /// and writes the result into the start selection.
        /// </summary>
        private async Task HandleOnStartPeriodDirectionAfterChanged()
        {
            try
            {
                StartPeriodDirection = (int)StartPeriodDirection > 0 ? StartPeriodDirection : TimeDirectionEnum.Past;
                SetPreviewStartDate();
                Filter.StartDateSelection.TimeDirection = StartPeriodDirection;

                await OnValueChanged.InvokeAsync(Filter);
            }
            catch (System.Exception exception)
            {
                await OnException.InvokeAsync(exception);
            }
        }

        /// <summary>
        /// Unlike the end variant, this also writes the direction into Filter.StartDateSelection,
        /// so the selection must exist. During initialization, HandleOnStartPeriodChanged runs
        /// first to guarantee that.
        /// </summary>
        private async Task HandleOnStartPeriodDirectionChanged(TimeDirectionEnum timeDirection)
        {
            try
            {
                StartPeriodDirection = (int)timeDirection > 0 ? timeDirection : TimeDirectionEnum.Past;
                SetPreviewStartDate();
                Filter.StartDateSelection.TimeDirection = StartPeriodDirection;

                await OnValueChanged.InvokeAsync(Filter);
            }
            catch (System.Exception exception)
            {
                await OnException.InvokeAsync(exception);
            }
        }

        /// <summary>
        /// Same clamping as HandleOnEndPeriodChanged: values below 1 become 0, and a zero count
        /// recreates a missing start selection.
        /// </summary>
        private async Task HandleOnStartPeriodChanged(int result)
        {
            try
            {
                if (result > 0)
                {
                    StartPeriod = result;
                }
                else
                {
                    StartPeriod = 0;

                    if (Filter?.StartDateSelection == null)
                    {
                        Filter.StartDateSelection = new DateSelection(StartDateMode.TimeVariable.GetValueOrDefault(), StartPeriod, StartPeriodDirection);
                    }
                }

                SetPreviewStartDate();
                Filter.StartDateSelection.NumberOfPeriods = StartPeriod;

                await OnValueChanged.InvokeAsync(Filter);
            }
            catch (System.Exception exception)
            {
                await OnException.InvokeAsync(exception);
            }
        }

        /// <summary>
        /// Stores the date and rebuilds the start selection; in relative modes this also resets it
        /// to the current StartPeriod and StartPeriodDirection.
        /// </summary>
        private async Task HandleOnStartDateChanged(System.DateTime result)
        {
            try
            {
                StartDate = result;
                InitializeStartDateSelection();

                await OnValueChanged.InvokeAsync(Filter);
            }
            catch (System.Exception exception)
            {
                await OnException.InvokeAsync(exception);
            }
        }

        /// <summary>
        /// Mirrors HandleOnEndDateModeChanged for the start bound.
        /// </summary>
        private async Task HandleOnStartDateModeChanged(TimeVariablesPairs timeVariablesPairs)
        {
            try
            {
                if (timeVariablesPairs?.TimeVariable != null)
                {
                    Filter.StartDateSelection = new DateSelection { Variable = timeVariablesPairs.TimeVariable.Value };

                    StartDateMode = ValidTimeVariables.FirstOrDefault(x => x.TimeVariable == timeVariablesPairs.TimeVariable);
                    IsDateSelectedForStartDate = false;
                }
                else
                {
                    Filter.StartDateSelection = null;
                    StartDateMode = ValidTimeVariables.FirstOrDefault(x => x.TimeVariable == null);
                    IsDateSelectedForStartDate = true;
                }

                // Only a relative variable other than NotUsed updates the preview.
                SetPreviewStartDate();

                await OnValueChanged.InvokeAsync(Filter);
            }
            catch (System.Exception exception)
            {
                await OnException.InvokeAsync(exception);
            }
        }

        /// <summary>
        /// Gives one of three outcomes: a fixed date from StartDate, null for NotUsed, or a
        /// relative selection from the mode, count and direction. StartDateMode must be set unless
        /// fixed-date mode is on.
        /// </summary>
        private void InitializeStartDateSelection()
        {
            if (IsDateSelectedForStartDate)
            {
                Filter.StartDateSelection = new DateSelection(this.StartDate);
                return;
            }

            if (StartDateMode.TimeVariable == TimeVariableEnum.NotUsed)
            {
                Filter.StartDateSelection = null;
                return;
            }

            Filter.StartDateSelection = new DateSelection(StartDateMode.TimeVariable.GetValueOrDefault(), StartPeriod, StartPeriodDirection);
        }

        /// <summary>
        /// Same as the start version, except that DisableEndDate forces a fixed end date from
        /// EndDate.
        /// </summary>
        private void InitializeEndDateSelection()
        {
            if (IsDateSelectedForEndDate || DisableEndDate)
            {
                Filter.EndDateSelection = new DateSelection(this.EndDate);
                return;
            }

            if (EndDateMode.TimeVariable == TimeVariableEnum.NotUsed)
            {
                Filter.EndDateSelection = null;
                return;
            }

            Filter.EndDateSelection = new DateSelection(EndDateMode.TimeVariable.GetValueOrDefault(), EndPeriod, EndPeriodDirection);
        }

        /// <summary>
        /// The Date entry's null variable is how fixed-date mode is recognised everywhere, while
        /// NotUsed is a real value meaning no bound.
        /// </summary>
        private void SetValidTimeVariables()
        {
            ValidTimeVariables = new List<TimeVariablesPairs>()
            {
                new TimeVariablesPairs("Not Used", TimeVariableEnum.NotUsed),
                new TimeVariablesPairs("Date", null),
                new TimeVariablesPairs("Days", TimeVariableEnum.Days),
                new TimeVariablesPairs("End of Month", TimeVariableEnum.EndOfMonth),
                new TimeVariablesPairs("End of Week", TimeVariableEnum.EndOfWeek),
                new TimeVariablesPairs("End of Year", TimeVariableEnum.EndOfYear),
                new TimeVariablesPairs("Months", TimeVariableEnum.Months),
                new TimeVariablesPairs("Start of Month", TimeVariableEnum.StartOfMonth),
                new TimeVariablesPairs("Start of Week", TimeVariableEnum.StartOfWeek),
                new TimeVariablesPairs("Start of Year", TimeVariableEnum.StartOfYear),
                new TimeVariablesPairs("Weeks", TimeVariableEnum.Weeks),
                new TimeVariablesPairs("Years", TimeVariableEnum.Years)
            };
        }

        /// <summary>
        /// On failure the error is reported and ValidActivities keeps its previous value, which is
        /// null on first load.
        /// </summary>
        private async Task SetValidActivityNames()
        {
            try
            {
                ValidActivities = FilterDate.GetValidActivityInfos(CaseView).ToList();
            }
            catch (System.Exception exception)
            {
                await OnException.InvokeAsync(exception);
            }
        }

        /// <summary>
        /// Changing the attribute always clears ActivityName, so an activity must be chosen again.
        /// A null or empty name leaves IsAttributeEventColumn at its previous value.
        /// </summary>
        private async Task HandleOnAttributeValueChanged(string args)
        {
            try
            {
                Filter.AttributeName = args ?? string.Empty;
                Filter.ActivityName = string.Empty;
                if (!string.IsNullOrEmpty(Filter.AttributeName))
                {
                    IsAttributeEventColumn = this.CaseView.Log.IsEventColumn(Filter.AttributeName);
                }

                await OnValueChanged.InvokeAsync(Filter);
            }
            catch (System.Exception exception)
            {
                await OnException.InvokeAsync(exception);
            }
        }

        /// <summary>
        /// Same error handling as SetValidActivityNames: on failure ValidAttributes keeps its
        /// previous value.
        /// </summary>
        private async Task SetValidAttributeNames()
        {
            try
            {
                ValidAttributes = FilterDate.GetValidDateAttribute(CaseView);
            }
            catch (System.Exception exception)
            {
                await OnException.InvokeAsync(exception);
            }
        }

        #endregion UI Action handlers

        /// <summary>
        /// The condition reduces to a variable that is present and is not NotUsed. The preview is
        /// the date that relative selection resolves to for the case view.
        /// </summary>
        private void SetPreviewStartDate()
        {
            if (StartDateMode != null && (!StartDateMode.TimeVariable.HasValue || StartDateMode.TimeVariable.GetValueOrDefault() != TimeVariableEnum.NotUsed)
                && StartDateMode.TimeVariable.HasValue)
            {
                var dateSelection = new DateSelection(StartDateMode.TimeVariable.GetValueOrDefault(), StartPeriod, StartPeriodDirection);
                PreviewStartDate = FilterDate.GetActualDate(dateSelection, CaseView);
            }
        }

        /// <summary>
        /// Same rule as SetPreviewStartDate, using the end mode, count and direction.
        /// </summary>
        private void SetPreviewEndDate()
        {
            if (EndDateMode != null && (!EndDateMode.TimeVariable.HasValue || EndDateMode.TimeVariable.GetValueOrDefault() != TimeVariableEnum.NotUsed)
                && EndDateMode.TimeVariable.HasValue)
            {
                var dateSelection = new DateSelection(EndDateMode.TimeVariable.GetValueOrDefault(), EndPeriod, EndPeriodDirection);
                PreviewEndDate = FilterDate.GetActualDate(dateSelection, CaseView);
            }
        }

        /// <summary>
        /// Uses the short date pattern "d" of the tenant's culture, or of en-US when no tenant is
        /// set.
        /// </summary>
        private string FormatDate(System.DateTime dateTime)
        {
            var culture = CultureInfo.GetCultureInfo(
                TenantId.HasValue ? GetFormatHelper.GetTenantDateTimeFormatCode(TenantId.Value) : "en-US");
            return dateTime.ToString("d", culture);
        }
    }
}
