using System.Collections.Generic;
using System.Threading.Tasks;
using valdetor.Engine.Model.Super;
using valdetor.Engine.FilterAndCalculator.Filter.Time;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Shared.Extensions;
using valdetor.Engine.Blocks;
using FluentValidation;
using System.Linq;

using System;
namespace valdetor.FilterViews.Time.Period
{
    /// <summary>
    /// Represents a filter period editor that allows the user to configure filter settings for periods.
    /// </summary>
    public partial class FilterPeriodEditor : ValdetorFilterEditorBase
    {
        /// <summary>
        /// Gets or sets the filter period used by the component.
        /// </summary>
        /// <remarks>
        /// The filter period determines the time period for filtering data. It is represented by the <see cref="FilterPeriod"/> class.
        /// </remarks>
        public FilterPeriod Filter { get; set; }

        /// <summary>
        /// Gets or sets the filter validator for FilterPeriod.
        /// </summary>
        /// <remarks>
        /// This property is used to specify the validator for validating the FilterPeriod object.
        /// </remarks>
        public FilterPeriodValidator FilterValidator { get; set; }

        /// <summary>
        /// Gets the names of all activities.
        /// </summary>
        /// <value>
        /// An enumerable collection of activity names.
        /// </value>
        /// <remarks>
        /// This property retrieves the names of all activities in the system.
        /// </remarks>
        public IEnumerable<string> ActivityNames { get; private set; }

