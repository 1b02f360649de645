/*
 * Code-behind for a Blazor dialog that edits an action trigger. On initialisation it supplies a
 * default trigger if none was passed, then applies the current mapper. A mapper whose editor is
 * ErrorEditor puts the dialog into an error state. Any other mapper sets the trigger's type from
 * the mapper's type name. A save handler copies settings, frequency and start date into the
 * trigger, then raises OnSubmit and OnClose.
 */
using valdetor.ActionViews.Triggers;
using valdetor.ActionViews.Triggers.Error;
using valdetor.AutomatedActions.Models;
using valdetor.Engine.Blocks;
using valdetor.Studio.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Super.Components.Button;
using valdetor.Studio.Shared.Resources;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.Actions.Components
{
    public partial class ActionsTriggerDialog
    {
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        [CascadingParameter]
        public ActionsComponent ActionsComponent { get; set; }

        [Parameter]
        public EventCallback<ActionTriggerDto> OnSubmit { get; set; }

        [Parameter]
        public EventCallback<ActionTriggerDto> OnClose { get; set; }

        [Parameter]
        public ActionTriggerDto ActionTrigger { get; set; }

        [Parameter]
        public bool EditMode { get; set; } = false;

        [Parameter]
        public ValdetorActionTriggerViewMapper CurrentMapper { get; set; }

        public string CurrentActionTriggerSettings { get; set; }

        public ActionTriggersEditorWrapper ActionTriggerEditorWrapperRef { get; set; }

        public bool Error { get; private set; } = false;

        protected override async Task OnInitializedAsync()
        {
            if (ActionTrigger is null)
            {
                // The default has type None and a start of now in UTC, so HandleMapperChanged and
                // HandleOnSave always have an object to write into.
                ActionTrigger = new ActionTriggerDto()
                {
                    ActionTriggerType = ActionTriggerType.None,
                    StartDate = DateTime.UtcNow
                };
            }
            await HandleMapperChanged(CurrentMapper);
        }

        private void Submit()
        {
            // Submit saves nothing itself; it only asks the editor wrapper to validate, and does
            // nothing while the wrapper reference is unset.
            ActionTriggerEditorWrapperRef?.ValidateActionStep();
        }

        private async Task HandleMapperChanged(ValdetorActionTriggerViewMapper mapper)
        {
            // The error branch leaves the trigger's type unchanged and only records the mapper and
            // the flag.
            if (mapper?.EditorType == typeof(ErrorEditor))
            {
                CurrentMapper = mapper;
                Error = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            else
            {
                Error = false;
                if (mapper is not null)
                {
                    CurrentMapper = mapper;
                    // A missing type name falls back to None.
                    ActionTrigger.ActionTriggerType = mapper?.ActionTriggerTypeName?.GetEnumValue<ActionTriggerType>() ?? ActionTriggerType.None;
                }
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task HandleOnSave(ActionTriggerDto triggerDto)
        {
            // In the error state a save only closes the dialog; OnSubmit is not raised and the
            // trigger is not changed.
            if (Error)
            {
                await OnClose.InvokeAsync();
            }
            else
            {
                ActionTrigger.Settings = triggerDto?.Settings;
                ActionTrigger.Frequency = triggerDto?.Frequency;
                // A null start date, for example when triggerDto is null, becomes the current UTC
                // time.
                ActionTrigger.StartDate = triggerDto?.StartDate == null ? DateTime.UtcNow : triggerDto.StartDate;
                await OnSubmit.InvokeAsync(ActionTrigger);
                await OnClose.InvokeAsync();
            }
        }

        private List<ValdetorNotebook> GetActionsNotebookData()
        {
            // Returns null if the cascaded component or its data reference is missing.
            return ActionsComponent?.ActionsDataComponentRef?.GetSelectedNotebooks();
        }
    }
}
