/*
 * Lets a user set up a text replacement on one attribute by picking the attribute from a dropdown,
 * entering the original and new text, and choosing whether case is ignored. On initialization it
 * reuses the ReplaceAttributeText held by the editor wrapper or creates a new one, then writes it
 * back together with its serialized settings. The input callbacks only change the in-memory
 * operator. The wrapper's settings string is serialized again each time validation runs, and
 * validation then tells the parent whether the input is valid.
 */
using FluentValidation;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Engine.EnrichmentAPI;

namespace valdetor.DatasetOperatorViews.CleanUp.Text.Replace
{
    /// <summary>
    /// Operator editor used to create or edit the Replace Attribute Text operator
    /// </summary>
    public class ReplaceAttributeTextEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// Stays null when no case view is supplied, and then the attribute dropdown is not
        /// rendered.
        /// </summary>
        private List<string> ValidAttributeNames { get; set; }

        private ReplaceAttributeText Operator { get; set; }

        private ReplaceAttributeTextValidator Validator { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                // Operator must be assigned before SetDefaultValuesOnInitialized runs, because its
                // SaveOperator call reads Operator.SaveSettingsToString and would fail on null.
                Validator = new ReplaceAttributeTextValidator();
                // If the wrapper holds no operator or one of another type, the cast yields null
                // and a fresh default operator is used instead.
                Operator = DatasetOperatorEditorWrapper.Operator as ReplaceAttributeText ?? new ReplaceAttributeText();
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (System.Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void SetDefaultValuesOnInitialized(Engine.Model.Super.SuperCaseView caseView)
        {
            SetValidAttributeNames(caseView);
            // Writing back at once means a newly created operator is stored in the wrapper before
            // the user edits anything.
            SaveOperator();
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // Serializes first because the ValueChanged callbacks only mutate the operator and
                // never save it; without this step the wrapper's settings string could lag behind
                // what the inputs show.
                SaveOperator();
                ValidationErrorMessages = new List<string>();
                var result = Validator.Validate(Operator);
                if (!result.IsValid)
                {
                    ValidationErrorMessages.AddRange(result.Errors.Select(failure => failure.ErrorMessage));
                }

                // The parent receives true only when the validator produced no failure messages.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (System.Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Sets the list of valid attribute names from the operator
        /// </summary>
        /// <param name="caseView">The caseview object</param>
        private void SetValidAttributeNames(Engine.Model.Super.SuperCaseView caseView)
        {
            // ReSharper disable once InvertIf
            if (caseView != null)
            {
                // Which columns qualify is decided by the operator type's GetValidColumns; only
                // their names are kept for the dropdown.
                ValidAttributeNames = ReplaceAttributeText.GetValidColumns(caseView).Select(p => p.ColumnName).ToList();
            }
        }

        /// <summary>
        /// Save the operator to the Dataset Operator Editor Wrapper
        /// </summary>
        private void SaveOperator()
        {
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        /// <summary>
        /// Renders the attribute dropdown, the text inputs and the ignore case checkbox
        /// </summary>
        /// <param name="builder">The render tree builder</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Operator != null)
            {
                // The text inputs and checkbox still render when the attribute list is missing.
                if (ValidAttributeNames != null)
                {
                    builder.OpenComponent<ValdetorDropdownTextSingle>(0);
                    builder.AddComponentParameter(1, "LabelText", "Attribute Name");
                    builder.AddComponentParameter(2, "Items", ValidAttributeNames);
                    builder.AddComponentParameter(3, "SelectedItem", Operator.AttributeName);
                    builder.AddComponentParameter(4, "SelectedItemChanged",
                        EventCallback.Factory.Create<string>(this, value => Operator.AttributeName = value));
                    builder.CloseComponent();
                }

                // Sequence numbers are fixed literals, so the renderer can match each component
                // across re-renders.
                builder.OpenComponent<ValdetorSimpleInputText>(5);
                builder.AddComponentParameter(6, "LabelText", "Original Text");
                builder.AddComponentParameter(7, "Value", Operator.OriginalText);
                builder.AddComponentParameter(8, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => Operator.OriginalText = value));
                builder.CloseComponent();

                builder.OpenComponent<ValdetorSimpleInputText>(9);
                builder.AddComponentParameter(10, "LabelText", "New Text");
                builder.AddComponentParameter(11, "Value", Operator.NewText);
                builder.AddComponentParameter(12, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => Operator.NewText = value));
                builder.CloseComponent();

                builder.OpenComponent<ValdetorSimpleInputCheckbox>(13);
                builder.AddComponentParameter(14, "LabelText", "Ignore Case");
                builder.AddComponentParameter(15, "Value", Operator.IgnoreCase);
                builder.AddComponentParameter(16, "ValueChanged",
                    EventCallback.Factory.Create<bool>(this, value => Operator.IgnoreCase = value));
                builder.CloseComponent();
            }
        }
    }
}
