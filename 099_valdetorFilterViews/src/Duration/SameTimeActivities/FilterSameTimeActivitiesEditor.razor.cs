using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter.Duration;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;

namespace valdetor.FilterViews.Duration.SameTimeActivities
{
    /// <summary>
    /// Editor for the FilterSameTimeActivities filter.
    /// Provides UI for configuring the filter to find or remove cases with activities at the same timestamp.
    /// </summary>
    public partial class FilterSameTimeActivitiesEditor : ValdetorEditorBase
    {
        /// <summary>
        /// The filter being edited.
        /// </summary>
        public FilterSameTimeActivities Filter { get; set; }

        /// <summary>
        /// Creates the filter before first render; the markup shows nothing while Filter is null.
        /// Errors are passed to RaiseException instead of escaping the lifecycle method.
        /// </summary>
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
        /// A null block, a block that is not a FilterBlock, or a filter of another type all give an
        /// empty dictionary.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            if ((block as FilterBlock)?.Filter is FilterSameTimeActivities filter)
            {
                return new Dictionary<string, object>
                {
                    { "Remove", filter.RemoveFilter }
                };
            }
            return new Dictionary<string, object>();
        }

        protected override void NotifyParent(bool success)
        {
            try
            {
                if (success)
                {
                    var filterBlock = new FilterBlock
                    {
                        Filter = Filter
                    };
                    EditorWrapper.SetValidBlock(filterBlock);
                }
                else
                {
                    EditorWrapper.AggregateValidationErrors(ValidationErrorMessages);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// caseView is not read; the only setting is copied from the existing block in edit mode,
        /// else it starts at the filter's own default.
        /// </summary>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            Filter = new FilterSameTimeActivities();
            if (EditorWrapper.SettingsViewState == ESettingsViewState.Edit && (EditorWrapper.ExistingBlock as FilterBlock)?.Filter is FilterSameTimeActivities existing)
            {
                Filter.RemoveFilter = existing.RemoveFilter;
            }
        }

        /// <summary>
        /// The only setting is a checkbox, so nothing can be rejected and success is always
        /// reported.
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                NotifyParent(true);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        public override System.Threading.Tasks.Task AutoGenerateTitle()
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
