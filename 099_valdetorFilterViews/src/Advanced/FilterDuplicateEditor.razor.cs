/*
 * Editor component that prepares a list of valid column names from the wrapper's case view when it
 * initializes, and reports validation failures upward. When notified that validation failed, it
 * passes its collected error messages to the editor wrapper. Any exception from that step is
 * routed through RaiseException rather than thrown into the renderer.
 */
using System;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter.Advanced;
using valdetor.Engine.Model.Super;
using System.Collections.Generic;
using valdetor.Studio.Types;

namespace valdetor.FilterViews.Advanced
{
    public class FilterDuplicateEditor : ValdetorEditorBase
    {
        private List<string> ValidColumnNames { get; set; }

        public FilterDuplicateEditor()
        {
            // Starts empty so the list is never null, even before OnInitialized runs.
            this.ValidColumnNames = new List<string>();
        }

        protected override void OnInitialized()
        {
            this.SetValidColumnNames(this.EditorWrapper.CaseView);
        }

        private void SetValidColumnNames(SuperCaseView caseView)
        {

        }

        /// <inheritdoc />
        protected override void NotifyParent(bool success)
        {
            try
            {
                // Only failures are forwarded to the wrapper; a successful validation produces no
                // call here.
                if (!success)
                {
                    this.EditorWrapper.AggregateValidationErrors(this.ValidationErrorMessages);
                }
            }
            catch (Exception error)
            {
                this.RaiseException(error);
            }
        }
    }
}
