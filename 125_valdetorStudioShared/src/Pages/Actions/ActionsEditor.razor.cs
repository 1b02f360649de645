/*
 * Renders a large dialog around an ActionsComponent so a user can create or edit one automated
 * action. When the component initializes, it either loads the action by ActionId through
 * ActionDomainService or builds an empty model for the current project. The child's save and
 * delete callbacks run HandleSaveAction and HandleDeleteAction here. Saving reads steps, entities
 * and triggers from child components reached through a captured reference, checks the name and
 * steps, calls Update or Add, and then raises OnUpdate. Failures are reported through
 * MessageService.
 */
using valdetor.Actions;
using valdetor.AutomatedActions;
using valdetor.AutomatedActions.Models;
using valdetor.Studio.Shared.Pages.Actions.Components;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using System;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Pages.Actions;

public class ActionsEditor : ComponentBase
{
    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    [Parameter]
    public Guid? ActionId { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Parameter]
    public EventCallback OnUpdate { get; set; }

    [Inject]
    public required ActionDomainService ActionService { get; set; }

    [Inject]
    public required MessageService MessageService { get; set; }

    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    /// <summary>
    /// Set only in OnInitialized when an ActionId is supplied. It decides between Update and Add on
    /// save and is passed to ActionsComponent.
    /// </summary>
    public bool EditMode { get; private set; } = false;
    public valdetor.AutomatedActions.Models.GetActionDto CurrentAction { get; private set; }
    /// <summary>
    /// Assigned by the reference capture in BuildRenderTree, so it is null until the first render;
    /// HandleSaveAction reads through it with null-conditional access.
    /// </summary>
    public ActionsComponent ActionsComponentRef { get; set; }

    protected override void OnInitialized()
    {
        try
        {
            if (ActionId != null)
            {
                EditMode = true;
                // If Find throws, the catch below shows an error and CurrentAction keeps its
                // default null.
                CurrentAction = ActionService?.Find(ActionId.Value, "UTC");

            }
            else
            {
                //Default model
                CurrentAction = new valdetor.AutomatedActions.Models.GetActionDto()
                {
                    ActionId = Guid.Empty,
                    ProjectId = ApplicationState.GetCurrentProjectId(),
                    ActionName = string.Empty,
                    ActionEntities = Array.Empty<ActionEntityDto>(),
                    ActionSteps = Array.Empty<ActionStepDto>(),
                    ActionTriggers = Array.Empty<ActionTriggerDto>()
                };
            }

        }
        catch (Exception ex)
        {
            // After a failed load, the null CurrentAction is still passed to ActionsComponent as
            // its Action parameter.
            MessageService?.ShowError("Unable to get action.", ex);
        }
    }

    /// <summary>
    /// OnUpdate is raised only if Delete returns without throwing; on failure only an error message
    /// is shown.
    /// </summary>
    private async Task HandleDeleteAction(GetActionDto actionDto)
    {
        try
        {
            //Delete action
            ActionService?.Delete(actionDto.ActionId);

            //Refresh list
            await OnUpdate.InvokeAsync();
        }
        catch (Exception ex)
        {
            MessageService?.ShowError("Unable to remove action.", ex);
        }
    }

