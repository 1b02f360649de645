/*
 * Builds and validates the settings for a deadline filter in a Blazor editor. On initialization a
 * new FilterDeadline and its validator are created, and the editor fills three pick lists: sorted
 * activity names, sorted valid time column names and every DeadlineSearchType value. In Edit mode
 * the existing filter's fields are then copied in. ValidateInputSettings checks the edited Filter
 * with FluentValidation and reports pass or fail to the parent. GetFilter hands back that same
 * instance, and GetParameters summarizes a saved block's filter as label/value pairs.
 */
using FluentValidation;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Time;
using valdetor.Engine.Model.Super;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace valdetor.FilterViews.Time
{
    public partial class FilterDeadlineEditor : ValdetorFilterEditorBase
    {
        /// <summary>
        /// A fresh instance is created on every SetDefaultValues call; in Edit mode values are
        /// copied into it field by field, so edits never touch the existing block's filter object.
        /// </summary>
        private FilterDeadline Filter { get; set; }
        private List<string> ActivityNames { get; set; }
        private List<string> AttributeTimeNames { get; set; }
        private List<DeadlineSearchType> DeadlineSearchTypes { get; set; }
        private FilterDeadlineValidator Validator { get; set; }

        /// <summary>
        /// Any exception from loading defaults is routed to RaiseException instead of escaping the
        /// component lifecycle.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                SetDefaultValues(EditorWrapper.CaseView);
            }
            catch( Exception exception )
            {
                RaiseException( exception );
            }
        }

        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// A null block, a non-FilterBlock or a filter of another type all yield an empty
        /// dictionary; otherwise RemoveFilter true is shown as "Removed" and false as "Kept".
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            var existingBlock = block as FilterBlock;
            var existingFilter = existingBlock?.Filter as FilterDeadline;

            if( existingFilter != null )
            {
                return new Dictionary<string, object>
                {
                    { "Activity", existingFilter.ActivityName },
                    { "Attribute Time Name", existingFilter.AttributeTimeName },
                    { "Search Type", existingFilter.SearchType },
                    { "Cases", existingFilter.RemoveFilter ? "Removed" : "Kept" }
                };
            }
            else
            {
                return new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// Filter and Validator must exist before the switch assigns fields, and the pick lists are
        /// filled first so the view has options in either state; any other view state keeps the
        /// constructor defaults.
        /// </summary>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            Filter = new FilterDeadline();
            Validator = new FilterDeadlineValidator();
            SetActivityNames( caseView );
            var columns = FilterDeadline.GetValidTimeColumns( caseView );
            SetAttributeTimeNames( columns );
            SetDeadlineSearchTypes();

            switch( EditorWrapper.SettingsViewState )
            {
                case ESettingsViewState.Add:
                    Filter.SearchType = DeadlineSearchType.ActivityTimeGreaterThan;
                    // Empty names make the validator's NotEmpty rules fail until the user picks an
                    // activity and a time attribute.
                    Filter.ActivityName = string.Empty;
                    Filter.AttributeTimeName = string.Empty;
                    break;
                case ESettingsViewState.Edit:
                    // Edit state requires ExistingBlock to be a FilterBlock holding a
                    // FilterDeadline; anything else ends in an exception that OnInitialized passes
                    // to RaiseException.
                    var block = EditorWrapper.ExistingBlock as FilterBlock;
                    var existingFilter = block.Filter as FilterDeadline;
                    Filter.ActivityName = existingFilter.ActivityName;
                    Filter.AttributeTimeName = existingFilter.AttributeTimeName;
                    Filter.SearchType = existingFilter.SearchType;
                    Filter.RemoveFilter = existingFilter.RemoveFilter;
                    break;
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // A new list per call keeps messages from an earlier run from lingering;
                // NotifyParent receives true only when no failure was added.
                ValidationErrorMessages = new List<string>();
                var validationResult = Validator.Validate( Filter );

                if( !validationResult.IsValid )
                {
                    ValidationErrorMessages.AddRange( validationResult.Errors.Select(
                        failure => failure.ErrorMessage ) );
                }

                NotifyParent( !ValidationErrorMessages.Any() );
            }
            catch( Exception exception )
            {
                RaiseException( exception );
            }
        }

        protected override IFilter GetFilter()
        {
            return Filter;
        }

        private void SetActivityNames( SuperCaseView caseView )
        {
            try
            {
                // DisplayName wins whenever it is not null, even if empty; for example a null
                // DisplayName with ActivityName "Ship" yields "Ship".
                var activityText = FilterDeadline.GetValidActivityInfos( caseView ).Select( info => new { info, name = ( info.DisplayName != null ? info.DisplayName : info.ActivityName ) } ).Select( a => a.name );

                ActivityNames = activityText.OrderBy( p => p ).ToList();
            }
            catch( Exception exception )
            {
                RaiseException( exception );
            }
        }

        private void SetAttributeTimeNames( IEnumerable<SuperColumn> columns )
        {
            try
            {
                // Names come from the columns FilterDeadline.GetValidTimeColumns picked for the
                // case view and are sorted by the default string comparer.
                var sortedColumns = columns.OrderBy( column => column.ColumnName )
                    .Select( column => column.ColumnName );
                AttributeTimeNames = sortedColumns.ToList();
            }
            catch( Exception exception )
            {
                RaiseException( exception );
            }
        }

        private void SetDeadlineSearchTypes()
        {
            // Lists every defined enum value in the order Enum.GetValues returns them.
            DeadlineSearchTypes = Enum.GetValues<DeadlineSearchType>().ToList();
        }
    }

    /// <summary>
    /// Both names must be non-empty (null, "" and whitespace fail NotEmpty); for SearchType,
    /// Cascade Stop skips IsInEnum once NotNull fails, and IsInEnum rejects integers cast to the
    /// enum that match no defined member.
    /// </summary>
    internal class FilterDeadlineValidator : AbstractValidator<FilterDeadline>
    {
        public FilterDeadlineValidator()
        {
            RuleFor( filter => filter.ActivityName ).NotEmpty();
            RuleFor( filter => filter.AttributeTimeName ).NotEmpty();

            RuleFor( filter => filter.SearchType ).Cascade( CascadeMode.Stop ).NotNull().IsInEnum();
        }
    }
}
