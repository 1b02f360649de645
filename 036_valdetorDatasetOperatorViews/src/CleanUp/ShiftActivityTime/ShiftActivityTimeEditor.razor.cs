/*
 * Edits a shift-activity-time operator. It shows a dropdown of the case's activity names, a number
 * input for shift hours and a "don't shift midnight" checkbox. The input callbacks only change the
 * in-memory operator. The operator and its serialized settings reach the wrapper through
 * SaveOperator, which runs at initialization and again at the start of each validation. Validation
 * runs ShiftActivityTimeValidator and tells the parent whether any error messages were produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;

namespace valdetor.DatasetOperatorViews.CleanUp.ShiftActivityTime
{
    public class ShiftActivityTimeEditor : ValdetorDatasetOperatorEditorBase
    {
        private OperatorShiftActivityTime Operator { get; set; }

        private ShiftActivityTimeValidator Validator { get; set; }

        public List<string> ValidActivityNames { get; set; }

        /// <summary>
        /// Lifecycle which is called when the element is initialized
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                this.Validator = new ShiftActivityTimeValidator();

                // The wrapper's operator is used when it has the right type; otherwise a new
                // default operator is created.
                this.Operator = this.DatasetOperatorEditorWrapper.Operator as OperatorShiftActivityTime ?? new OperatorShiftActivityTime();

                // Validator and Operator must already be set, because this call saves the operator
                // and reads its settings.
                this.SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            this.SetValidActivityNames(caseView);
            // The operator is saved at initialization, so the wrapper holds it and its settings
            // even if the user changes nothing.
            this.SaveOperator();
        }

        /// <summary>
        /// Lifecycle method is expected to be called to validate the input properties of the operator
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                // The input callbacks only change properties, so the operator is saved first to
                // bring the wrapper's settings up to date with the UI.
                this.SaveOperator();
                // A new list each call keeps messages from an earlier run from piling up.
                this.ValidationErrorMessages = new List<string>();

                var validationResult = this.Validator.Validate(this.Operator);
                if (!validationResult.IsValid)
                    this.ValidationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));

                // The parent receives true only when no validation message was collected.
                this.NotifyParent(!this.ValidationErrorMessages.Any());
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        private void SetValidActivityNames(SuperCaseView caseView)
        {
            // When the case view is null, ValidActivityNames stays null and the dropdown is not
            // rendered.
            if (caseView != null)
            {
                this.ValidActivityNames = caseView.GetAllActivities(false).ToList();
            }
        }

        private void SaveOperator()
        {
            this.DatasetOperatorEditorWrapper.Operator = this.Operator;
            this.DatasetOperatorEditorWrapper.Settings = this.Operator.SaveSettingsToString();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (this.Operator == null)
                return;

            if (this.ValidActivityNames != null)
            {
                builder.OpenComponent<ValdetorDropdownTextSingle>(0);
                builder.AddComponentParameter(1, "LabelText", "Activity Names");
                builder.AddComponentParameter(2, "Items", this.ValidActivityNames);
                builder.AddComponentParameter(3, "SelectedItem", this.Operator.ActivityName);
                // The callbacks only assign properties; saving happens at the next validation.
                builder.AddComponentParameter(4, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, value => { this.Operator.ActivityName = value; }));
                builder.CloseComponent();
            }

            builder.OpenComponent<ValdetorSimpleInputNumber<int>>(5);
            builder.AddComponentParameter(6, "LabelText", "Shift Hours");
            builder.AddComponentParameter(7, "Value", this.Operator.ShiftHours);
            builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { this.Operator.ShiftHours = value; }));
            builder.CloseComponent();

            builder.OpenComponent<ValdetorSimpleInputCheckbox>(9);
            builder.AddComponentParameter(10, "LabelText", "Don't Shift Midnight");
            builder.AddComponentParameter(11, "Value", this.Operator.DontShiftMidnight);
            builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { this.Operator.DontShiftMidnight = value; }));
            builder.CloseComponent();
        }
    }
}
