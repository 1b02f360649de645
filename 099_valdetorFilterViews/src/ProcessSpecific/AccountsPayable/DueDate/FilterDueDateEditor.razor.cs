using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.ProcessSpecific.AccountsPayable;
using valdetor.Engine.FilterAndCalculator.Filter.Time;
using valdetor.Engine.Model.Super;
using FluentValidation.Results;

namespace valdetor.FilterViews.ProcessSpecific.AccountsPayable.DueDate
{
    /// <summary>
    /// Component used to find cases involving the AccountsPayable.DueDate attribute
    /// </summary>
    public partial class FilterDueDateEditor : ValdetorFilterEditorBase
    {
        private FilterDueDate Filter { get; set; }
        private IEnumerable<DeadlineSearchType> SearchTypes { get; set; }
        /// <summary>
        /// Created fresh in SetDefaultValues along with Filter.
        /// </summary>
        private FilterDueDateValidator FilterValidator { get; set; }

        /// <summary>
        /// Initializes the editor with case view and sets default values
        /// </summary>
        protected override void OnInitialized()
        {
            // Failures during setup, such as a Loaded block of another type, go to RaiseException
            // instead of escaping the lifecycle method.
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
        /// Sets up default values for the filter based on current settings state and existing block configuration
        /// </summary>
        /// <param name="caseView">The current case view for context</param>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            Filter = new FilterDueDate();
            FilterValidator = new FilterDueDateValidator();
            // Enum.GetValues returns a DeadlineSearchType array, so the cast gives every member in
            // ascending order of value; the markup blanks the select when SearchType is not among
            // them.
            SearchTypes = Enum.GetValues(typeof(DeadlineSearchType)) as IEnumerable<DeadlineSearchType>;
            switch (EditorWrapper.SettingsViewState)
            {
                case ESettingsViewState.Add:
                    // RemoveFilter keeps the new instance's value.
                    Filter.SearchType = DeadlineSearchType.ActivityTimeGreaterThan;
                    break;
                case ESettingsViewState.Edit:
                    // Assumes the existing block is a FilterBlock holding a FilterDueDate;
                    // otherwise this line or the next throws.
                    var existingFilter = ((FilterBlock)EditorWrapper.ExistingBlock).Filter as FilterDueDate;
                    Filter.SearchType = existingFilter.SearchType;
                    Filter.RemoveFilter = existingFilter.RemoveFilter;
                    break;
            }
            // Runs during setup so the parent learns the validity before any edit.
            ValidateInputSettings();
        }

        /// <summary>
        /// Validates the input settings and notifies the parent component
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                ValidationResult result = FilterValidator.Validate(Filter);
                // Messages are set only on failure; a valid result leaves the list as it was.
                if (!result.IsValid)
                {
                    ValidationErrorMessages = result.Errors.Select(failure => failure.ErrorMessage).ToList();
                }
                NotifyParent(result.IsValid);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Gets the block parameters for tooltip display
        /// </summary>
        /// <param name="block">The base block to extract parameters from</param>
        /// <returns>Always null, as this filter provides no tooltip parameters</returns>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            // Null, not an empty dictionary, so callers must handle null for this editor.
            return null;
        }

        protected override IFilter GetFilter()
        {
            return Filter;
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
                // A checkbox change carries a bool, so ToString gives "True" or "False", which
                // bool.TryParse accepts; any other value leaves the flag unchanged.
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

    internal class FilterDueDateValidator : AbstractValidator<FilterDueDate>
    {
        public FilterDueDateValidator()
        {
            // The only rule; RemoveFilter is not checked.
            RuleFor(filter => filter.SearchType).NotNull();
        }
    }
}
