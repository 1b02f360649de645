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

namespace valdetor.DatasetOperatorViews.CleanUp.Text.Rename
{
    /// <summary>
    /// Editor used to create or edit the rename-attribute operator. Each change is saved to the
    /// wrapper as soon as it happens and then the title is generated again.
    /// </summary>
    public class RenameAttributeEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// Represents the valid attribute names in the editor.
        /// </summary>
        private IEnumerable<string> ValidAttributeNames { get; set; }

        /// <summary>
        /// Represents the operator being used in the editor.
        /// </summary>
        /// <remarks>
        /// The operator is used to rename an attribute in the dataset.
        /// </remarks>
        private OperatorRenameAtribute Operator { get; set; }

        /// <summary>
        /// Represents a class for validating attribute renaming in a dataset.
        /// </summary>
        private RenameAttributeValidator Validator { get; set; }

        /// <summary>
        /// Represents the method called when the component is initialized.
        /// </summary>
        /// <remarks>
        /// This method sets default values for the component based on the current state.
        /// </remarks>
        protected override void OnInitialized()
        {
            try
            {
                // The validator and the operator are both created in this step, so an exception
                // here leaves them null. Later validation and rendering then have nothing to work
                // with.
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
            Validator = new RenameAttributeValidator();
            // Reuses the operator already held by the wrapper when it has the right type. Unlike
            // the replace-text editor, nothing is saved to the wrapper until the user makes a
            // change.
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorRenameAtribute;
            if (Operator == null)
            {
                Operator = new OperatorRenameAtribute();
            }
        }

        /// <summary>
        /// Validates the input settings for the editor.
        /// </summary>
        /// <remarks>
        /// This method validates the input settings using the Validator class and updates the ValidationErrorMessages property with any error messages.
        /// </remarks>
        public override void ValidateInputSettings()
        {
            try
            {
                // Validation runs on Operator as it stands, with no save first; every handler has
                // already saved after its change.
                ValidationErrorMessages = new List<string>();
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
        /// Sets the valid attribute names for a given case view.
        /// </summary>
        /// <param name="caseView">The case view used to determine the valid attribute names.</param>
        private void SetValidAttributeNames(Engine.Model.Super.SuperCaseView caseView)
        {
            // ReSharper disable once InvertIf
            if (caseView != null)
            {
                // Without a case view, or when the log returns no columns, ValidAttributeNames
                // stays null and no attribute selector is rendered.
                var columns = caseView.Log.GetAllColumns();
                if (columns != null)
                {
                    // Calculated and hidden columns are left out, and so are the case id, activity
                    // and time columns, so those can never be chosen for renaming.
                    ValidAttributeNames = columns
                        .Where(c => !c.IsCalculated
                                    && !c.Hidden
                                    && c.ColumnName != caseView.Log.CaseTable.CaseIdColumnName
                                    && c.ColumnName != caseView.Log.EventTable.ActivityColumnName
                                    && c.ColumnName != caseView.Log.EventTable.TimeColumnName)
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
                // Saves before generating the title, so the title is built from the settings that
                // were just written.
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (System.Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleOnNewAttributeNameChanged(ChangeEventArgs args)
        {
            try
            {
                // A change event that carries no value is ignored, so the last value is kept and
                // nothing is saved.
                if (args != null && args.Value != null)
                {
                    // The interpolation turns any value into a string; an empty input gives an
                    // empty string, which validation then rejects.
                    Operator.NewAttributeName = $"{args.Value}";
                    SaveOperator();
                    await AutoGenerateTitle();
                }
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
                if (args != null && args.Value != null)
                {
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
        /// Renders the attribute selector and the inputs for the new name and display name.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Operator != null)
            {
                if (ValidAttributeNames != null)
                {
                    // The options carry no value attribute, so each option's text is its value,
                    // the column name itself.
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
                            // The sequence numbers inside the loop repeat for every option, as the
                            // renderer expects for elements built in a loop.
                            optionsBuilder.OpenElement(6, "option");
                            optionsBuilder.AddContent(7, attributeName);
                            optionsBuilder.CloseElement();
                        }
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "tw-flex tw-space-x-2");

                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "form-group tw-w-1/2");
                builder.AddMarkupContent(12, "<label for=\"newAttributeName\">New Attribute Name:</label>");
                builder.OpenElement(13, "input");
                builder.AddAttribute(14, "type", "text");
                builder.AddAttribute(15, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                builder.AddAttribute(16, "id", "newAttributeName");
                builder.AddAttribute(17, "value", Operator.NewAttributeName);
                builder.AddAttribute(18, "onchange",
                    EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNewAttributeNameChanged));
                builder.CloseElement();
                builder.CloseElement();

                // The sequence jumps from 18 to 20. The numbers only need to stay fixed and in
                // order within this method, so the gap is harmless.
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "form-group tw-w-1/2");
                builder.AddMarkupContent(22, "<label for=\"newAttributeDisplayName\">New Attribute Display Name:</label>");
                builder.OpenElement(23, "input");
                builder.AddAttribute(24, "type", "text");
                builder.AddAttribute(25, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                builder.AddAttribute(26, "id", "newAttributeDisplayName");
                builder.AddAttribute(27, "value", Operator.NewAttributeDisplayName);
                builder.AddAttribute(28, "onchange",
                    EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNewAttributeDisplayNameChanged));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
        }
    }
}
