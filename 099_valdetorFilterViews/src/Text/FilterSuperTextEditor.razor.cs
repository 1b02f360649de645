using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Text;
using valdetor.Engine.Model.Super;

namespace valdetor.FilterViews.Text
{
    /// <summary>
    /// The Filter Super Text Blazor Front End 
    /// </summary>
    public partial class FilterSuperTextEditor : ValdetorFilterEditorBase
    {
        /// <summary>
        /// Working copy built fresh by SetDefaultValues and returned by GetFilter; the markup binds
        /// straight to its fields.
        /// </summary>
        private FilterSuperText Filter { get; set; }
        private List<SearchSourceEnum> ValidSearchSource { get; set; }
        private List<SourceEnum> ValidSource { get; set; }

        /// <summary>
        /// Initializes the editor with case view and sets default values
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
        /// Sets up default values for the filter based on current settings state and existing block configuration
        /// </summary>
        /// <param name="caseView">The current case view for context</param>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            // A new instance on every call, so a loaded block's values are copied field by field
            // and edits do not touch the stored block's filter.
            Filter = new FilterSuperText();
            SetValidSearchSource();
            SetValidSourceEnum();
            // Any other state leaves the new filter with its type defaults.
            switch (EditorWrapper.SettingsViewState)
            {
                case ESettingsViewState.Add:
                    Filter.SearchText = string.Empty;
                    Filter.SearchSource = SearchSourceEnum.CasesAndEvent;
                    Filter.FilterType = SourceEnum.Event;
                    Filter.CaseSensitive = false;
                    Filter.RemoveFilter = false;
                    break;
                case ESettingsViewState.Edit:
                    // Assumes the existing block is a FilterBlock holding a FilterSuperText;
                    // anything else throws here or on the next line, and OnInitialized passes that
                    // to RaiseException.
                    var existingFilter = ((FilterBlock)EditorWrapper.ExistingBlock).Filter as FilterSuperText;
                    Filter.SearchText = existingFilter.SearchText;
                    // A stored 0 (no source) is shown as CasesAndEvent, the same value the
                    // Add state uses, since 0 is not among ValidSearchSource.
                    if (existingFilter.SearchSource == default(SearchSourceEnum))
                    {
                        Filter.SearchSource = SearchSourceEnum.CasesAndEvent;
                    }
                    else
                    {
                        Filter.SearchSource = existingFilter.SearchSource;
                    }
                    Filter.FilterType = existingFilter.FilterType;
                    Filter.CaseSensitive = existingFilter.CaseSensitive;
                    Filter.RemoveFilter = existingFilter.RemoveFilter;
                    break;
            }
        }

        private void SetValidSourceEnum()
        {
            // Only Event and Case are offered in the Filter Type dropdown.
            ValidSource = new List<SourceEnum>()
            {
                SourceEnum.Event,
                SourceEnum.Case
            };
        }

        /// <summary>
        /// Sets up the valid search sources for the dropdown selection
        /// </summary>
        private void SetValidSearchSource()
        {
            ValidSearchSource = new List<SearchSourceEnum>()
            {
                SearchSourceEnum.Events,
                SearchSourceEnum.Cases,
                SearchSourceEnum.CasesAndEvent
            };
        }

        /// <summary>
        /// Validates the input settings and notifies the parent component
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                // No checks are made: every combination, including empty search text, is reported
                // valid.
                NotifyParent(true);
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

        /// <summary>
        /// Auto-generates title for the filter block
        /// </summary>
        /// <returns>A completed task</returns>
        public override Task AutoGenerateTitle()
        {
            // No title is generated; the task completes at once.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets the block parameters for tooltip display
        /// </summary>
        /// <param name="block">The base block to extract parameters from</param>
        /// <returns>Dictionary of parameter names and values, or an empty dictionary if not a FilterSuperText</returns>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            // A null block, a block that is not a FilterBlock, or another filter type all give an
            // empty dictionary rather than null.
            var filter = (block as FilterBlock)?.Filter as FilterSuperText;
            if (filter != null)
            {
                return new Dictionary<string, object>
                {
                    {"Search Text", filter.SearchText},
                    {"Search Source", filter.SearchSource},
                    {"Filter Type", filter.FilterType},
                    {"Case Sensitive", filter.CaseSensitive},
                    {"Remove Filter", filter.RemoveFilter},
                };
            }

            return new Dictionary<string, object>();
        }
    }
}
