/*
 * Shows four checkboxes for the boolean flags of an OperatorEventChanges. When one is toggled, its
 * handler sets that flag on the operator, writes the operator and its serialized settings back to
 * DatasetOperatorEditorWrapper, and then awaits AutoGenerateTitle. ValidateInputSettings runs
 * EventChangesValidator over the same operator and tells the parent whether any message came back.
 * The operator and validator are set up during initialization, and every later member reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.BlockViews;
using FluentValidation;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;
using valdetor.Engine.EnrichmentAPI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.DatasetOperatorViews.Case.EventChanges
{
    public class EventChangesEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// Comes from the wrapper, or is created new when the wrapper holds no
        /// OperatorEventChanges; rendering and every handler read it.
        /// </summary>
        OperatorEventChanges Operator { get; set; }

        EventChangesValidator Validator { get; set; }

        protected override void OnInitialized()
        {
            try {
                // Operator and Validator are assigned only here, so rendering and validation
                // depend on this step having succeeded; failures go to RaiseException instead of
                // propagating.
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            Validator = new EventChangesValidator();
            // The "as" cast gives null both when no operator is set and when it is of another
            // type; either way a fresh operator is used, and the wrapper receives it only after
            // the first checkbox change.
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorEventChanges;
            if (Operator == null)
            {
                Operator = new OperatorEventChanges();
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // A new list each run, so messages from an earlier validation never remain.
                ValidationErrorMessages = new List<string>();
                var results = Validator.Validate(Operator);
                if (results.IsValid == false)
                {
                    ValidationErrorMessages.AddRange(results.Errors.Select(failure => failure.ErrorMessage));
                }

                // The parent gets true only when no error message was collected.
                NotifyParent(ValidationErrorMessages.Any() == false);
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        private void SaveOperator ()
        {
            // The object and its string form are stored together, so both reflect the same flag
            // values.
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings =
                Operator.SaveSettingsToString();
        }

        private async Task HandleOnIgnoreNullChanged(ChangeEventArgs args)
        {
            try {
                // A null event or value is ignored; a non-bool value makes the cast throw, and the
                // catch passes that to RaiseException.
                if (args != null && args.Value != null)
                {
                    Operator.IgnoreNull = (bool)args.Value;
                    // Saving happens before the awaited title generation.
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        private async Task HandleOnCreateChangesCountAttributeChanged(ChangeEventArgs args)
        {
            try {
                if (args != null && args.Value != null)
                {
                    Operator.CreateChangesCountAttribute = (bool)args.Value;
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        private async Task HandleOnCreateGroupCountAttributeChanged(ChangeEventArgs args)
        {
            try {
                if (args != null && args.Value != null)
                {
                    Operator.CreateGroupCountAttribute = (bool)args.Value;
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        private async Task HandleOnCreateBoolChangeAttributeChanged(ChangeEventArgs args)
        {
            try {
                if (args != null && args.Value != null)
                {
                    Operator.CreateBoolChangeAttribute = (bool)args.Value;
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            RenderCheckBox(builder, 0, "ignoreNull", Operator.IgnoreNull,
                HandleOnIgnoreNullChanged, "Ignore Null");
            // Each RenderCheckBox call uses sequence through sequence+10, eleven numbers, so the
            // separator takes sequence+11: 0–10, 11, 12–22, 23, 24–34, 35, 36–46.
            builder.AddMarkupContent(11, "\r\n\r\n");
            RenderCheckBox(builder, 12, "createChangesCount", Operator.CreateChangesCountAttribute,
                HandleOnCreateChangesCountAttributeChanged, "Create Change Count Attribute");
            builder.AddMarkupContent(23, "\r\n\r\n");
            RenderCheckBox(builder, 24, "createGroupCount", Operator.CreateGroupCountAttribute,
                HandleOnCreateGroupCountAttributeChanged, "Create Group Count Attribute");
            builder.AddMarkupContent(35, "\r\n\r\n");
            RenderCheckBox(builder, 36, "createBoolChange", Operator.CreateBoolChangeAttribute,
                HandleOnCreateBoolChangeAttributeChanged, "Create Bool Change Attribute");
        }

        /// <summary>
        /// Emits a div that wraps a checkbox input and its label; the caller must reserve eleven
        /// consecutive sequence numbers starting at sequence.
        /// </summary>
        private void RenderCheckBox(RenderTreeBuilder builder, int sequence, string id, bool isChecked,
            Func<ChangeEventArgs, Task> onChange, string label)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "form-check");
            builder.OpenElement(sequence + 2, "input");
            builder.AddAttribute(sequence + 3, "type", "checkbox");
            builder.AddAttribute(sequence + 4, "class", "form-check-input");
            builder.AddAttribute(sequence + 5, "id", id);
            // Sets "checked" from the operator on every render, so the box follows the model after
            // each re-render.
            builder.AddAttribute(sequence + 6, "checked", isChecked);
            builder.AddAttribute(sequence + 7, "value", isChecked);
            // Because the callback names this component as its receiver, the component re-renders
            // once the handler's task completes.
            builder.AddAttribute(sequence + 8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
            builder.CloseElement();
            builder.AddMarkupContent(sequence + 9, "\r\n    ");
            // The label's for attribute uses the same id as the input, which links the label to
            // the checkbox.
            builder.AddMarkupContent(sequence + 10, $"<label class=\"form-check-label\" for=\"{id}\">{label}</label>");
            // Closes the outer div opened at sequence; the input was already closed above.
            builder.CloseElement();
        }
    }
}
