/*
 * Code-behind for an editor component that edits the settings of an
 * events-before-or-after-activity filter, plus a FluentValidation validator for those settings. On
 * initialization the editor fills its Filter property from the wrapper's state: a default
 * selection when adding, or a copy of an existing block's filter when editing. Selection changes
 * go through HandleChanged, which clears the second activity for single-activity modes, re-renders
 * and regenerates the title. ValidateInputSettings checks Filter with the validator and reports
 * the outcome to NotifyParent, while GetFilter returns that same Filter instance. GetParameters
 * independently summarises any block's filter as label/value pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using Microsoft.AspNetCore.Components;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.Enrichment;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Activities;

namespace valdetor.FilterViews.Event.EventsBeforeOrAfterActivity
{
    public partial class FilterEventsBeforeOrAfterActivityEditor : ValdetorFilterEditorBase
    {
        /// <summary>
        /// The settings being edited. SetDefaultValues replaces this instance, so earlier
        /// references to it stop tracking the editor.
        /// </summary>
        public FilterEventsBeforeOrAfterActivity Filter { get; set; } = new FilterEventsBeforeOrAfterActivity();
        private FilterEventsBeforeOrAfterActivityValidator FilterValidator { get; set; } = new FilterEventsBeforeOrAfterActivityValidator();
        protected override void OnInitialized()
        {
            try
            {
                // Throws when either EditorWrapper or its CaseView is null. The catch below then
                // hands the exception to RaiseException, and defaults are never set.
                ArgumentNullException.ThrowIfNull(EditorWrapper?.CaseView);

                SetDefaultValues(EditorWrapper.CaseView);

                StateHasChanged();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            // Starting from a fresh instance means any state other than Add or Edit leaves every
            // property at the filter's own defaults.
            Filter = new FilterEventsBeforeOrAfterActivity();

            ArgumentNullException.ThrowIfNull(EditorWrapper, nameof(EditorWrapper));

            switch (EditorWrapper.SettingsViewState)
            {
                case ESettingsViewState.Add:
                    Filter.BeforeOrAfterSelection = BeforeOrAfterEnum.AfterFirstOccurrenceOfActivity;
                    break;
                case ESettingsViewState.Edit:
                    // If the existing block is not a FilterBlock, or its filter is a different
                    // type, Filter stays the fresh instance with no selection copied.
                    var block = EditorWrapper.ExistingBlock as FilterBlock;
                    if (block != null)
                    {
                        var filter = block.Filter as FilterEventsBeforeOrAfterActivity;
                        if (filter != null)
                        {
                            // The four settings are copied field by field onto the new instance,
                            // so edits do not touch the existing block's filter until it is
                            // replaced.
                            Filter.ActivityName = filter.ActivityName;
                            Filter.ActivityName2 = filter.ActivityName2;
                            Filter.BeforeOrAfterSelection = filter.BeforeOrAfterSelection;
                            Filter.RemoveEvents = filter.RemoveEvents;
                        }
                    }
                    StateHasChanged();
                    break;
                default:
                    break;
            }
        }

        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            try
            {
                // A non-filter block or another filter type yields null here and falls through to
                // the empty dictionary at the end.
                var filter = (block as FilterBlock)?.Filter as FilterEventsBeforeOrAfterActivity;
                if (filter != null)
                {
                    switch (filter.BeforeOrAfterSelection)
                    {
                        case BeforeOrAfterEnum.AfterFirstOccurrenceOfActivity:
                        case BeforeOrAfterEnum.After:
                        case BeforeOrAfterEnum.Before:
                        case BeforeOrAfterEnum.BeforeLastOccurrenceOfActivity:
                            // Single-activity modes produce three entries. For example, Before
                            // with a null name gives "Activity Name" = "", "Before or After" =
                            // "Before", and "Remove Events" as the bool's text.
                            return new Dictionary<string, object>
                            {
                                {"Activity Name", filter.ActivityName ?? "" },
                                {"Before or After", $"{filter.BeforeOrAfterSelection}" },
                                {"Remove Events", $"{filter.RemoveEvents}" }
                            };

                        case BeforeOrAfterEnum.Between:
                        case BeforeOrAfterEnum.CaseIDBetweenActivities:
                            // Two-activity modes list both names, with "Between" as a label
                            // holding an empty value. NotApplicable and any unlisted value return
                            // nothing from this switch.
                            return new Dictionary<string, object>
                            {
                                {"First Activity Name", filter.ActivityName ?? "" },
                                {"Second Activity Name", filter.ActivityName2 ?? "" },
                                {"Between", string.Empty },
                                {"Remove Events", $"{filter.RemoveEvents}" }
                            };
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }

            return new Dictionary<string, object>();
        }

        public override void ValidateInputSettings()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(Filter, nameof(Filter));
                ArgumentNullException.ThrowIfNull(FilterValidator, nameof(FilterValidator));

                var validationResult = FilterValidator.Validate(Filter);
                if (!validationResult.IsValid)
                {
                    // Holds one message per failed rule. This assignment happens only on failure,
                    // and NotifyParent still receives the result in both cases.
                    ValidationErrorMessages = validationResult.Errors.Select(failure => failure.ErrorMessage).ToList();
                }

                NotifyParent(validationResult.IsValid);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override IFilter GetFilter()
        {
            ArgumentNullException.ThrowIfNull(Filter, nameof(Filter));
            // Hands back the live edited instance rather than a copy, so later edits in the form
            // affect what the caller holds.
            return Filter;
        }

        public List<SuperActivityInfo> GetValidActivityNames()
        {
            ArgumentNullException.ThrowIfNull(EditorWrapper?.CaseView);
            // The valid activities come from OperatorRemoveActivities for the current case view. A
            // null result throws instead of giving an empty list.
            var validActivitiesArray = OperatorRemoveActivities.GetValidActivities(EditorWrapper.CaseView);
            ArgumentNullException.ThrowIfNull(validActivitiesArray, nameof(validActivitiesArray));

            return validActivitiesArray.ToList();
        }

        private async Task HandleChanged()
        {
            // Selections based on a single activity don't use ActivityName2, so it is cleared
            switch (Filter.BeforeOrAfterSelection)
            {
                case BeforeOrAfterEnum.AfterFirstOccurrenceOfActivity:
                case BeforeOrAfterEnum.After:
                case BeforeOrAfterEnum.Before:
                case BeforeOrAfterEnum.BeforeLastOccurrenceOfActivity:
                    Filter.ActivityName2 = null;
                    break;

                case BeforeOrAfterEnum.Between:
                case BeforeOrAfterEnum.CaseIDBetweenActivities:
                // Two-activity modes need both names, and NotApplicable or unknown values leave
                // both names unchanged.
                case BeforeOrAfterEnum.NotApplicable:
                default:
                    break;
            }

            // The component re-renders first so the cleared second name shows before the title is
            // regenerated.
            StateHasChanged();
            await AutoGenerateTitle();
        }
    }

    public class FilterEventsBeforeOrAfterActivityValidator : AbstractValidator<FilterEventsBeforeOrAfterActivity>
    {
        public FilterEventsBeforeOrAfterActivityValidator()
        {
            // This rule applies in every mode. In Between modes, a null first name therefore fails
            // both this rule and the "First activity required." rule below, giving two messages.
            RuleFor(f => f.ActivityName)
                .NotNull().WithMessage("Activity Name must be selected");

            RuleFor(f => f.BeforeOrAfterSelection)
                .NotNull().WithMessage("Before Or After must be selected");

            RuleFor(f => f.ActivityName)
                .NotNull().WithMessage("First activity required.").When(x => x.BeforeOrAfterSelection == BeforeOrAfterEnum.Between
                    || x.BeforeOrAfterSelection == BeforeOrAfterEnum.CaseIDBetweenActivities);

            // The second name is required only for the two Between modes, matching HandleChanged,
            // which clears it in the single-activity modes.
            RuleFor(f => f.ActivityName2)
                .NotNull().WithMessage("Second activity required.").When(x => x.BeforeOrAfterSelection == BeforeOrAfterEnum.Between
                    || x.BeforeOrAfterSelection == BeforeOrAfterEnum.CaseIDBetweenActivities);

            // Picking the same activity at both ends, for example "A" and "A" with Between
            // selected, fails this rule.
            RuleFor(f => f.ActivityName)
                .NotEqual(x => x.ActivityName2).WithMessage("First and second activity must not be the same.").When(x => x.BeforeOrAfterSelection == BeforeOrAfterEnum.Between
                    || x.BeforeOrAfterSelection == BeforeOrAfterEnum.CaseIDBetweenActivities);
        }
    }
}
