/*
 * Edits the settings of an activity-removal operator held by a dataset operator wrapper. On
 * initialization it collects the case view's activity names, creates the validator, and reuses the
 * wrapper's operator or makes a new one. Choosing a name in the select writes it to the operator,
 * stores the operator and its serialized settings back on the wrapper, and then regenerates the
 * title. Validation runs the validator over the operator and tells the parent whether any messages
 * were produced.
 */
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Select;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatasetOperatorViews.Activity.Remove
{
    public class ActivityRemoveEditor : ValdetorDatasetOperatorEditorBase
    {
        OperatorActivityRemove Operator { get; set; }

        public List<string> ValidActivityNames { get; private set; }

        public Dictionary<string, string> ActivityNames { get; private set; }

        ActivityRemoveValidator Validator { get; set; }

        /// <summary>
        /// initializer that runs when the page starts
        /// </summary>
        protected override void OnInitialized()
        {
            // Setup errors go to RaiseException instead of leaving the lifecycle method, and
            // Operator may then still be null, in which case the render draws nothing.
            try
            {
                ActivityNames = new Dictionary<string, string>();
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            SetValidActivityNames(caseView);
            Validator = new ActivityRemoveValidator();

            // A wrapper operator of another type, or none at all, gives null from the cast and is
            // replaced by a new default operator.
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorActivityRemove;

            if (Operator == null)
            {
                Operator = new OperatorActivityRemove();
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // The list is reset on every call so earlier messages do not pile up, and the
                // parent is told the input is valid only when it stays empty.
                ValidationErrorMessages = new List<string>();

                ValidationResult results = Validator.Validate(Operator);

                if (!results.IsValid)
                {
                    ValidationErrorMessages.AddRange(results.Errors.Select(failure => failure.ErrorMessage));
                }

                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void SetValidActivityNames(SuperCaseView caseView)
        {
            if (caseView is not null)
            {
                string[] activityNames = caseView.GetAllActivities(false);
                // This copies the array into a list. ValidActivityNames stays null when no case
                // view is given, which keeps the editor from rendering.
                ValidActivityNames = activityNames.Select(a => a).ToList();
            }
        }

        private async Task HandleOnRemoveActivityChanged(string? value)
        {
            try
            {
                Operator.RemoveActivity = value;
                // The wrapper gets both the operator object and its serialized settings string, so
                // the two stay in step before the title is regenerated.
                DatasetOperatorEditorWrapper.Operator = Operator;
                DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
                await AutoGenerateTitle();
            }
            catch (Exception ex) { RaiseException(ex); }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Operator == null || ValidActivityNames == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddMarkupContent(1, "<span>Activity Name</span>\r\n            ");
            builder.OpenComponent<SuperSelect<string>>(2);
            builder.AddComponentParameter(3, "Value", Operator.RemoveActivity);
            builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnRemoveActivityChanged));
            // Each valid activity name becomes one option inside the select, and the same sequence
            // numbers 6 and 7 are reused on each pass of the loop.
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(childBuilder =>
            {
                foreach (string activityName in ValidActivityNames)
                {
                    childBuilder.OpenElement(6, "option");
                    childBuilder.AddContent(7, activityName);
                    childBuilder.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
