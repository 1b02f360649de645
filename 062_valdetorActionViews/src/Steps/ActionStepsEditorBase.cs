using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using valdetor.Engine.Actions;
using valdetor.Shared.Services;

namespace valdetor.ActionViews.Steps
{
    /// <summary>
    /// The base of an action step's editor: the wrapper asks it to ValidateInputSettings, and the
    /// editor answers through NotifyParent, which hands the wrapper its step (GetActionStep) or
    /// shows the validation errors.
    /// </summary>
    public abstract class ActionStepsEditorBase : ComponentBase
    {
        [Parameter] public ActionStepsEditorWrapper EditorWrapper { get; set; }

        [Inject] protected MessageService MessageService { get; set; }

        [Inject] protected ILogger<ActionStepsEditorBase> Logger { get; set; }

        public List<string> ValidationErrorMessages { get; set; } = new List<string>();

        public abstract void ValidateInputSettings();

        protected abstract ActionStepBase GetActionStep();

        protected void NotifyParent(bool isValid)
        {
            if (isValid)
            {
                EditorWrapper?.SaveActionStep(GetActionStep());
                return;
            }

            MessageService?.ShowErrors(ValidationErrorMessages);
            ValidationErrorMessages = new List<string>();
        }
    }
}
