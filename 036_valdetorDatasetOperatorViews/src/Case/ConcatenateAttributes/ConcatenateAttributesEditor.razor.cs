/*
 * Hosts the settings editor for an attribute-concatenation operator. It renders a filter picker, a
 * text input for the new attribute's name and a multi-select of attribute names taken from the
 * case view. The operator instance lives in DatasetOperatorEditorWrapper, and SaveOperator copies
 * it there with its serialized settings after initialization, after each filter change and before
 * validation. The name input and the multi-select only set properties on the local operator, so
 * their edits reach the wrapper's settings text at the next filter change or validation.
 * OnInitialized must run before rendering, because BuildRenderTree draws nothing while Operator is
 * null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;
using valdetor.Engine.FilterAndCalculator.Filter;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;

namespace valdetor.DatasetOperatorViews.Case.ConcatenateAttributes
{
    public class ConcatenateAttributesEditor : ValdetorDatasetOperatorEditorBase
    {
        private OperatorConcatenateAttributes Operator { get; set; }
        private ConcatenateAttributesValidator Validator { get; set; }

        public SuperFilterList FilterList { get; private set; }

        public List<string> ValidAttributeNames { get; set; }
        
        protected override void OnInitialized()
        {
            try
            {
                FilterList = new SuperFilterList();
                Validator = new ConcatenateAttributesValidator();

                // Reuses the wrapper's operator when it already has this type, so reopening the
                // editor keeps earlier choices; a missing operator or one of another type is
                // replaced by a new default one.
                Operator = DatasetOperatorEditorWrapper.Operator as OperatorConcatenateAttributes ?? new OperatorConcatenateAttributes();

                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (System.Exception e)
            {
                RaiseException(e);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            // With a null case view the list stays null, and the attribute multi-select is then
            // left out of the render.
            SetValidAttributeNames(caseView);

            if (Operator.FilterList != null)
            {
                FilterList.LoadSettingsFromText(Operator.FilterListSettings);
            }

            // Writes the operator and its settings text back to the wrapper at once, so a new
            // default operator is stored before the user edits anything.
            SaveOperator();
        }

        private void SetValidAttributeNames(SuperCaseView caseView)
        {
            if (caseView != null)
            {
                ValidAttributeNames = OperatorConcatenateAttributes.GetValidAttributes(caseView).Select(c => c.ColumnName).ToList();
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // Saving first carries edits from the name input and the multi-select, whose
                // callbacks only set properties, into the wrapper before the outcome is passed to
                // the parent.
                SaveOperator();

                ValidationErrorMessages = new();
                var validationResult = Validator.Validate(Operator);
                if (!validationResult.IsValid)
                {
                    ValidationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));
                }
                // The parent is told the settings are valid only when no error message was
                // collected.
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (System.Exception e)
            {
                RaiseException(e);
            }
        }

        private void SaveOperator()
        {
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }
        
        private async Task HandleOnFilterListChanged(SuperFilterList filterList)
        {
            try
            {
                // The component and the operator now hold the same list instance, so the next
                // render passes the changed filters back to SuperFilter.
                FilterList = filterList;
                Operator.FilterList = FilterList;
                
                SaveOperator();

                // Awaited inside the try, so an exception from the title refresh also goes to
                // RaiseException.
                await AutoGenerateTitle();
            }
            catch (System.Exception e)
            {
                RaiseException(e);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Operator == null)
            {
                return;
            }

            // Sequence numbers are fixed literals for each call site, which Blazor's diffing
            // relies on; new components need numbers that do not clash with these.
            builder.OpenComponent<valdetor.BlockViews.CommonViews.Filter.SuperFilter>(0);
            builder.AddComponentParameter(1, "Filters", FilterList);
            builder.AddComponentParameter(2, "CaseView", DatasetOperatorEditorWrapper.CaseView);
            builder.AddComponentParameter(3, "OnFiltersChanged", EventCallback.Factory.Create<SuperFilterList>(this, HandleOnFilterListChanged));
            builder.CloseComponent();

            builder.OpenComponent<ValdetorSimpleInputText>(4);
            builder.AddComponentParameter(5, "LabelText", "New Attribute Name:");
            builder.AddComponentParameter(6, "Value", Operator.NewAttributeName);
            builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Operator.NewAttributeName = value));
            builder.CloseComponent();

            if (ValidAttributeNames != null)
            {
                builder.OpenComponent<ValdetorDropdownTextMulti>(8);
                builder.AddComponentParameter(9, "LabelText", "Attribute Names");
                builder.AddComponentParameter(10, "Items", ValidAttributeNames);
                builder.AddComponentParameter(11, "SelectedItems", Operator.AttributeNames);
                builder.AddComponentParameter(12, "SelectedItemsChanged", EventCallback.Factory.Create<string[]>(this, value => Operator.AttributeNames = value));
                builder.CloseComponent();
            }
        }
    }
}
