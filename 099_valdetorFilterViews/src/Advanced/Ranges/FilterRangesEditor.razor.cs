/*
 * Editor for the ranges filter, where the user types lower and upper bounds as percentages on a
 * 0–100 scale while the FilterRanges object stores them as fractions on a 0–1 scale. OnInitialized
 * builds a fresh filter and validator through SetDefaultValues. In edit mode, it also loads the
 * existing block's values, multiplied by 100 for display. ValidateInputSettings divides the typed
 * values by 100 into the filter, runs FilterRangesValidator, keeps its error messages and notifies
 * the parent. GetFilter then hands out that same filter object, so SetDefaultValues must have run
 * before validation or retrieval, or Filter is null.
 */
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Advanced;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Extensions;
using System.Linq;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using valdetor.Super.Components.Select;
using valdetor.SuperLogging;

namespace valdetor.FilterViews.Advanced.Ranges
{
    /// <summary>
    /// Provides the editor UI to have the user enter the lower and upper range percentages and the range type
    /// of the ranges filter.
    /// </summary>
    public partial class FilterRangesEditor : ValdetorFilterEditorBase
    {
        #region Properties

        private FilterRanges Filter { get; set; }
        private FilterRangesValidator FilterValidator { get; set; }

        /// <summary>
        /// Bound to the input in percent units, for example 25 for a quarter, and only copied into
        /// Filter during validation.
        /// </summary>
        public double LowerRangePercent { get; set; }
        public double UpperRangePercent { get; set; }

        #endregion

        /// <inheritdoc />
        protected override void OnInitialized()
        {
            try
            {
                this.SetDefaultValues(this.EditorWrapper.CaseView);
            }
            catch (Exception error)
            {
                this.RaiseException(error);
            }
        }

        /// <inheritdoc />
        public override System.Collections.Generic.Dictionary<string, object> GetParameters(BaseBlock block)
        {
            FilterBlock fb = block as FilterBlock;
            // Returns parameters only for a FilterBlock holding a FilterRanges; a non-filter block
            // or another filter type falls through to null.
            if (fb?.Filter is FilterRanges filter)
            {
                // The "P" format renders the stored fraction as a percentage, so 0.25 is shown as
                // 25 percent in the culture's format.
                return new System.Collections.Generic.Dictionary<string, object>()
                {
                     { "Lower Range", filter.LowerRangePercent.ToString("P") },
                     { "Upper Range", filter.UpperRangePercent.ToString("P") },
                     { "Type", filter.ERangeType.GetEnumName() }
                };
            }

            return null;
        }

        /// <inheritdoc />
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            this.Filter = new FilterRanges();
            this.FilterValidator = new FilterRangesValidator();

            // In edit mode, the existing block is expected to be a FilterBlock holding a
            // FilterRanges; otherwise the member access throws, and OnInitialized passes that to
            // RaiseException. In add mode, both percentages stay at 0 and the range type keeps the
            // new filter's default.
            if (this.EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
            {
                var existingFilter = (this.EditorWrapper.ExistingBlock as FilterBlock).Filter as FilterRanges;
                // Converts stored fractions back to display percentages, for example 0.25 becomes
                // 25.
                this.LowerRangePercent = existingFilter.LowerRangePercent * 100;
                this.UpperRangePercent = existingFilter.UpperRangePercent * 100;
                this.Filter.ERangeType = existingFilter.ERangeType;
            }
        }

        /// <inheritdoc />
        public override void ValidateInputSettings()
        {
            try
            {
                // Converts percent input to the fractions the validator bounds by 0 to 1, for
                // example 25 becomes 0.25 and 150 becomes 1.5, which then fails.
                this.Filter.LowerRangePercent = LowerRangePercent / 100;
                this.Filter.UpperRangePercent = UpperRangePercent / 100;
                ValidationResult result = this.FilterValidator.Validate(this.Filter);
                if (!result.IsValid)
                {
                    this.ValidationErrorMessages = result.Errors.Select(failure => failure.ErrorMessage).ToList();
                }
                this.NotifyParent(result.IsValid);
            }
            catch (Exception error)
            {
                this.RaiseException(error);
            }
        }

        /// <inheritdoc />
        protected override IFilter GetFilter()
        {
            return Filter;
        }

        private void HandleOnRangeTypeChanged(string args)
        {
            try
            {
                // A string that does not parse as an ERangeType is ignored, so the previous range
                // type stays in place.
                if (Enum.TryParse(args, out ERangeType rangeType))
                {
                    Filter.ERangeType = rangeType;
                }
            }
            catch (Exception error)
            {
                this.RaiseException(error);
            }
        }

        /// <inheritdoc />
        public override Task AutoGenerateTitle()
        {
            // No title is generated for this filter; the task completes immediately.
            return Task.CompletedTask;
        }
    }
}
