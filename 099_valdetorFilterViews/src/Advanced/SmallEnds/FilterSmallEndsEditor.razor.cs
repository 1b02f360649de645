/*
 * Editor for the small ends filter, where the user sets a start factor and an end factor.
 * SetDefaultValues creates the filter and its validator, seeding both factors with 0.1 when adding
 * or copying them from the existing block when editing. The change handlers parse each input and
 * write it straight into Filter. ValidateInputSettings checks that object, stores any error
 * messages and notifies the parent. GetFilter returns the same object, so initialization must
 * precede validation and retrieval.
 */
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Advanced;
using valdetor.Engine.Model.Super;
using System.Linq;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;

namespace valdetor.FilterViews.Advanced.SmallEnds
{
    /// <summary>
    /// Provides the editor UI to edit the small ends filter. The user specifies the start and end factors
    /// of the filter.
    /// </summary>
    public partial class FilterSmallEndsEditor : ValdetorFilterEditorBase
    {
        #region Properties

        private FilterSmallEnds Filter { get; set; }
        private FilterSmallEndsValidator FilterValidator { get; set; }

        public double StartFactor { get; set; }
        public double EndFactor { get; set; }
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
            // Yields parameters only for a FilterBlock whose filter is FilterSmallEnds; anything
            // else returns null.
            if (fb?.Filter is FilterSmallEnds filter)
            {
                return new System.Collections.Generic.Dictionary<string, object>()
                {
                     { "Start Factor", filter.StartFactor },
                     { "End Factor", filter.EndFactor },
                };
            }

            return null;
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            this.Filter = new FilterSmallEnds();
            this.FilterValidator = new FilterSmallEndsValidator();

            // Only Add and Edit set values. In any other state, both factors stay at 0, which the
            // validator rejects because it requires values strictly above 0.
            switch (this.EditorWrapper.SettingsViewState)
            {
                case ESettingsViewState.Add:
                    // 0.1 lies inside the validator's open interval (0, 1), so a freshly added
                    // filter passes validation unchanged.
                    Filter.StartFactor = 0.1;
                    Filter.EndFactor = 0.1;
                    break;
                case ESettingsViewState.Edit:
                    // Assumes the existing block is a FilterBlock holding FilterSmallEnds;
                    // otherwise the access throws and OnInitialized raises it.
                    var existingFilter = (this.EditorWrapper.ExistingBlock as FilterBlock).Filter as FilterSmallEnds;
                    this.Filter.StartFactor = existingFilter.StartFactor;
                    this.Filter.EndFactor = existingFilter.EndFactor;
                    break;
            }
        }

        /// <inheritdoc />
        public override void ValidateInputSettings()
        {
            try
            {
                // Validates Filter directly, because the change handlers already wrote the user's
                // values into it.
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

        /// <inheritdoc />
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        private void HandleOnStartFactorChanged(ChangeEventArgs args)
        {
            try
            {
                // Parses with the current culture. Null arguments, a null value or unparseable
                // text leave the previous factor unchanged, so typing "abc" keeps the old start
                // factor.
                if (args != null && args.Value !=null && double.TryParse(args.Value.ToString(), out double startFactor))
                {
                    Filter.StartFactor = startFactor;
                }
            }
            catch (Exception error)
            {
                this.RaiseException(error);
            }
        }

        private void HandleOnEndFactorChanged(ChangeEventArgs args)
        {
            try
            {
                // Same parsing rules as the start factor: invalid input is dropped and the prior
                // end factor kept.
                if (args != null && args.Value !=null && double.TryParse(args.Value.ToString(), out double endFactor))
                {
                    Filter.EndFactor = endFactor;
                }
            }
            catch (Exception error)
            {
                this.RaiseException(error);
            }
        }
    }
}