        /// <summary>
        /// Called when the component is initialized.
        /// </summary>
        /// <remarks>
        /// This method is called when the component is initialized and performs the following actions:
        /// - Sets the default values for the component using the CaseView from the EditorWrapper.
        /// </remarks>
        protected override void OnInitialized()
        {
            try
            {
                SetDefaultValues(EditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Does not generate a title for this filter.
        /// </summary>
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Retrieves the parameters for a specific block.
        /// </summary>
        /// <param name="block">The block for which to retrieve the parameters.</param>
        /// <returns>A dictionary containing the parameters for the block, or null if the filter is not a FilterPeriod.</returns>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            // Only a FilterBlock whose filter is a FilterPeriod yields parameters. Any other
            // filter type returns null so the caller can skip the summary.
            if ((block as FilterBlock).Filter is not FilterPeriod filter)
            {
                return null;
            }

            var parameters = new Dictionary<string, object>()
            {
                { "Number of Periods", filter.NumberOfPeriods },
                { "Filter Type", filter.FilterType.GetEnumName() },
                { "Period Type", filter.PeriodType.GetEnumName() },
                { "Only Completed Periods", filter.OnlyCompletedPeriods }
            };

            // The Add defaults leave the activity empty, so the key appears only when an activity
            // was actually chosen.
            if (!string.IsNullOrEmpty(filter.ActivityName))
            {
                parameters.Add("Activity Name", filter.ActivityName);
            }

            // Shown as "Removed" or "Kept" rather than the raw boolean.
            parameters.Add("Cases", filter.RemoveFilter ? "Removed" : "Kept");

            return parameters;
        }

        /// <summary>
        /// Sets the default values for the filter period based on the current settings view state.
        /// </summary>
        /// <param name="caseView">The SuperCaseView instance.</param>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            // A fresh FilterPeriod is built even in Edit mode and the fields are copied in one by
            // one. Changes made in the editor therefore never touch the existing block's filter.
            Filter = new FilterPeriod();
            FilterValidator = new FilterPeriodValidator();
            SetActivityNames(caseView.Rows);
            // Any other view state keeps whatever a new FilterPeriod holds by default.
            switch (EditorWrapper.SettingsViewState)
            {
                // RemoveFilter is not set here, so it keeps the FilterPeriod default.
                case BlockViews.ESettingsViewState.Add:
                    {
                        Filter.NumberOfPeriods = 12;
                        Filter.FilterType = ETimeFilterType.Contained;
                        Filter.PeriodType = FilterPeriodEnum.PeriodMonth;
                        Filter.ActivityName = string.Empty;
                        Filter.OnlyCompletedPeriods = false;
                        break;
                    }
                case BlockViews.ESettingsViewState.Edit:
                    {
                        // This assumes the existing block is a FilterBlock holding a FilterPeriod.
                        // Otherwise a null dereference is thrown and reaches RaiseException
                        // through OnInitialized.
                        var existingFilter = (EditorWrapper.ExistingBlock as FilterBlock).Filter as FilterPeriod;

                        Filter.FilterType = existingFilter.FilterType;
                        Filter.PeriodType = existingFilter.PeriodType;
                        Filter.NumberOfPeriods = existingFilter.NumberOfPeriods;
                        Filter.ActivityName = existingFilter.ActivityName;
                        Filter.RemoveFilter = existingFilter.RemoveFilter;
                        Filter.OnlyCompletedPeriods = existingFilter.OnlyCompletedPeriods;
                        break;
                    }
            }
        }

        /// <summary>
        /// Validates the input settings of the FilterPeriodEditor component.
        /// </summary>
        /// <remarks>
        /// This method validates the input filter using the FilterValidator. If the validation fails, the error messages
        /// are stored in the ValidationErrorMessages collection. Finally, the parent component is notified of the
        /// validation result.
        /// </remarks>
        public override void ValidateInputSettings()
        {
            try
            {
                var validationResult = FilterValidator.Validate(Filter);

                // Messages are replaced only on failure. A passing validation leaves the list as
                // it was.
                if (!validationResult.IsValid)
                {
                    ValidationErrorMessages = validationResult.Errors.Select(failure => failure.ErrorMessage).ToList();
                }

                // The parent is notified on every run, valid or not.
                NotifyParent(validationResult.IsValid);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Retrieves the filter object.
        /// </summary>
        /// <returns>The filter object.</returns>
        protected override IFilter GetFilter()
        {
            return Filter;
        }

        /// <summary>
        /// Sets the activity names based on the provided rows.
        /// </summary>
        /// <param name="rows">The rows containing the SuperCaseRow objects.</param>
        private void SetActivityNames(IEnumerable<SuperCaseRow> rows)
        {
            try
            {
                // The query is deferred. This try only covers building it, so errors from rows or
                // events surface later, when the markup enumerates ActivityNames on each render.
                // Events A, B, A yield the sorted distinct names "A", "B".
                ActivityNames = rows.SelectMany(row => row.Events, (row, r) => new { row, r })
                    .GroupBy(a => a.r.Activity, a => a.r)
                    .OrderBy(activityGroup => activityGroup.Key)
                    .Select(activityGroup => activityGroup.Key);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Called when the time filter is changed in the editor.
        /// </summary>
        /// <param name="args">The new time filter value as a string.</param>
        /// <remarks>
        /// This method is triggered when the time filter is changed in the editor. It attempts to parse the new value as an
        /// ETimeFilterType and updates the Filter property accordingly. It also resets the ActivityName property to an empty
        /// string.
        /// </remarks>
        private void OnTimeFilterChanged(string args)
        {
            try
            {
                // An unparseable value leaves FilterType unchanged, but the activity below is
                // still cleared.
                if (Enum.TryParse(args, out ETimeFilterType filterType))
                {
                    Filter.FilterType = filterType;
                }

                // Clearing on every type change stops an earlier choice from carrying over. The
                // validator then requires a new activity whenever the Activity type is selected.
                Filter.ActivityName = string.Empty;
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Invoked when the period selection changes.
        /// </summary>
        /// <param name="args">The new selected period as a string.</param>
        /// <remarks>
        /// This method is called when the period selection changes. It parses the input string into a FilterPeriodEnum value and updates
        /// the PeriodType property of the Filter object accordingly. If the new period type is not Weeks, it resets the OnlyCompletedPeriods property
        /// of the Filter object to false.
        /// </remarks>
        private void OnPeriodChanged(string args)
        {
            try
            {
                if (Enum.TryParse(args, out FilterPeriodEnum filterPeriod))
                {
                    Filter.PeriodType = filterPeriod;
                }

                // This checks the resulting PeriodType, so the flag is cleared for any non-week
                // period even when parsing failed.
                if (Filter.PeriodType != FilterPeriodEnum.PeriodWeek)
                {
                    Filter.OnlyCompletedPeriods = false;
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Handles the event when the number of periods is changed.
        /// </summary>
        /// <param name="args">The event arguments containing the new value of the number of periods.</param>
        /// <remarks>
        /// This method is triggered when the number of periods is changed. It parses the new value from the event arguments and sets it as the
        /// NumberOfPeriods property of the Filter object, if the parsing is successful. If an exception occurs during the execution of this method,
        /// the exception is caught and the RaiseException method is called to handle it.
        /// </remarks>
        private void HandleOnNumberOfPeriodsChanged(Microsoft.AspNetCore.Components.ChangeEventArgs args)
        {
            try
            {
                // Non-numeric or empty input keeps the previous count. The 1 to 1200 range is
                // enforced only by the validator, not here.
                if (args != null && args.Value != null && int.TryParse(args.Value.ToString(), out var numberOfPeriods))
                {
                    Filter.NumberOfPeriods = numberOfPeriods;
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Handles the event when the activity name is changed.
        /// </summary>
        /// <param name="args">The new activity name.</param>
        /// <remarks>
        /// This method is called when the activity name is changed. It sets the ActivityName property of the Filter object to the new activity name.
        /// </remarks>
        private void HandleOnActivityNameChanged(string args)
        {
            try
            {
                // Null or empty is accepted here and is rejected by the validator only when
                // FilterType is Activity.
                Filter.ActivityName = args;
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Handles the event when the "Only Completed Periods" flag is changed.
        /// </summary>
        /// <param name="args">The event arguments containing the new value of the flag.</param>
        /// <remarks>
        /// This method is called when the "Only Completed Periods" flag is changed.
        /// It sets the value of the "OnlyCompletedPeriods" property of the Filter object to the new value.
        /// 
        /// If an exception occurs during the execution of this method, it is caught and passed to the RaiseException method for handling.
        /// </remarks>
        private void HandleOnOnlyCompletedPeriodsChanged(Microsoft.AspNetCore.Components.ChangeEventArgs args)
        {
            try
            {
                // Blazor passes the checkbox state as a bool, whose ToString gives "True" or
                // "False". bool.TryParse accepts both regardless of case.
                if (args != null && args.Value != null && bool.TryParse(args.Value.ToString(), out var completedPeriod))
                {
                    Filter.OnlyCompletedPeriods = completedPeriod;
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Handles the event when the "Remove Filter" checkbox is changed.
        /// </summary>
        /// <param name="args">The event arguments containing the new value of the checkbox.</param>
        /// <remarks>
        /// This method is called when the "Remove Filter" checkbox is changed.
        /// It updates the value of the "RemoveFilter" property in the Filter object based on the new value of the checkbox.
        /// </remarks>
        private void HandleOnRemoveFilterChanged(Microsoft.AspNetCore.Components.ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null && bool.TryParse(args.Value.ToString(), out var removeFilter))
                {
                    Filter.RemoveFilter = removeFilter;
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
    }
}