    private async Task HandleSaveAction(valdetor.AutomatedActions.Models.GetActionDto actionDto)
    {
        try
        {
            // A null or empty name stops the save before any child component data is read.
            if (string.IsNullOrEmpty(actionDto.ActionName))
            {
                MessageService?.ShowInformation("A name for this action is required.");
                return;
            }

            // Steps come from the step child component, not from actionDto. A broken reference
            // chain yields null, and an empty sequence is treated the same way; both stop the save
            // with a message.
            var actionSteps = ActionsComponentRef?.ActionsStepComponentRef?.GetData();
            if (actionSteps == null || (actionSteps != null && !actionSteps.Any()))
            {
                MessageService?.ShowInformation("Please ensure to add required action steps");
                return;
            }

            // Entities and triggers are optional and may be null here.
            var actionEntities = ActionsComponentRef?.ActionsDataComponentRef?.GetData();
            var actionTriggers = ActionsComponentRef?.ActionsTriggerComponentRef?.GetData();

            if (EditMode)
            {
                // In edit mode, null entity or trigger lists are replaced with empty arrays.
                var updateAction = new valdetor.AutomatedActions.Models.UpdateActionDto()
                {
                    ActionName = actionDto.ActionName,
                    ActionSteps = actionSteps.ToArray(),
                    ActionEntities = actionEntities == null ? Array.Empty<ActionEntityDto>() : actionEntities.ToArray(),
                    ActionTriggers = actionTriggers == null ? Array.Empty<ActionTriggerDto>() : actionTriggers.ToArray(),
                    Description = actionDto.Description,
                    Disabled = actionDto.Disabled,
                    MaxRunTime = actionDto.MaxRunTime,
                    OutputJson = actionDto.OutputJson,
                    ParameterJson = actionDto.ParameterJson,
                    OnErrorActionId = actionDto.OnErrorActionId
                };

                ActionService.Update(actionDto.ActionId, updateAction);
            }
            else
            {
                // Unlike the update path, null entity or trigger lists are passed on as null.
                var addAction = new valdetor.AutomatedActions.Models.AddActionDto()
                {
                    ActionName = actionDto.ActionName,
                    ProjectId = ApplicationState.GetCurrentProjectId(),
                    Description = actionDto.Description,
                    Disabled = actionDto.Disabled,
                    MaxRunTime = actionDto.MaxRunTime,
                    OutputJson = actionDto.OutputJson,
                    ParameterJson = actionDto.ParameterJson,
                    OnErrorActionId = actionDto.OnErrorActionId,
                    ActionSteps = actionSteps.ToArray(),
                    ActionEntities = actionEntities?.ToArray(),
                    ActionTriggers = actionTriggers?.ToArray(),
                };

                var actionId = ActionService.Add(addAction);
                // Guid.Empty from Add is treated as a failure. The thrown exception falls to the
                // general catch, which closes the dialog and shows an error.
                if (actionId == Guid.Empty)
                {
                    throw new ArgumentNullException(nameof(actionId));
                }
            }

            // Reached only after Update or Add succeeds, so the owner refreshes only on a
            // successful save.
            await OnUpdate.InvokeAsync();
        }
        catch (valdetor.AutomatedActions.Models.DuplicateActionNameException)
        {
            // A duplicate name leaves the dialog open so the user can rename the action and save
            // again.
            MessageService.ShowInformation("Action name must be unique");
            return;
        }
        catch (Exception exc)
        {
            // For any other failure the dialog is closed before the error is shown.
            await OnClose.InvokeAsync();

            MessageService.ShowError("Unable to modify action.", exc);
        }
    }

    /// <summary>
    /// The tree is built by hand with constant sequence numbers, so Blazor's diffing can match the
    /// same frames on every render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SuperDialog>(0);
        builder.AddComponentParameter(1, "HideCloseButton", true);
        builder.AddComponentParameter(2, "IsDialogShown", true);
        builder.AddComponentParameter(3, "ContainerMode", true);
        builder.AddComponentParameter(4, "Width", "90%");
        builder.AddComponentParameter(5, "Height", "90%");
        // The dialog's own built-in close button is hidden, so this callback and the child's
        // OnClose are the remaining ways to close it.
        builder.AddComponentParameter(6, "OnCloseDialog", EventCallback.Factory.Create(this, async () =>
        {
            await OnClose.InvokeAsync();
        }));
        builder.AddAttribute(7, "ContainerContent", (RenderFragment)(content =>
        {
            content.OpenElement(8, "div");
            content.AddAttribute(9, "class", "tw-w-full tw-h-full tw-overflow-hidden tw-rounded-lg");
            content.OpenComponent<ActionsComponent>(10);
            content.AddComponentParameter(11, "OnClose", EventCallback.Factory.Create(this, async () =>
            {
                await OnClose.InvokeAsync();
            }));
            content.AddComponentParameter(12, "OnSave", EventCallback.Factory.Create<GetActionDto>(this, HandleSaveAction));
            content.AddComponentParameter(13, "OnDelete", EventCallback.Factory.Create<GetActionDto>(this, HandleDeleteAction));
            content.AddComponentParameter(14, "EditMode", EditMode);
            // This may be null if loading failed in OnInitialized.
            content.AddComponentParameter(15, "Action", CurrentAction);
            // The reference is captured on each render and is later used by HandleSaveAction to
            // collect step, entity and trigger data.
            content.AddComponentReferenceCapture(16, value =>
            {
                ActionsComponentRef = (ActionsComponent)value;
            });
            content.CloseComponent();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
