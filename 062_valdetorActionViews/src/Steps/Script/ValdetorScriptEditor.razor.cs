/*
 * Editor for a Python script action step, built as a hand-written Blazor render tree. On
 * initialization it creates a new script step, copies in the settings of any existing step, picks
 * a default runtime if none is set, and asks the wrapper to enlarge the dialog. The text area and
 * text input write straight back into that step, which ValidateInputSettings checks and
 * GetActionStep returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.Actions;
using valdetor.Engine.Actions.Steps;
using valdetor.Studio.Types;

namespace valdetor.ActionViews.Steps.Script
{
    public class ValdetorScriptEditor : ActionStepsEditorBase
    {
        public ActionStepPythonScript PythonScript { get; set; }

        protected override async Task OnInitializedAsync()
        {
            PythonScript = new ActionStepPythonScript();

            if (EditorWrapper?.ExistingActionStep != null)
            {
                // The settings pass through SaveSettings and LoadSettings into the newly created
                // step, so edits apply to that instance rather than to ExistingActionStep itself.
                PythonScript.LoadSettings(EditorWrapper.ExistingActionStep.SaveSettings());
            }

            // A default is chosen only when the loaded settings left the image blank; local Python
            // is preferred over Docker, with a message text when neither is available.
            if (string.IsNullOrWhiteSpace(PythonScript.DockerImage))
            {
                if (CyraNexStaticInfo.IsLocalPythonAvailable)
                {
                    PythonScript.DockerImage = "LOCAL";
                }
                else if (CyraNexStaticInfo.IsDockerAvailable)
                {
                    PythonScript.DockerImage = "valdetor_windows_python3_11:V01";
                }
                else
                {
                    PythonScript.DockerImage = "Python not configured";
                }
            }

            // The tuple holds width and height as percentage strings so the hosting dialog can
            // grow to fit the code area.
            await EditorWrapper.OnUpdateDialogSize.InvokeAsync(("85%", "85%"));
        }

        public override void ValidateInputSettings()
        {
            // The list is rebuilt on each call so earlier messages do not carry over; both checks
            // always run, and a null step fails both through the null-conditional access.
            ValidationErrorMessages = new List<string>();
            
            if (string.IsNullOrWhiteSpace(PythonScript?.PythonScript))
            {
                ValidationErrorMessages.Add("Valid script code is required for this action.");
            }

            if (string.IsNullOrWhiteSpace(PythonScript?.DockerImage))
            {
                ValidationErrorMessages.Add("A valid container name is required for this action.");
            }

            if (ValidationErrorMessages.Any())
            {
                NotifyParent(isValid: false);
            }
            else
            {
                NotifyParent(isValid: true);
            }
        }

        protected override ActionStepBase GetActionStep()
        {
            return PythonScript;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per source position, as Blazor's diffing expects; the
            // outer div lays out a flex row and the inner one stacks the inputs in a column.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-flex tw-space-x-3");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-flex-col tw-space-y-3 tw-grow tw-w-full");

            // Without a step, only the two empty wrapper divs are rendered.
            if (PythonScript != null)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "tw-flex-1 tw-w-full");
                builder.OpenComponent<ValdetorSimpleInputTextArea>(6);
                builder.AddComponentParameter(7, "FullHeight", true);
                builder.AddComponentParameter(8, "LabelText", "Python Code");
                builder.AddComponentParameter(9, "Value", PythonScript.PythonScript);
                // Creating the callback with this as receiver makes Blazor re-render this
                // component after the value is written into the step.
                builder.AddComponentParameter(10, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => { PythonScript.PythonScript = value; }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "tw-w-full tw-pt-3");
                builder.OpenComponent<ValdetorSimpleInputText>(13);
                builder.AddComponentParameter(14, "LabelText", "Python Image");
                builder.AddComponentParameter(15, "Value", PythonScript.DockerImage);
                builder.AddComponentParameter(16, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => { PythonScript.DockerImage = value; }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
