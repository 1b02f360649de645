/*
 * Edits the settings of an activity stutter-removal operator held by a dataset operator wrapper.
 * Initialization loads the log's activity names and the attributes allowed for concatenation, and
 * reuses the wrapper's operator or creates a new one. Picking an activity or changing the
 * concatenation attributes updates the operator and saves it, with its serialized settings, to the
 * wrapper. The count column and checkbox edits change only the operator and reach the wrapper when
 * ValidateInputSettings saves. Picking an activity also fills a blank count column name and sets
 * the wrapper title.
 */
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatasetOperatorViews.Activity.StutterRemove
{
    public class ActivityStutterRemovalEditor : ValdetorDatasetOperatorEditorBase
    {
        OperatorActivityStutterRemoval Operator { get; set; }

        public List<string> ValidActivityNames { get; private set; } = new List<string>();

        public SuperColumn[] ValidConcatenateAttributes { get; private set; } = Array.Empty<SuperColumn>();

        ActivityStutterRemovalValidator Validator { get; set; }

        /// <summary>
        /// While this is true, the count column input is rendered without a value under a different
        /// sequence number, which makes the renderer replace that input.
        /// </summary>
        public bool RefreshCountColumnName { get; private set; }

        /// <summary>
        /// initializer that runs when the page starts
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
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
            Validator = new ActivityStutterRemovalValidator();

            // A wrapper operator of another type, or none, casts to null and is replaced by a new
            // default operator.
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorActivityStutterRemoval;

            if (Operator == null)
            {
                Operator = new OperatorActivityStutterRemoval();
            }

            ValidConcatenateAttributes = OperatorActivityStutterRemoval.GetValidConcatenateAttributes(caseView);
        }

        public override void ValidateInputSettings()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(Operator, nameof(Operator));

                // A fresh validator is built on each run, and the messages are reset so earlier
                // results are not kept.
                Validator = new ActivityStutterRemovalValidator();
                ValidationErrorMessages = new List<string>();

                ValidationResult results = Validator.Validate(Operator);

                if (!results.IsValid)
                {
                    ValidationErrorMessages.AddRange(results.Errors.Select(failure => failure.ErrorMessage));
                }

                // Saving happens whether or not validation passed, so the wrapper always receives
                // the latest count column and checkbox values, which their input callbacks write
                // only to the operator.
                SaveOperator();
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
                // The names come from the log. With no case view, the list stays the empty list it
                // was initialized with.
                string[] activityNames = caseView.Log.ActivityNames;
                ValidActivityNames = activityNames.ToList();
            }
        }

        private void SaveOperator()
        {
            ArgumentNullException.ThrowIfNull(Operator, nameof(Operator));

            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        private async Task HandleOnActivityNameChanged(string? value)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(Operator, nameof(Operator));

                // A null selection is ignored, so nothing is changed, saved or retitled.
                if (value is not null)
                {
                    Operator.ActivityName = value;

                    // A default count column name is generated only when none is set, so a name
                    // the user typed survives later activity changes. For example, choosing "Ship"
                    // with a blank name gives "Ship_Count".
                    if (string.IsNullOrWhiteSpace(Operator.CountColumnName) && (!string.IsNullOrWhiteSpace(Operator.ActivityName)))
                    {
                        Operator.CountColumnName = Operator.ActivityName + "_Count";
                        // Setting the flag and rendering once swaps the count input for one
                        // without a value at another sequence number, so the old input is
                        // discarded. Clearing the flag and rendering again builds a new input that
                        // shows the generated name. The short delays yield so that each render
                        // happens before the flag changes again.
                        RefreshCountColumnName = true;
                        await Task.Delay(1);
                        await InvokeAsync(StateHasChanged);
                        RefreshCountColumnName = false;
                        await Task.Delay(1);
                        await InvokeAsync(StateHasChanged);
                    }

                    SaveOperator();
                    // The title uses the chosen name, for example "Activity Stutter Removal -
                    // Ship".
                    await DatasetOperatorEditorWrapper.UpdateTitle("Activity Stutter Removal -  " + value);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void HandleConcatenateAttributesChanged(string[] attributesNames)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(Operator, nameof(Operator));

                // The selected names replace the previous list entirely and are saved straight
                // away.
                Operator.ConcatenateAttributes = attributesNames.ToList();
                SaveOperator();
            }
            catch (Exception ex) { RaiseException(ex); }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing renders until initialization has set an operator.
            if (Operator == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-space-y-3 tw-w-full");

            if (ValidActivityNames != null)
            {
                builder.OpenComponent<ValdetorDropdownTextSingle>(2);
                builder.AddComponentParameter(3, "Items", ValidActivityNames);
                builder.AddComponentParameter(4, "LabelText", "Activity Name");
                builder.AddComponentParameter(5, "SelectedItem", Operator.ActivityName);
                builder.AddComponentParameter(6, "OnSelectedItemChanged", EventCallback.Factory.Create<string>(this, HandleOnActivityNameChanged));
                builder.CloseComponent();

                if (!RefreshCountColumnName)
                {
                    builder.OpenComponent<ValdetorSimpleInputText>(7);
                    builder.AddComponentParameter(8, "LabelText", "Count Column Name");
                    builder.AddComponentParameter(9, "Value", Operator.CountColumnName);
                    builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, (string newValue) => Operator.CountColumnName = newValue));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<ValdetorSimpleInputText>(11);
                    builder.AddComponentParameter(12, "LabelText", "Count Column Name");
                    builder.CloseComponent();
                }

                builder.OpenComponent<ValdetorDropdownAttributesMulti>(13);
                builder.AddComponentParameter(14, "LabelText", "Concatenate Attributes (Optional)");
                builder.AddComponentParameter(15, "Items", ValidConcatenateAttributes.ToList());
                builder.AddComponentParameter(16, "OnSelectedItemNamesChanged", EventCallback.Factory.Create<string[]>(this, HandleConcatenateAttributesChanged));
                // The stored attributes are passed back in as an array so that the multi-select
                // shows the operator's current selection.
                builder.AddComponentParameter(17, "SelectedItemNames", Operator.ConcatenateAttributes.ToArray());
                builder.CloseComponent();
            }

            // The checkbox sits outside the activity-name check, so it is drawn even when the
            // other inputs are not.
            builder.OpenComponent<ValdetorSimpleInputCheckbox>(18);
            builder.AddComponentParameter(19, "LabelText", "Must Follow Directly");
            builder.AddComponentParameter(20, "Value", Operator.MustFollowDirectly);
            builder.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<bool>(this, (bool newValue) => Operator.MustFollowDirectly = newValue));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
