using FluentValidation;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Super.Components.Select;

namespace valdetor.DatasetOperatorViews.CleanUp.Text.AttributeSetDisplayName
{
    /// <summary>
    /// Represents the editor for setting the display name of an attribute.
    /// </summary>
    public class AttributeSetDisplayNameEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// Represents the names of attributes that are valid for setting the display name.
        /// </summary>
        private IEnumerable<string> ValidAttributeNames { get; set; }

        /// <summary>
        /// Represents the Operator object that is used to set the display name of an attribute.
        /// </summary>
        private OperatorAttributeSetDiplayName Operator { get; set; }

        /// <summary>
        /// Represents the validator instance used for validating the AttributeSetDisplayName.
        /// </summary>
        /// <remarks>
        /// The Validator property is of type AttributeSetDisplayNameValidator.
        /// It is used to validate the input settings for setting the display name of an attribute in the AttributeSetDisplayNameEditor class.
        /// </remarks>
        private AttributeSetDisplayNameValidator Validator { get; set; }

        /// <summary>
        /// Represents the behavior when the AttributeSetDisplayNameEditor is initialized.
        /// </summary>
        /// <remarks>
        /// This method sets the default values for the editor based on the values of the `DatasetOperatorEditorWrapper.CaseView`.
        /// </remarks>
        protected override void OnInitialized()
        {
            // An exception while setting up the validator or the operator is passed to
            // RaiseException instead of being thrown out of the component.
            try
            {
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
            Validator = new AttributeSetDisplayNameValidator();
            // Reuses the wrapper's operator when it has the right type; nothing reaches the
            // wrapper until the first change is made.
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorAttributeSetDiplayName;
            if (Operator == null)
            {
                Operator = new OperatorAttributeSetDiplayName();
            }
        }

        /// <summary>
        /// Validates the input settings of the AttributeSetDisplayNameEditor.
        /// </summary>
        /// <remarks>
        /// This method validates the input settings of the AttributeSetDisplayNameEditor by checking if they meet the required criteria.
        /// It uses the Validator to validate the Operator and generates validation error messages if the input settings are not valid.
        /// The validation error messages are saved in the ValidationErrorMessages property.
        /// Finally, the method notifies the parent component of the validity of the input settings.
        /// </remarks>
        public override void ValidateInputSettings()
        {
            try
            {
                ValidationErrorMessages = new List<string>();
                // This validator defines no rules, so the result is always valid and the parent is
                // always told the settings are usable.
                var result = Validator.Validate(Operator);
                if (!result.IsValid)
                {
                    ValidationErrorMessages.AddRange(result.Errors.Select(failure => failure.ErrorMessage));
                }

                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (System.Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Sets the valid attribute names for the AttributeSetDisplayNameEditor
        /// </summary>
        /// <param name="caseView">The Super CaseView object</param>
        private void SetValidAttributeNames(Engine.Model.Super.SuperCaseView caseView)
        {
            // ReSharper disable once InvertIf
            if (caseView != null)
            {
                var columns = caseView.Log.GetAllColumns();
                if (columns != null)
                {
                    // Only calculated and hidden columns are excluded. Case id, activity and time
                    // columns remain selectable, unlike in the rename editor.
                    ValidAttributeNames = columns
                        .Where(c => !c.IsCalculated && !c.Hidden)
                        .Select(c => c.ColumnName).ToList();
                }
            }
        }

        /// <summary>
        /// Saves the operator settings.
        /// </summary>
        /// <remarks>
        /// This method saves the operator settings by updating the DatasetOperatorEditorWrapper 
        /// with the updated operator and settings.
        /// </remarks>
        private void SaveOperator()
        {
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        private async Task HandleOnAttributeNameChanged(string value)
        {
            try
            {
                Operator.AttributeName = value;
                // Saves before generating the title, so the title reflects the newly chosen
                // attribute.
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (System.Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleOnNewAttributeDisplayNameChanged(ChangeEventArgs args)
        {
            try
            {
                // A change event without a value leaves the stored display name and the wrapper
                // settings as they were.
                if (args != null && args.Value != null)
                {
                    // An empty input is stored as an empty string, and with no validation rules it
                    // is also accepted.
                    Operator.NewAttributeDisplayName = $"{args.Value}";
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (System.Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Renders the attribute selector and the input for the new display name.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Operator != null)
            {
                if (ValidAttributeNames != null)
                {
                    // Without a case view or any columns, only the display-name input is rendered.
                    builder.OpenElement(0, "div");
                    builder.AddMarkupContent(1, "<span>Attribute Name</span>");
                    builder.OpenComponent<SuperSelect<string>>(2);
                    builder.AddComponentParameter(3, "Value", Operator.AttributeName);
                    builder.AddComponentParameter(4, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, HandleOnAttributeNameChanged));
                    builder.AddAttribute(5, "ChildContent", (RenderFragment)(optionsBuilder =>
                    {
                        foreach (var attributeName in ValidAttributeNames)
                        {
                            // The options carry no value attribute, so the selected value is the
                            // column name shown as the option text.
                            optionsBuilder.OpenElement(6, "option");
                            optionsBuilder.AddContent(7, attributeName);
                            optionsBuilder.CloseElement();
                        }
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                // Sequence numbers go on from 8 so they stay in a fixed order whether or not the
                // selector above is rendered.
                builder.OpenElement(8, "div");
                builder.AddMarkupContent(9, "<label for=\"newAttributeDisplayName\">New Attribute Display Name:</label>");
                builder.OpenElement(10, "input");
                builder.AddAttribute(11, "type", "text");
                builder.AddAttribute(12, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                builder.AddAttribute(13, "id", "newAttributeDisplayName");
                builder.AddAttribute(14, "value", Operator.NewAttributeDisplayName);
                builder.AddAttribute(15, "onchange",
                    EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNewAttributeDisplayNameChanged));
                builder.CloseElement();
                builder.CloseElement();
            }
        }
    }
}
