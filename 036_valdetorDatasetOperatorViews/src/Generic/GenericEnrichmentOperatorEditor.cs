/*
 * Editor for an operator with no dedicated input form: on initialization it moves the wrapper to
 * advanced settings and passes any exception to RaiseException, and its validation reports success
 * to the parent.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.BlockViews;
using valdetor.ComponentBus;
using valdetor.Engine.Model.Super;

namespace valdetor.DatasetOperatorViews.Generic
{
    public class GenericEnrichmentOperatorEditor : ValdetorDatasetOperatorEditorBase
    {
        protected override void OnInitialized()
        {
            try
            {
				DatasetOperatorEditorWrapper.SwitchToAdvancedSettings();
            }
            catch (Exception exception)
            {
                RaiseException(exception, "D:\\Agents\\N_Net8_1\\_work\\2\\s\\valdetor.Studio\\valdetor.DatasetOperatorViews\\Generic\\GenericEnrichmentOperatorEditor.razor.cs", "OnInitialized");
            }
        }

        public override void ValidateInputSettings()
        {
            // Nothing is checked here, so NotifyParent always receives true.
            var isValid = true;

            NotifyParent(isValid);
        }

        /// <summary>
        /// Left empty, so no default values are written into the case view.
        /// </summary>
        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
        }
    }
}
