/*
 * Edits a filter that keeps cases lacking a chosen activity, with the activity name as its only
 * setting. OnInitialized calls SetDefaultValues, which creates a fresh filter and validator and,
 * in Edit mode, copies the activity from the existing block's filter. ValidateInputSettings checks
 * that an activity is set, stores the error messages on failure and reports the outcome through
 * NotifyParent. GetFilter exposes the working filter.
 */
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.Enrichment;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Activity;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Select;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.FilterViews.Activity.ActivityNotPresent
{
    public partial class FilterActivityNotPresentEditor : ValdetorFilterEditorBase
    {
        #region Component-specific properties
        private FilterActivityNotPresent Filter
        {
            get;
            set;
        }

        private FilterActivityNotPresentValidator FilterValidator
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the same case view that OnInitialized passes into SetDefaultValues.
        /// </summary>
        private SuperCaseView GetCaseView()
        {
            return EditorWrapper.CaseView;
        }
        #endregion

        #region UI event handlers and lifecycle methods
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
        #endregion

        #region UI rendering and helper methods
        /// <summary>
        /// Returns null for any block that is not a FilterBlock carrying this filter type;
        /// otherwise one "Activity" entry.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            if ((block as FilterBlock)?.Filter is FilterActivityNotPresent filter)
            {
                return new()
                {
                    { "Activity", filter.ActivityValue },
                };
            }

            return null;
        }
        #endregion

        #region Core editor lifecycle methods
        /// <summary>
        /// Unlike its sibling editor this method has no handler of its own; a failed cast or null
        /// value here goes to the catch in OnInitialized.
        /// </summary>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            Filter = new FilterActivityNotPresent();
            FilterValidator = new FilterActivityNotPresentValidator();
            switch (EditorWrapper.SettingsViewState)
            {
                case ESettingsViewState.Add:
                    // Starts empty so validation fails until an activity is chosen.
                    Filter.ActivityValue = "";
                    break;

                case ESettingsViewState.Edit:
                    var castBlock = (FilterBlock)EditorWrapper.ExistingBlock;
                    var existingFilter = (FilterActivityNotPresent)castBlock.Filter;
                    Filter.ActivityValue = existingFilter.ActivityValue;
                    // ToString throws when the stored activity is null, ending the load through
                    // OnInitialized's handler.
                    OnActivityValueChanged(Filter.ActivityValue.ToString());
                    break;
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                var validationResult = FilterValidator.Validate(Filter);
                if (!validationResult.IsValid)
                {
                    ValidationErrorMessages = validationResult.Errors.Select(failure => failure.ErrorMessage).ToList();
                    NotifyParent(validationResult.IsValid);
                }
                else
                {
                    NotifyParent(validationResult.IsValid);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override IFilter GetFilter()
        {
            return Filter;
        }
        #endregion

        #region Component event handlers and modal methods
        /// <summary>
        /// Same layout as the more-than editor: column 2 times 100 with two decimals, so "0.5"
        /// becomes "50.00%". On a parse or index failure it returns "INVALID DATA" after raising
        /// the exception.
        /// </summary>
        private string GetActivityRowAsString(System.Data.DataRow row)
        {
            try
            {
                double value = (double.Parse(row.ItemArray[2].ToString()) * 100);
                return $"{row.ItemArray[0]} | {row.ItemArray[1]} | {String.Format("{0:n2}%", value)}";
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }

            return "INVALID DATA";
        }

        /// <summary>
        /// Null or empty input is stored as an empty string, which the validator then rejects.
        /// </summary>
        private void OnActivityValueChanged(string e)
        {
            try
            {
                if (!string.IsNullOrEmpty(e))
                {
                    Filter.ActivityValue = e;
                }
                else
                {
                    Filter.ActivityValue = "";
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }
        #endregion
    }

    /// <summary>
    /// One rule: the activity must be neither null nor empty.
    /// </summary>
    internal class FilterActivityNotPresentValidator : AbstractValidator<FilterActivityNotPresent>
    {
        public FilterActivityNotPresentValidator()
        {
            RuleFor(c => c.ActivityValue).NotNull().NotEmpty();
        }
    }
}
