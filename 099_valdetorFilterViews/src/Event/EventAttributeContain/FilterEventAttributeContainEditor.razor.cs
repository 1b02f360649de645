/*
 * Edits a FilterEventAttributeContain, which holds an event column name, a search text and a
 * keep-selected flag. OnInitialized calls SetDefaultValues, which builds a fresh filter and
 * validator and loads the sorted column names. In Add mode it sets the flag to true, and in Edit
 * mode it copies the values from the existing block. The string KeepSelected mirrors the flag for
 * the select control, and OnKeepSelectedChanged parses it back. ValidateInputSettings checks the
 * filter and reports the result to the parent, and GetFilter hands the same instance on.
 */
namespace valdetor.FilterViews.Event.EventAttributeContain
{
    using FluentValidation.Results;
    using valdetor.BlockViews;
    using valdetor.Engine.Blocks;
    using valdetor.Engine.FilterAndCalculator.Filter;
    using valdetor.Engine.FilterAndCalculator.Filter.Event;
    using valdetor.Engine.Model;
    using valdetor.Engine.Model.Super;
    using Super.Components.Select;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public partial class FilterEventAttributeContainEditor : ValdetorFilterEditorBase
    {
        public FilterEventAttributeContain Filter { get; set; }

        public FilterEventAttributeContainValidator FilterValidator { get; set; }

        public string [] EventColumns { get; set; }

        /// <summary>
        /// Text form of the flag, set from bool.TrueString or bool.ToString, so it reads "True" or
        /// "False"; SetDefaultValues keeps it in step with Filter.KeepSelected.
        /// </summary>
        public string KeepSelected { get; set; }

        /// <summary>
        /// Blazor Compenent life cycle function inherited from architecture
        /// </summary>
        protected override void OnInitialized()
        {
            // Failures during setup go to RaiseException rather than escaping the lifecycle
            // method.
            try
            {
                this.SetDefaultValues(this.EditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                base.RaiseException(ex);
            }
        }

        /// <summary>
        /// No title is produced for this filter; the task completes at once.
        /// </summary>
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            // Null when the block is not a FilterBlock or holds another filter type; for example,
            // column "Name" with text "abc" gives the entry "Name Contains" → "abc".
            var filter = (block as FilterBlock)?.Filter as FilterEventAttributeContain;
            return filter != null ? new Dictionary<string, object>()
            {
                {$"{filter.EventColumnName} Contains", filter.SearchForText },
                {"Keep Selected", filter.KeepSelected }
            } : null;
        }


        /// <summary>
        /// Sets default values of the editor properties
        /// </summary>
        /// <param name="caseView">Current Case View</param>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            // A new instance is used even in Edit mode, and fields are copied into it, so edits do
            // not touch the existing block's filter until it is returned.
            this.Filter = new FilterEventAttributeContain();

            this.FilterValidator = new FilterEventAttributeContainValidator();
            this.EventColumns = FilterEventAttribute.GetValidEventColumnNames(this.EditorWrapper.CaseView);
            if (this.EventColumns != null)
            {
                // Sorted in place for display; a null list is left as it is.
                Array.Sort(this.EventColumns);
            }

            switch (this.EditorWrapper.SettingsViewState)
            {
                case ESettingsViewState.Add:
                    this.Filter.KeepSelected = true;
                    this.KeepSelected = bool.TrueString;
                    break;
                case ESettingsViewState.Edit:

                    // Edit mode requires ExistingBlock to be a FilterBlock holding a
                    // FilterEventAttributeContain.
                    FilterEventAttributeContain contain = (this.EditorWrapper.ExistingBlock as FilterBlock).Filter as FilterEventAttributeContain;
                    this.Filter.EventColumnName = contain.EventColumnName;
                    this.Filter.SearchForText = contain.SearchForText;
                    this.Filter.KeepSelected = contain.KeepSelected;
                    this.KeepSelected = contain.KeepSelected.ToString();

                    break;
            }
        }

        /// <summary>
        /// Validates the input values of the editor
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                ValidationResult results = this.FilterValidator.Validate(this.Filter as FilterEventAttributeContain);

                if (!results.IsValid)
                {
                    this.ValidationErrorMessages = results.Errors.Select(failure => failure.ErrorMessage).ToList();
                }

                // The parent is notified whether validation passed or failed.
                base.NotifyParent(results.IsValid);
            }
            catch (Exception ex)
            {
                base.RaiseException(ex);
            }
        }

        private void OnKeepSelectedChanged(string args)
        {
            if (bool.TryParse(args, out var toBool))
            {
                this.Filter.KeepSelected = toBool;
            }
            else
            {
                // Text that bool.TryParse rejects, such as null or "yes", falls back to keeping
                // the selection.
                this.Filter.KeepSelected = true;
            }
        }

        protected override IFilter GetFilter()
        {
            return this.Filter;
        }

    }
}
