/*
 * Renders a notebook as a vertical list of block panels, with an optional Expand All / Collapse
 * All toolbar above it. Each block is wrapped in a cascading value of this component. That lets
 * every ValdetorBlockPanelComponent add itself to Panels when it initializes and remove itself on
 * a Delete command, and the toolbar actions walk that list. The list element gets a DOM id built
 * from the notebook id, and after the first render that has a notebook, the id is passed once to
 * DragReorderService unless the notebook is read-only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Engine.Blocks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using valdetor.Shared.Enums;
using valdetor.Shared.Services;

namespace valdetor.Studio.Shared.Components.ValdetorBlockNotebook;

public class ValdetorBlockNotebookDashboardComponent : ComponentBase
{
    [Parameter]
    public ValdetorNotebook Notebook { get; set; }

    [Parameter]
    public bool ReadOnlyMode { get; set; }

    [Parameter]
    public EventCallback<(EBlockCommand Command, BaseBlock WorkflowBlock)> OnCommandCallback { get; set; }

    [Parameter]
    public EventCallback<(CalculatorBlock calculatorBlock, object valueObject)> OnAddCalculatorDashboardBlock { get; set; }

    [Parameter]
    public bool HideParameters { get; set; }

    [Parameter]
    public bool MiniMode { get; set; }

    [Inject]
    public required IJSRuntime JSRuntime { get; set; }

    [Inject]
    public required DragReorderService ReorderService { get; set; }

    /// <summary>
    /// DOM id of the panel list element; the same string is rendered as the element id and passed
    /// to ReorderService, so both must agree.
    /// </summary>
    public string ContainerId { get; set; }

    /// <summary>
    /// Set on the first after-render that sees a notebook, so reorder wiring is attempted at most
    /// once per component instance.
    /// </summary>
    private bool _reorderWired;

    /// <summary>
    /// Every panel's reference capture overwrites this, so it holds whichever panel reference was
    /// captured most recently, not a particular block's panel.
    /// </summary>
    public ValdetorBlockPanelComponent PanelContent { get; set; }

    /// <summary>
    /// Filled by the panels themselves, which add on initialization and remove on Delete; Expand
    /// All and Collapse All act only on what is listed here.
    /// </summary>
    public List<ValdetorBlockPanelComponent> Panels { get; set; }

    protected override void OnInitialized()
    {
        Panels = new List<ValdetorBlockPanelComponent>();
        // With a notebook the id is stable, "notebook-block-panel-" followed by NotebookId;
        // without one a fresh Guid keeps it unique until OnParametersSet replaces it.
        if (Notebook is not null)
        {
            ContainerId = $"notebook-block-panel-{Notebook.NotebookId}";
            return;
        }

        ContainerId = $"notebook-block-panel-{Guid.NewGuid()}";
    }

    protected override void OnParametersSet()
    {
        // A notebook supplied after the first render takes over the container id.
        if (Notebook is not null)
            ContainerId = $"notebook-block-panel-{Notebook.NotebookId}";
    }

    /// <summary>
    /// Invoked after each time the component has been rendered. Note that the component does
    /// not automatically re-render after the completion of any returned <see cref="T:System.Threading.Tasks.Task" />, because
    /// that would cause an infinite render loop.
    /// </summary>
    /// <param name="firstRender">
    /// Set to <c>true</c> if this is the first time
    /// <see cref="M:Microsoft.AspNetCore.Components.ComponentBase.OnAfterRenderAsync(System.Boolean)" /> has been invoked
    /// on this component instance; otherwise <c>false</c>.
    /// </param>
    /// <returns>A <see cref="T:System.Threading.Tasks.Task" /> representing any asynchronous operation.</returns>
    /// <remarks>
    /// The <see cref="M:Microsoft.AspNetCore.Components.ComponentBase.OnAfterRenderAsync(System.Boolean)" /> and <see cref="M:Microsoft.AspNetCore.Components.ComponentBase.OnAfterRender(System.Boolean)" /> lifecycle methods
    /// are useful for performing interop, or interacting with values received from <c>@ref</c>.
    /// Use the <paramref name="firstRender" /> parameter to ensure that initialization work is only performed
    /// once.
    /// </remarks>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Waits for a notebook because BuildRenderTree renders no list element while Notebook is
        // null, so there would be nothing to attach to.
        if (!_reorderWired && Notebook is not null)
        {
            // The flag is set before the read-only check, so a notebook first rendered read-only
            // gets no reorder wiring later, even if ReadOnlyMode turns false.
            _reorderWired = true;
            if (!ReadOnlyMode && !string.IsNullOrWhiteSpace(ContainerId))
                await ReorderService.Create(ContainerId);
        }
    }

    public void CollapseAllPanels()
    {
        // Goes through each panel's header rather than setting IsCollapsed directly, and only for
        // panels not yet collapsed.
        Panels.ForEach(x =>
        {
            if (!x.IsCollapsed)
                x.PanelHeader.CollapseContent(true);
        });
    }

    public void ExpandAllPanels()
    {
        Panels.ForEach(x =>
        {
            if (x.IsCollapsed)
                x.PanelHeader.CollapseContent(false);
        });

    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Notebook is null)
            return;

        // MiniMode hides only the toolbar; the list is still rendered.
        if (!MiniMode)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-12 tw-text-sm tw-font-semibold tw-font-Poppins tw-px-3 tw-text-bodytext");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-2 tw-group tw-cursor-pointer hover:tw-text-secondary");
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExpandAllPanels));
            builder.AddMarkupContent(5, "<i class=\"fas fa-expand\"></i>");
            builder.AddMarkupContent(6, "<div>Expand All</div>");
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-flex tw-items-center tw-space-x-2 tw-group tw-cursor-pointer hover:tw-text-secondary");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CollapseAllPanels));
            builder.AddMarkupContent(11, "<i class=\"fas fa-compress\"></i>");
            builder.AddMarkupContent(12, "<div>Collapse All</div>");
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "id", ContainerId);
        builder.AddAttribute(15, "class", "tw-flex tw-flex-col tw-space-y-2");
        builder.AddAttribute(16, "data-list-id", Notebook.NotebookId);

        foreach (var block in Notebook.Blocks)
        {
            // Each panel reads MiniMode and Panels from this cascaded instance during
            // initialization, so panels depend on this wrapper.
            builder.OpenComponent<CascadingValue<ValdetorBlockNotebookDashboardComponent>>(17);
            builder.AddComponentParameter(18, "Value", this);
            builder.AddComponentParameter(19, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenComponent<ValdetorBlockPanelComponent>(20);
                childBuilder.AddComponentParameter(21, "Block", block);
                childBuilder.AddComponentParameter(22, "ReadOnlyMode", ReadOnlyMode);
                // Wraps the parent's callback so panel commands reach it with the same (command,
                // block) tuple.
                childBuilder.AddComponentParameter(23, "OnCommandCallback",
                    EventCallback.Factory.Create<(EBlockCommand Command, BaseBlock WorkflowBlock)>(this, OnCommandCallback));
                childBuilder.AddComponentParameter(24, "NotebookId", Notebook.NotebookId);
                childBuilder.AddComponentParameter(25, "HideParameters", HideParameters);
                // Keying by the block object keeps each panel instance tied to its block when
                // blocks are reordered, inserted or removed, instead of reusing panels by
                // position.
                childBuilder.SetKey(block);
                childBuilder.AddComponentReferenceCapture(26, value =>
                {
                    PanelContent = (ValdetorBlockPanelComponent)value;
                });
                childBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }
}
