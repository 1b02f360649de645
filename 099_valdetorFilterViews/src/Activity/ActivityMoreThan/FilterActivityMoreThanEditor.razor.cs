/*
 * Edits a filter that keeps cases whose activity occurs more than a given count, and shows its
 * settings as name/value pairs. OnInitialized calls SetDefaultValues, which builds a fresh filter
 * and validator and either starts blank (Add) or copies an existing block's filter (Edit). The
 * editor holds KeepSelected inverted from its stored value. ValidateInputSettings flips it back,
 * runs the validator and reports the result through NotifyParent. GetFilter hands the working
 * filter to the base class. Exceptions are passed to RaiseException rather than rethrown.
 */
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Activity;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Select;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.FilterViews.Activity.ActivityMoreThan
{
    public partial class FilterActivityMoreThanEditor : ValdetorFilterEditorBase
    {
        #region Component-specific properties
        /// <summary>
        /// Table of selectable activities, loaded from the case view in both Add and Edit;
        /// GetActivityRowAsString turns one of its rows into display text.
        /// </summary>
        private DataTable ActivityValues
        {
            get;
            set;
        }

        private FilterActivityMoreThanValidator FilterValidator
        {
            get;
            set;
        }

        /// <summary>
        /// Working copy, replaced by a new instance on each SetDefaultValues call, so values set
        /// before that call are lost.
        /// </summary>
        private FilterActivityMoreThan Filter
        {
            get;
            set;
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
        /// Returns null unless the block is a FilterBlock whose filter is a FilterActivityMoreThan;
        /// KeepSelected is reported as stored on the block, not inverted.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            if ((block as FilterBlock)?.Filter is FilterActivityMoreThan filter)
            {
                return new()
                {
                    { "Activity", filter.ActivityValue },
                    { "More Than", filter.MoreThanCount },
                    { "Keep Selected", filter.KeepSelected },
                };
            }

            return null;
        }
        #endregion

        #region Core editor lifecycle methods
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            try
            {
                Filter = new FilterActivityMoreThan();
                FilterValidator = new FilterActivityMoreThanValidator();
                // Any view state other than Add or Edit leaves the new filter at its defaults and
                // ActivityValues unset.
                switch (EditorWrapper.SettingsViewState)
                {
                    case ESettingsViewState.Add:
                        // The empty activity fails the validator's NotEmpty rule until the user
                        // picks one.
                        Filter.MoreThanCount = 0;
                        Filter.ActivityValue = "";
                        ActivityValues = FilterActivityMoreThan.GetValidActivityValues(caseView);
                        break;

                    case ESettingsViewState.Edit:
                        // These casts throw if the existing block is not a FilterBlock holding
                        // this filter type; the catch below passes that to RaiseException.
                        var castBlock = (FilterBlock)EditorWrapper.ExistingBlock;
                        var existingFilter = (FilterActivityMoreThan)castBlock.Filter;
                        // Checked after the casts, so a null case view stops the load before any
                        // value is copied.
                        ArgumentNullException.ThrowIfNull(caseView, nameof(caseView));
                        ActivityValues = FilterActivityMoreThan.GetValidActivityValues(caseView);
                        Filter.MoreThanCount = existingFilter.MoreThanCount;
                        Filter.ActivityValue = existingFilter.ActivityValue;
                        OnActivityValueChanged(Filter.ActivityValue);
                        // Inverted on load; ValidateInputSettings flips it back before validation,
                        // so the two must stay paired.
                        Filter.KeepSelected = !existingFilter.KeepSelected;
                        break;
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
        private void OnActivityValueChanged(string e)
        {
            try
            {
                // Null and empty input both leave ActivityValue as an empty string, never null.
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
        #endregion

        #region Editor interface implementation methods
        private string GetActivityRowAsString(DataRow row)
        {
            try
            {
                // Column 2 is a fraction scaled to percent: "0.1234" gives 12.34, shown as "Name |
                // x | 12.34%". A value that does not parse as a double throws.
                double value = (double.Parse(row.ItemArray[2].ToString()) * 100);
                return $"{row.ItemArray[0]} | {row.ItemArray[1]} | {String.Format("{0:n2}%", value)}";
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }

            // Reached only after a failure, so the caller gets an empty label.
            return string.Empty;
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // Restores the stored meaning of KeepSelected. A failed run flips it back, so the
                // editor keeps its inverted value for the next attempt.
                Filter.KeepSelected = !Filter.KeepSelected;
                var validationResult = FilterValidator.Validate(Filter);
                if (!validationResult.IsValid)
                {
                    Filter.KeepSelected = !Filter.KeepSelected;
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

        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }
        #endregion
    }

    /// <summary>
    /// Rules: an activity must be chosen and the count must be zero or more.
    /// </summary>
    internal class FilterActivityMoreThanValidator : AbstractValidator<FilterActivityMoreThan>
    {
        public FilterActivityMoreThanValidator()
        {
            RuleFor(c => c.ActivityValue).NotNull().NotEmpty();
            RuleFor(c => c.MoreThanCount).GreaterThanOrEqualTo(0);
            RuleFor(c => c.KeepSelected).NotNull();
        }
    }
}
