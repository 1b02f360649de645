using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.ProcessSpecific.AccountsPayable;
using valdetor.Engine.FilterAndCalculator.Filter.Time;
using valdetor.Engine.Model.Super;

namespace valdetor.FilterViews.ProcessSpecific.AccountsPayable.DiscountDate
{
    /// <summary>
    /// User interface component for configuring the filter discount date settings
    /// </summary>
    public partial class FilterDiscountDateEditor : ValdetorFilterEditorBase
    {
        /// <summary>
        /// Working copy built by SetDefaultValues and returned by GetFilter; the markup reads and
        /// writes it through the change handlers.
        /// </summary>
        private FilterDiscountDate Filter { get; set; }
        /// <summary>
        /// A list of possible search types
        /// </summary>
        private IEnumerable<DeadlineSearchType> DeadlineSearchTypes { get; set; }

        /// <summary>
        /// Initializes the editor with case view and sets default values
        /// </summary>
        protected override void OnInitialized()
        {
            // Failures during setup, such as a Loaded block of another type, go to RaiseException.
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
        /// Auto-generates title for the filter block
        /// </summary>
        /// <returns>A completed task</returns>
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets the block parameters for tooltip display
        /// </summary>
        /// <param name="block">The base block to extract parameters from</param>
        /// <returns>Dictionary of parameter names and values, or null if not a FilterDiscountDate</returns>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            var filter = (block as FilterBlock)?.Filter as FilterDiscountDate;
            // Null when the block is not a FilterBlock holding a FilterDiscountDate. RemoveFilter
            // is shown as a word: true gives "Removed", false gives "Kept".
            return filter == null ? null : new Dictionary<string, object>
            {
                { "Search Type", filter.SearchType },
                { "Cases", filter.RemoveFilter ? "Removed" : "Kept"},
            };
        }

        /// <summary>
        /// Sets up default values for the filter based on current settings state and existing block configuration
        /// </summary>
        /// <param name="caseView">The current case view for context</param>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            Filter = new FilterDiscountDate();
            SetDeadlineSearchTypes();
            // Any other state leaves SearchType and RemoveFilter at the new instance's values.
            switch (EditorWrapper.SettingsViewState)
            {
                case ESettingsViewState.Add:
                    // RemoveFilter keeps the new instance's value.
                    Filter.SearchType = DeadlineSearchType.ActivityTimeGreaterThan;
                    break;
                case ESettingsViewState.Edit:
                    // Assumes the existing block is a FilterBlock holding a FilterDiscountDate;
                    // otherwise this line or the next throws.
                    var existingFilter = ((FilterBlock)EditorWrapper.ExistingBlock).Filter as FilterDiscountDate;
                    Filter.SearchType = existingFilter.SearchType;
                    Filter.RemoveFilter = existingFilter.RemoveFilter;
                    break;
            }
            // Notifies the parent once during setup, before any edit.
            ValidateInputSettings();
        }

        /// <summary>
        /// Validates the input settings and notifies the parent component
        /// </summary>
        public override void ValidateInputSettings()
        {
            // No validator is used here, so every setting is reported valid and no error messages
            // are set.
            NotifyParent(true);
        }

        protected override IFilter GetFilter()
        {
            return Filter;
        }

        /// <summary>
        /// Initializes DeadlineSearchTypes with the available search type options
        /// </summary>
        private void SetDeadlineSearchTypes()
        {
            // The runtime array is DeadlineSearchType[], so the cast succeeds and lists every
            // member in ascending order of value.
            DeadlineSearchTypes = Enum.GetValues(typeof(DeadlineSearchType)) as IEnumerable<DeadlineSearchType>;
        }

        private void HandleOnSearchTypeChanged(string args)
        {
            try
            {
                // Text that does not parse, such as the empty value, leaves SearchType unchanged.
                if (Enum.TryParse(args, out DeadlineSearchType searchType))
                {
                    Filter.SearchType = searchType;
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void HandleOnRemoveFilterChanged(ChangeEventArgs args)
        {
            try
            {
                // A checkbox change carries a bool; "True" or "False" parse, and anything else
                // leaves RemoveFilter unchanged.
                if (args != null && args.Value != null && bool.TryParse(args.Value.ToString(), out bool value))
                {
                    Filter.RemoveFilter = value;
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
    }
}
