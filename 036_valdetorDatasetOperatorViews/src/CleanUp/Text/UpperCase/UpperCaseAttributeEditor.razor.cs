/*
 * Edits an operator that upper-cases one attribute. OnInitialized takes the operator from the
 * wrapper and builds the validator. After the first render, the attribute names that are valid for
 * the wrapper's case view are loaded and a re-render is requested. A change of attribute name is
 * written into the operator, and the operator plus its serialized settings go back to the wrapper
 * before the title is regenerated. ValidateInputSettings gathers the validator's messages and
 * tells the parent whether there were none.
 */
using FluentValidation;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatasetOperatorViews.CleanUp.Text.UpperCase
{
    public partial class UpperCaseAttributeEditor : ValdetorDatasetOperatorEditorBase
    {
        private valdetor.Engine.Enrichment.UpperCaseAttribute Operator { get; set; }
        private IEnumerable<string> ValidAttributeNames { get; set; }
        private UpperCaseAttributeValidator Validator { get; set; }

        protected override void OnInitialized()
        {
            // The `as` cast gives null instead of throwing when the wrapper holds an operator of
            // another type.
            Operator = DatasetOperatorEditorWrapper.Operator as valdetor.Engine.Enrichment.UpperCaseAttribute;
            Validator = new UpperCaseAttributeValidator();
        }

        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (firstRender)
                {
                    // Names are loaded only after the first render, so that render runs while
                    // ValidAttributeNames is still null.
                    SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);

                    // Yields briefly before StateHasChanged is queued through InvokeAsync, so the
                    // names loaded above show up in a second render.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (System.Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            SetValidAttributeNames(caseView);
        }

        private void SetValidAttributeNames(SuperCaseView caseView)
        {
            ValidAttributeNames = valdetor.Engine.Enrichment.UpperCaseAttribute.GetValidAttributeName(caseView);
        }

        public override void ValidateInputSettings()
        {
            // Clearing first stops messages from an earlier validation from piling up.
            ValidationErrorMessages.Clear();

            var ValidationErrors = Validator.Validate(Operator);
            if (!ValidationErrors.IsValid)
            {
                ValidationErrorMessages.AddRange(ValidationErrors.Errors.Select(failure => failure.ErrorMessage));
            }

            // The parent gets true only when no message was collected.
            NotifyParent(!ValidationErrorMessages.Any());

        }

        private void SaveOperator()
        {
            DatasetOperatorEditorWrapper.Operator = Operator;
            // The wrapper keeps both the live object and its serialized text, and both are
            // refreshed on every change.
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        private async Task HandleOnAttributeNameChanged(string value)
        {
            try
            {
                // Title generation runs only after the new name has been saved to the wrapper.
                Operator.AttributeName = value;
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (System.Exception ex)
            {
                RaiseException(ex);
            }
        }
    }
}
