using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using valdetor.AutomatedActions.Models;
using valdetor.Shared.Services;

namespace valdetor.ActionViews.Triggers
{
    /// <summary>
    /// The base of a trigger's editor: the wrapper asks it to ValidateInputSettings, and the editor
    /// answers through NotifyParent, which hands the wrapper its trigger (GetActionTriggerDTO) or
    /// shows the validation errors.
    /// </summary>
    public abstract class ActionTriggersEditorBase : ComponentBase
    {
        [Parameter] public ActionTriggersEditorWrapper EditorWrapper { get; set; }

        [Inject] protected MessageService MessageService { get; set; }

        public List<string> ValidationErrorMessages { get; set; } = new List<string>();

        public abstract void ValidateInputSettings();

        protected abstract ActionTriggerDto GetActionTriggerDTO();

        protected void NotifyParent(bool isValid)
        {
            if (isValid)
            {
                EditorWrapper?.SaveActionTrigger(GetActionTriggerDTO());
                return;
            }

            MessageService?.ShowErrors(ValidationErrorMessages);
            ValidationErrorMessages = new List<string>();
        }
    }
}
