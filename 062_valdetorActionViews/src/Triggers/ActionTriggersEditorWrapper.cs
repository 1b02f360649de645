using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.AutomatedActions.Models;
using valdetor.Engine.Blocks;

namespace valdetor.ActionViews.Triggers
{
    /// <summary>
    /// Hosts the trigger editor the mapper names, passing itself as its "EditorWrapper" parameter.
    /// The dialog's Submit calls ValidateActionStep; a valid editor answers with
    /// SaveActionTrigger, which raises OnSave with the trigger.
    /// </summary>
    public class ActionTriggersEditorWrapper : ComponentBase
    {
        [Parameter] public ValdetorActionTriggerViewMapper CurrentMapper { get; set; }
        [Parameter] public EventCallback<ActionTriggerDto> OnSave { get; set; }
        [Parameter] public Guid CurrentTenantId { get; set; }
        [Parameter] public List<ValdetorNotebook> Notebooks { get; set; }
        [Parameter] public ActionTriggerDto ExistingActionTriggerDto { get; set; }

        public ActionTriggersEditorBase ChildView { get; private set; }

        public void ValidateActionStep() => ChildView?.ValidateInputSettings();

        public void SaveActionTrigger(ActionTriggerDto trigger) => InvokeAsync(() => OnSave.InvokeAsync(trigger));

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (CurrentMapper?.EditorType == null)
                return;

            builder.OpenComponent(0, CurrentMapper.EditorType);
            builder.AddComponentParameter(1, "EditorWrapper", this);
            builder.AddComponentReferenceCapture(2, inst => ChildView = (ActionTriggersEditorBase)inst);
            builder.CloseComponent();
        }
    }
}
