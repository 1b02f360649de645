using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Api.Client.Models;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Actions;
using valdetor.Engine.Blocks;

namespace valdetor.ActionViews.Steps
{
    /// <summary>
    /// Hosts the editor the mapper names, passing itself as its "EditorWrapper" parameter. The
    /// dialog's Submit calls ValidateActionStep; a valid editor answers with SaveActionStep, which
    /// raises OnSave with the step.
    /// </summary>
    public class ActionStepsEditorWrapper : ComponentBase
    {
        [Parameter] public ValdetorActionStepViewMapper CurrentMapper { get; set; }
        [Parameter] public EventCallback<ActionStepBase> OnSave { get; set; }
        [Parameter] public EventCallback<(string, string)> OnUpdateDialogSize { get; set; }
        [Parameter] public Guid CurrentTenantId { get; set; }
        [Parameter] public Guid CurrentProjectId { get; set; }
        [Parameter] public TblTenant CurrentTenant { get; set; }
        [Parameter] public List<ValdetorNotebook> Notebooks { get; set; }
        [Parameter] public CoPilotEnvironmentInfo EnvironmentInfo { get; set; }
        [Parameter] public ActionStepBase ExistingActionStep { get; set; }

        public ActionStepsEditorBase ChildView { get; private set; }

        public void ValidateActionStep() => ChildView?.ValidateInputSettings();

        public void SaveActionStep(ActionStepBase actionStep) => InvokeAsync(() => OnSave.InvokeAsync(actionStep));

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (CurrentMapper?.EditorType == null)
                return;

            builder.OpenComponent(0, CurrentMapper.EditorType);
            builder.AddComponentParameter(1, "EditorWrapper", this);
            builder.AddComponentReferenceCapture(2, inst => ChildView = (ActionStepsEditorBase)inst);
            builder.CloseComponent();
        }
    }
}
