/*
 * Keeps track of the block panels shown for a notebook and applies bulk view commands to them.
 * HandlePanelAdd collects panels into Panels, keyed by Id. The expand, collapse and dashboard
 * methods walk that list. HandleCommandBarCommand handles three commands itself and passes every
 * other command up through OnNotebookCommandCallback. After the first render, editable containers
 * register ContainerId with the drag reorder service.
 */
namespace valdetor.Studio.Shared.Pages.Notebook.Components;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using valdetor.Engine.Blocks;
using valdetor.Engine.Project;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Shared.Enums;
using valdetor.Shared.Services;
public partial class NotebookBlockPanelsContainer : ComponentBase
{
    [Parameter]
    public required ValdetorNotebook Notebook { get; set; }

    public BlockPanelContainer PanelContent { get; set; }

    /// <summary>
    /// Filled only through HandlePanelAdd. A panel that was never added is skipped by every bulk
    /// expand, collapse or dashboard action.
    /// </summary>
    public List<BlockPanelContainer> Panels { get; set; }

    [Parameter]
    public bool ReadOnlyMode { get; set; } = false;

    [Parameter]
    public bool IsBaseKnowledge { get; set; } = false;

    [Parameter]
    public bool Collapsible { get; set; } = false;

    [Parameter]
    public bool Scrollable { get; set; } = false;

    public bool NotebookCollapsed { get; private set; } = false;

    [Parameter]
    public Guid TenantId { get; set; }

    [Parameter]
    public required ValdetorProject Project { get; set; }

    [Parameter]
    public EventCallback<ENotebookCommand> OnNotebookCommandCallback { get; set; }

    [Parameter]
    public EventCallback<(EBlockCommand command, BaseBlock block)> OnCommandCallback { get; set; }

    [Parameter]
    public EventCallback<(CalculatorBlock block, object widgetParameters)> OnAddCalculatorDashboardBlock { get; set; }

    [Parameter]
    public bool HideParameters { get; set; } = false;

    [Parameter]
    public bool HideShareButton { get; set; } = false;

    [Parameter]
    public bool KeepPanelsOpen { get; set; } = false;

    [Inject]
    public required DragReorderService ReorderService { get; set; }

    [Parameter]
    public string ContainerId { get; set; }

    [Parameter]
    public bool DisableFilterButton { get; set; }

    [Parameter]
    public bool DisableCalculatorButton { get; set; } = false;

    [Parameter]
    public bool DisableAlertButton { get; set; } = false;

    [Parameter]
    public bool HideCommandBar { get; set; }

    [Parameter]
    public bool DisablePasteButton { get; set; }

    [Parameter]
    public Guid? UserId { get; set; }

    [Parameter]
    public string UserDisplayName { get; set; }

    [Parameter]
    public bool HideDashboardPanels { get; set; } = false;

    [Parameter]
    public bool HideCopyButton { get; set; } = false;

    protected override void OnInitialized()
    {
        // Overwrites any HideCommandBar value the parent passed, so a read-only notebook starts
        // without a command bar.
        HideCommandBar = ReadOnlyMode;
        Panels = new List<BlockPanelContainer>();

        // A generated id keeps several containers on one page distinct for the reorder service,
        // e.g. notebook-block-panel- followed by a new Guid.
        if (string.IsNullOrEmpty(ContainerId))
        {
            ContainerId = $"notebook-block-panel-{Guid.NewGuid()}";
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Registration happens once, after the first render, so the element carrying ContainerId
        // is already in the DOM. Read-only containers never become reorderable.
        if (firstRender && !ReadOnlyMode && ReorderService != null)
        {
            await ReorderService.Create(ContainerId);
        }
    }

    public void CollapseAllPanels()
    {
        Panels?.ForEach(x =>
        {
            // Only panels that are currently open are collapsed, so panels already closed get no
            // repeated CollapseContent call.
            if (!x.IsCollapsed)
                x?.PanelHeader?.CollapseContent(true);
        });
    }

    void HideAllDashboardPanels()
    {
        Panels?.ForEach(x =>
        {
            // The flag is set inside the loop. With no registered panels it stays unchanged, and
            // the next SetHideWidget command takes the same branch again.
            HideDashboardPanels = true;
            x?.CollapseDashboardContent(HideDashboardPanels);
        });

    }

    void ShowAllDashboardPanels()
    {
        Panels?.ForEach(x =>
        {
            HideDashboardPanels = false;
            x?.CollapseDashboardContent(HideDashboardPanels);
        });
    }

    public void ExpandAllPanels()
    {
        Panels?.ForEach(x =>
        {
            if (x.IsCollapsed)
                x?.PanelHeader?.CollapseContent(false);
        });
    }

    private void HandlePanelAdd(BlockPanelContainer panel)
    {
        if (Panels == null) Panels = new List<BlockPanelContainer>();
        // Panels are matched by Id, so adding the same panel twice leaves one entry.
        if (!Panels.Exists(x => x.Id == panel.Id))
        {
            Panels.Add(panel);
        }
    }

    private async Task ToggleNotebook()
    {
        // Only this component's own flag is flipped. InvokeAsync schedules the re-render on the
        // renderer's context.
        NotebookCollapsed = !NotebookCollapsed;
        await InvokeAsync(StateHasChanged);
    }

    private async Task HandleAddCalculatorDashboardBlock((CalculatorBlock block, object widgetParameters) args)
    {
        await OnAddCalculatorDashboardBlock.InvokeAsync(args);
    }

    private async Task HandleCommandBarCommand(ENotebookCommand command)
    {
        switch (command)
        {
            case ENotebookCommand.SetExpanded:
                this.ExpandAllPanels();
                break;
            case ENotebookCommand.SetCollapsed:
                this.CollapseAllPanels();
                break;
            case ENotebookCommand.SetHideWidget:
                // The current HideDashboardPanels value decides the direction. For example, false
                // leads to hiding all panels, which sets it to true for the next call.
                if (HideDashboardPanels)
                {
                    ShowAllDashboardPanels();
                }
                else
                {
                    HideAllDashboardPanels();
                }
                break;
            default:
                // Commands not handled here, such as anything other than expand, collapse or hide
                // widget, go to the parent unchanged.
                await OnNotebookCommandCallback.InvokeAsync(command);
                break;
        }
    }
}
