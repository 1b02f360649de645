/*
 * Lets a user configure a FilterRemoveActivityIfSimilarTime by writing straight into one filter
 * instance: two dropdowns set the activity to remove and the activity to compare, and a text box
 * sets a threshold in days. OnInitialized creates the filter and validator, then SetDefaultValues
 * fills the dropdown lists and either clears the filter (Add) or copies an existing block's filter
 * (Edit). Picking an activity in one dropdown rebuilds the other dropdown's list without it, and a
 * typed number becomes a TimeSpan on the filter. ValidateInputSettings checks the same instance
 * and tells the parent whether it passed.
 */
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Time;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.FilterViews;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.FilterViews.Time.RemoveActivityIfSimilarTime
{
    /// <summary>
    /// Editor for FilterRemoveActivityIfSimilarTime: two activity dropdowns that exclude each
    /// other's choice, plus a numeric threshold in days.
    /// </summary>
    public class FilterRemoveActivityIfSimilarTimeEditor : ValdetorFilterEditorBase
    {
        #region Private Properties

        /// <summary>
        /// Items of the first dropdown: every valid activity except the current compare choice.
        /// </summary>
        private List<string> ValidActivitiesToRemove { get; set; }

        private List<string> ValidActivitiesToCompare { get; set; }

        /// <summary>
        /// The one instance the dropdown bindings and threshold handlers write into; GetFilter
        /// returns it, so what is validated and saved is exactly what was edited.
        /// </summary>
        private FilterRemoveActivityIfSimilarTime Filter { get; set; }
        private FilterRemoveActivityIfSimilarTimeValidator Validator { get; set; }

        #endregion Private Properties

        /// <summary>
        /// Units offered for the threshold; GetTimeUnits fills it with Day alone.
        /// </summary>
        public List<TimeSpanDurationTypeEnum> AllDurationTypes { get; private set; }

        /// <summary>
        /// Shown as the text of the unit button.
        /// </summary>
        public TimeSpanDurationTypeEnum TimeSpanUnit { get; set; }

        /// <summary>
        /// Threshold as a number of days, the one unit shown; it is converted with
        /// TimeSpan.FromDays, so 2 means two days.
        /// </summary>
        public double DurationThreshold { get; set; }
        #region Protected Methods

        protected override void OnInitialized()
        {
            // Both objects must exist before SetDefaultValues runs, since it reads and writes
            // Filter.
            Filter = new FilterRemoveActivityIfSimilarTime();
            Validator = new FilterRemoveActivityIfSimilarTimeValidator();
            SetDefaultValues(EditorWrapper.CaseView);
        }

        public override Dictionary<string, object> GetParameters(Engine.Blocks.BaseBlock block)
        {
            try
            {
                // If the block is not a FilterBlock the cast yields null and reading Filter
                // throws, which is caught below; if it holds another filter type, filter is null
                // and the empty dictionary is returned.
                var filter = (block as Engine.Blocks.FilterBlock).Filter as FilterRemoveActivityIfSimilarTime;
                if (filter != null)
                {
                    return new Dictionary<string, object>
                    {

                        {"Activity to Remove", filter.ActivityToRemove },
                        {"Activity to Compare", filter.ActivityToCompareTo  },
                        {"Duration Threshold", filter.DurationThreshold  },


                    };
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
            return new Dictionary<string, object>();
        }

        public override Task AutoGenerateTitle()
        {
            // Completes at once without setting any title.
            return Task.CompletedTask;
        }

        protected override IFilter GetFilter()
        {
            return Filter;
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            try
            {
                // The lists are built first so the dropdowns have items as soon as rendering is
                // allowed.
                SetValidActivities(caseView);
                GetTimeUnits();
                // Day is the only unit GetTimeUnits offers, so the threshold is typed and shown
                // in days.
                TimeSpanUnit = TimeSpanDurationTypeEnum.Day;


                switch (EditorWrapper.SettingsViewState)
                {
                    case BlockViews.ESettingsViewState.Add:
                        // A new filter starts with no remove activity, no compare activity and a
                        // zero threshold; the DurationThreshold box keeps its default 0, which
                        // matches.
                        Filter.ActivityToRemove = string.Empty;
                        Filter.ActivityToCompareTo = null;
                        Filter.DurationThreshold = TimeSpan.Zero;
                        break;

                    case BlockViews.ESettingsViewState.Edit:
                        var filter = (EditorWrapper.ExistingBlock as Engine.Blocks.FilterBlock).Filter as Engine.FilterAndCalculator.Filter.Time.FilterRemoveActivityIfSimilarTime;
                        Filter.DurationThreshold = filter.DurationThreshold;
                        // Copies the stored threshold back into the input box in days, e.g. a
                        // 2-day threshold shows as 2.
                        DurationThreshold = Filter.DurationThreshold.TotalDays;
                        // ActivityToRemove falls back to an empty string while ActivityToCompareTo
                        // may stay null; the list builders treat both alike because they test with
                        // IsNullOrWhiteSpace.
                        Filter.ActivityToCompareTo = filter?.ActivityToCompareTo;
                        Filter.ActivityToRemove = filter?.ActivityToRemove ?? string.Empty;
                        break;
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // Cleared first so messages from an earlier run do not linger after the input is
                // corrected.
                ValidationErrorMessages.Clear();

                var result = Validator.Validate(Filter);
                if (!result.IsValid)
                {
                    ValidationErrorMessages.AddRange(result.Errors.Select(e => e.ErrorMessage));
                }

                // Passes true only when the validator reported no errors.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }

            #endregion Protected Methods
        }

        private void SetValidActivities(SuperCaseView caseView)
        {
            SetValidActivitiesToRemove(caseView);
            SetValidActivitiesToCompare(caseView);
        }
        private void SetValidActivitiesToRemove(SuperCaseView caseView)
        {
            // ToList gives a fresh copy, so Remove alters only this dropdown's list. Remove drops
            // only the first match, e.g. activities A, B, C with compare set to B leave A, C.
            var validActivities = FilterRemoveActivityIfSameDay.GetValidActivities(caseView).ToList();
            if (!string.IsNullOrWhiteSpace(Filter.ActivityToCompareTo))
            {
                validActivities.Remove(Filter.ActivityToCompareTo);
            }
            this.ValidActivitiesToRemove = validActivities;
        }
        private void SetValidActivitiesToCompare(SuperCaseView caseView)
        {
            var validActivities = FilterRemoveActivityIfSameDay.GetValidActivities(caseView).ToList();
            if (!string.IsNullOrWhiteSpace(Filter.ActivityToRemove))
            {
                validActivities.Remove(Filter.ActivityToRemove);
            }
            this.ValidActivitiesToCompare = validActivities;
        }

        /// <summary>
        /// Reads Filter.ActivityToRemove rather than args, so the entry left out of the compare
        /// list is whatever the filter holds when this runs.
        /// </summary>
        private void HandleOnActivityToRemoveChanged(string args)
        {
            try
            {
                SetValidActivitiesToCompare(EditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Mirror of the handler above: rebuilds the remove list from Filter.ActivityToCompareTo.
        /// </summary>
        private void HandleOnActivityToCompareChanged(string args)
        {
            try
            {
                SetValidActivitiesToRemove(EditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

     
        private void GetTimeUnits()
        {
            AllDurationTypes = new List<TimeSpanDurationTypeEnum>{
                TimeSpanDurationTypeEnum.Day };
        }

        public void HandleTimeSpanChanged(TimeSpanDurationTypeEnum timespanType)
        {
            TimeSpanUnit = timespanType;
            // Recomputes the stored threshold from DurationThreshold, read in days, the one
            // unit offered.
            Filter.DurationThreshold = TimeSpan.FromDays(DurationThreshold);

        }

        public void HandleTimeValueChanged(ChangeEventArgs args)
        {
            // Parses with the current culture; text that is not a number leaves both
            // DurationThreshold and the filter unchanged.
            if (double.TryParse((string)$"{args.Value}", out double result))
            {
                DurationThreshold = result;
                // Routes through HandleTimeSpanChanged so the filter's TimeSpan is recomputed with
                // the current unit.
                HandleTimeSpanChanged(TimeSpanUnit);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Renders nothing until SetDefaultValues has produced both lists and the filter
            // exists.
            if (ValidActivitiesToRemove == null || ValidActivitiesToCompare == null || Filter == null)
            {
                return;
            }

            // Sequence numbers are fixed constants so Blazor can match elements across renders
            // when diffing.
            builder.OpenComponent<ValdetorDropdownTextSingle>(0);
            builder.AddComponentParameter(1, "LabelText", "Activity to Remove");
            builder.AddComponentParameter(2, "Items", ValidActivitiesToRemove);
            builder.AddComponentParameter(3, "OnSelectedItemChanged", EventCallback.Factory.Create<string>(this, HandleOnActivityToRemoveChanged));
            builder.AddComponentParameter(4, "SelectedItem", Filter.ActivityToRemove);
            // Two-way binding: the dropdown writes its choice straight into the filter.
            builder.AddComponentParameter(5, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, value => Filter.ActivityToRemove = value));
            builder.CloseComponent();

            builder.OpenComponent<ValdetorDropdownTextSingle>(6);
            builder.AddComponentParameter(7, "LabelText", "Activity to Compare");
            builder.AddComponentParameter(8, "Items", ValidActivitiesToCompare);
            builder.AddComponentParameter(9, "OnSelectedItemChanged", EventCallback.Factory.Create<string>(this, HandleOnActivityToCompareChanged));
            builder.AddComponentParameter(10, "SelectedItem", Filter.ActivityToCompareTo);
            builder.AddComponentParameter(11, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, value => Filter.ActivityToCompareTo = value));
            builder.CloseComponent();

            // Literal markup is emitted unchanged; the whitespace in it only mirrors the layout of
            // the markup it stands for.
            builder.AddMarkupContent(12, "<label for=\"activityToCompare\">Duration Threshold</label>\r\n    ");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tw-flex tw-items-stretch tw-flex-1 tw-space-x-2");

            builder.OpenElement(15, "input");
            builder.AddAttribute(16, "type", "text");
            builder.AddAttribute(17, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
            builder.AddAttribute(18, "id", "SearchText");
            builder.AddAttribute(19, "placeholder", "Enter a numeric value");
            // Displays days. Because the event is onchange, the value is committed only when
            // the field loses focus or Enter is pressed.
            builder.AddAttribute(20, "value", DurationThreshold);
            builder.AddAttribute(21, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => HandleTimeValueChanged(args)));
            builder.CloseElement();

            builder.AddMarkupContent(22, "\r\n\r\n        ");

            // The button only shows the current unit in its span; no click handler is attached
            // here.
            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "class", "tw-flex tw-space-x-2 tw-items-center tw-px-2 tw-rounded tw-bg-gray-200");
            builder.AddAttribute(25, "type", "button");
            builder.AddAttribute(26, "data-toggle", "dropdown");
            builder.AddAttribute(27, "aria-haspopup", "true");
            builder.AddAttribute(28, "aria-expanded", "false");
            builder.OpenElement(29, "span");
            builder.AddContent(30, TimeSpanUnit);
            builder.CloseElement();
            builder.AddMarkupContent(31, "\r\n            <i class=\"fas fa-caret-down tw-text-sm\"></i>");
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
