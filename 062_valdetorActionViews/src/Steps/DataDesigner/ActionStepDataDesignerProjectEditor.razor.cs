/*
 * Edits a step that runs a data designer project. OnInitialized looks up the current tenant, loads
 * any existing step's settings into a new step object, and lists the project names found in the
 * tenant's storage directory. The render tree binds one dropdown of those names to the step's
 * ProjectName. ValidateInputSettings reports success only once a project name is set.
 */
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.DatabaseRepository;
using valdetor.DataDesigner.Common;
using valdetor.Engine.Actions;
using valdetor.Studio.ActionSteps;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Studio.Types;

namespace valdetor.ActionViews.Steps.DataDesigner;

public class ActionStepDataDesignerProjectEditor : ActionStepsEditorBase
{
    [Inject] public required ValdetorDbService DbService { get; set; }
    public ActionStepRunDataDesigner ActionStep { get; set; }
    public List<string> ValidDataDesignerProjects { get; set; } = new();
    public List<string> ValidTargetNames { get; set; } = new();

    protected override void OnInitialized()
    {
        // A tenant id that does not resolve throws here, before ActionStep is assigned.
        var tenant = DbService.Database.Tenants.GetTenantById(EditorWrapper.CurrentTenantId)
            ?? throw new ArgumentException($"couldn't find tenant by id '{EditorWrapper.CurrentTenantId}'");

        ActionStep = new ActionStepRunDataDesigner();
        if (EditorWrapper.ExistingActionStep != null)
        {
            // Settings pass through SaveSettings/LoadSettings into the new instance, so the
            // dropdown edits ActionStep rather than the existing step object.
            ActionStep.LoadSettings(EditorWrapper.ExistingActionStep.SaveSettings());
        }

        var helper = new TenantHelper(new TenantStorageHelper(CyraNexStaticInfo.LocalStorageDirectory, tenant.Name).GetTenantDirectory());
        ValidDataDesignerProjects = helper.GetAllProjectNames();
    }

    public override void ValidateInputSettings()
    {
        // Validate the input
        ArgumentNullException.ThrowIfNull(ActionStep, nameof(ActionStep));

        // Only null counts as missing; an empty string passes this check.
        if (ActionStep.ProjectName == null)
        {
            MessageService.ShowError("A project must be selected");
            // On failure the method returns without calling NotifyParent.
            return;
        }
        NotifyParent(isValid: true);
    }

    protected override ActionStepBase GetActionStep() => ActionStep;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing renders until OnInitialized has assigned ActionStep.
        if (ActionStep != null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-space-y-3");
            builder.OpenComponent<ValdetorDropdownTextSingle>(2);
            builder.AddComponentParameter(3, "LabelText", "Data Designer Project");
            builder.AddComponentParameter(4, "Items", ValidDataDesignerProjects);
            builder.AddComponentParameter(5, "SelectedItem", ActionStep.ProjectName);
            // A dropdown selection is written straight into the step's ProjectName.
            builder.AddComponentParameter(6, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, value => ActionStep.ProjectName = value));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
