/*
 * Renders an editor for a Teams notification step and reports its validity to the parent.
 * OnInitialized creates the step and copies in any existing step's settings. The inputs then write
 * straight into that step, and GetActionStep hands back the same instance. OnInitialized must run
 * before validation, because ValidateInputSettings dereferences TeamsNotification without the null
 * guard that rendering has.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using valdetor.AutomatedActions;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.Actions;
using valdetor.Email.ActionSteps;

namespace valdetor.ActionViews.Steps.Teams
{
    /// <summary>
    /// Action step editor for teams message
    /// </summary>
    public class ActionStepTeamsNotificationEditor : ActionStepsEditorBase
    {
        /// <summary>
        /// The single step instance shared by rendering, validation and GetActionStep; only this
        /// class can replace it.
        /// </summary>
        public TeamsNotificationActionStep TeamsNotification { get; private set; }

        /// <summary>
        /// Validate the inputs for the step
        /// </summary>
        public override void ValidateInputSettings()
        {
            // A new list on every call, so errors from an earlier validation do not carry over.
            ValidationErrorMessages = new List<string>();

            // Only the webhook is checked, so an empty title or content passes, while a webhook of
            // only spaces fails.
            if (string.IsNullOrWhiteSpace(TeamsNotification.WebHook))
            {
                ValidationErrorMessages.Add("A valid webhook is required.");
            }

            // Reports true to the parent only when no error was added.
            NotifyParent(!ValidationErrorMessages.Any());
        }

        /// <summary>
        /// Return the Teams notification step with input parameters configured.
        /// </summary>
        /// <returns>Action Step with input parameters configured.</returns>
        protected override ActionStepBase GetActionStep()
        {
            // Returns the live instance the inputs edit, so later edits still change the returned
            // object.
            return TeamsNotification;
        }

        /// <summary>
        /// Load the action step specific settings
        /// </summary>
        protected override void OnInitialized()
        {
            TeamsNotification = new TeamsNotificationActionStep();

            if (EditorWrapper?.ExistingActionStep != null)
            {
                // The existing step's saved settings are loaded into a new instance, so the editor
                // does not hold the existing step object itself.
                TeamsNotification.LoadSettings(EditorWrapper.ExistingActionStep.SaveSettings());
            }
        }

        /// <summary>
        /// Render the inputs for the title, webhook and content of the notification.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-space-y-3 tw-w-full");

            if (TeamsNotification != null)
            {
                // AddTextInput uses sequence through sequence+4, so this call takes 2 to 6 and the
                // next takes 7 to 11. The text area therefore starts at 12, and the ranges must
                // stay fixed and non-overlapping for Blazor's render diffing.
                AddTextInput(builder, 2, "Title", "Enter the email title",
                    TeamsNotification.Title, value => TeamsNotification.Title = value);

                AddTextInput(builder, 7, "Webhook Url", "Enter the teams channel webhook url.",
                    TeamsNotification.WebHook, value => TeamsNotification.WebHook = value);

                builder.OpenComponent<ValdetorSimpleInputTextArea>(12);
                builder.AddComponentParameter(13, "Rows", (int?)2);
                builder.AddComponentParameter(14, "LabelText", "Content");
                builder.AddComponentParameter(15, "PlaceHolderText", "Enter the content that should be included in the notification.");
                builder.AddComponentParameter(16, "Value", TeamsNotification.Content);
                builder.AddComponentParameter(17, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => TeamsNotification.Content = value));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        private void AddTextInput(RenderTreeBuilder builder, int sequence, string labelText, string placeHolderText, string value, Action<string> setValue)
        {
            builder.OpenComponent<ValdetorSimpleInputText>(sequence);
            builder.AddComponentParameter(sequence + 1, "LabelText", labelText);
            builder.AddComponentParameter(sequence + 2, "PlaceHolderText", placeHolderText);
            builder.AddComponentParameter(sequence + 3, "Value", value);
            // Passing this as the callback receiver makes Blazor re-render this editor after a
            // value change.
            builder.AddComponentParameter(sequence + 4, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.CloseComponent();
        }
    }
}
