/*
 * Renders an enrichment notebook as a header above a list of block panels. The user can collapse
 * it to a narrow vertical strip and, unless it is read-only, reorder its blocks by dragging.
 * OnInitialized fixes a container id once, BuildRenderTree writes that id onto the block list, and
 * OnAfterRenderAsync passes it to the injected DragReorderService after the first render and again
 * after each expand, which ToggleNotebook signals through the _reattachReorder flag. Notebook
 * commands from the command bar and block commands from each panel are forwarded to the parent
 * through the event callbacks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Shared.Enums;
using valdetor.Shared.Services;
using valdetor.Shared.Utils;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.Shared.Resources;
using valdetor.Engine.EnrichmentAPI;

namespace valdetor.Studio.Shared.Pages.DerivedAttributes
{
    public class ValdetorDatasetNotebookComponent : ComponentBase
    {
        /// <summary>
        /// Inner path markup for the toggle icon, shared by the expanded header and the collapsed
        /// strip; the collapsed strip shows it rotated 180 degrees.
        /// </summary>
        private const string ToggleIconPath = "<path d=\"m13.789 7.155c.141-.108.3-.157.456-.157.389 0 .755.306.755.749v8.501c0 .445-.367.75-.755.75-.157 0-.316-.05-.457-.159-1.554-1.203-4.199-3.252-5.498-4.258-.184-.142-.29-.36-.29-.592 0-.23.107-.449.291-.591 1.299-1.002 3.945-3.044 5.498-4.243z\"></path>";

        private const string LockIconMarkup = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 20 20\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\"><path fill-rule=\"evenodd\" d=\"M10 1a4.5 4.5 0 00-4.5 4.5V9H5a2 2 0 00-2 2v6a2 2 0 002 2h10a2 2 0 002-2v-6a2 2 0 00-2-2h-.5V5.5A4.5 4.5 0 0010 1zm3 8V5.5a3 3 0 10-6 0V9h6z\" clip-rule=\"evenodd\"></path></svg>";

        [Inject]
        public DragReorderService? ReorderService { get; set; }

        /// <summary>
        /// Toggled only by ToggleNotebook. When true, BuildRenderTree emits the narrow collapsed
        /// strip instead of the header and block list.
        /// </summary>
        public bool NotebookCollapsed { get; private set; } = false;

        /// <summary>
        /// Set by ToggleNotebook when the notebook is expanded, and consumed and cleared by the
        /// next OnAfterRenderAsync call, so the reorder setup runs once per expand.
        /// </summary>
        private bool _reattachReorder = false;

        /// <summary>
        /// DOM id of the block list element, which is also the handle given to
        /// ReorderService.Create. It is assigned only in OnInitialized, so a Notebook parameter
        /// that changes later does not change it.
        /// </summary>
        public string? ContainerId { get; set; }

        [Parameter]
        public ValdetorEnrichmentNotebook? Notebook { get; set; }

        [Parameter]
        public bool MiniMode { get; set; } = false;

        [Parameter]
        public bool DisableActivitiesButton { get; set; } = false;

        [Parameter]
        public bool DisableCleanUpButton { get; set; } = false;

        [Parameter]
        public bool DisablePerformanceButton { get; set; } = false;

        [Parameter]
        public bool DisableConformanceButton { get; set; } = false;

        [Parameter]
        public bool Collapsible { get; set; } = false;

        [Parameter]
        public bool DisablePasteButton { get; set; } = false;

        [Parameter]
        public bool ReadOnlyMode { get; set; } = false;

        [Parameter]
        public EventCallback<EEnrichmentNotebookCommand> OnNotebookCommandCallback { get; set; }

        [Parameter]
        public EventCallback<(EOperatorBlockCommand command, EnrichmentBlock block)> OnCommandCallback { get; set; }

        [Parameter]
        public EventCallback<(EnrichmentBlock block, string purpose)> OnPackageUpload { get; set; }

        [Parameter]
        public bool HideParameters { get; set; } = false;

        /// <summary>
        /// Set through the reference capture on every rendered panel; with several blocks it ends
        /// up referring to whichever panel was captured last.
        /// </summary>
        public ValdetorDatasetBlockPanelComponent? PanelContent { get; set;}

        /// <summary>
        /// Initialized to an empty list in OnInitialized and not filled anywhere in this component.
        /// </summary>
        public List<ValdetorDatasetBlockPanelComponent>? Panels { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        protected override void OnInitialized()
        {
            Panels = new List<ValdetorDatasetBlockPanelComponent>();

            // Ids based on the notebook id give a stable, per-notebook container, for example
            // "notebook-block-panel-" followed by that id. Without a notebook, a new Guid keeps
            // the id unique across component instances.
            if (Notebook != null)
                ContainerId = $"notebook-block-panel-{Notebook.EnrichmentNotebookId}";
            else
                ContainerId = $"notebook-block-panel-{Guid.NewGuid()}";
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Drag reordering is attached after the first render, and again after the notebook is
            // expanded, because the element with id ContainerId is recreated then. Toggling
            // ReadOnlyMode later neither adds nor removes it.
            var reattach = _reattachReorder;
            // The flag is read and cleared before the await, so a render that happens while Create
            // is still running does not repeat the setup.
            _reattachReorder = false;
            // Drag reordering is set up only when it is not read-only, a service was injected and
            // there is an id to target.
            if ((firstRender || reattach) && !ReadOnlyMode && ReorderService != null && !string.IsNullOrWhiteSpace(ContainerId))
            {
                await ReorderService.Create(ContainerId);
            }

        }

        /// <summary>
        /// Flips between the collapsed strip and the full view. Only an expand requests
        /// re-attaching drag reordering, because collapsing removes the block list element.
        /// </summary>
        private async Task ToggleNotebook()
        {
            NotebookCollapsed = !NotebookCollapsed;
            if (!NotebookCollapsed)
                _reattachReorder = true;
            // Calling StateHasChanged through InvokeAsync runs it on the renderer's dispatcher.
            await InvokeAsync(() => StateHasChanged());
        }

        /// <summary>
        /// Gives the read-only flag that each block panel receives. An engine-generated notebook
        /// forces true regardless of ReadOnlyMode. For example, with EngineGenerated true and
        /// ReadOnlyMode false, the header still shows the command bar, but every panel is
        /// read-only. A null Notebook or a false EngineGenerated falls back to ReadOnlyMode.
        /// </summary>
        public bool SetReadOnlyMode()
        {
            if (Notebook?.EngineGenerated ?? false)
            {
                return true;
            }

            return ReadOnlyMode;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Without a notebook nothing is rendered, not even the container element.
            if (Notebook == null)
                return;

            // The collapsed branch uses sequence numbers 49 to 65, which are separate from the
            // expanded branch's 0 to 48, so the renderer's diff does not match elements across the
            // two layouts.
            if (NotebookCollapsed)
            {
                // Collapsed: toggle icon with the notebook name written vertically
                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "tw-flex tw-flex-col tw-items-center tw-pr-2 tw-space-y-4 tw-h-full tw-border-r");

                builder.OpenElement(51, "svg");
                builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleNotebook));
                builder.AddAttribute(53, "class", "tw-cursor-pointer tw-text-headertext hover:tw-text-headertext-hover tw-w-6 tw-h-6 tw-rotate-180");
                builder.AddAttribute(54, "fill", "currentColor");
                builder.AddAttribute(55, "clip-rule", "evenodd");
                builder.AddAttribute(56, "fill-rule", "evenodd");
                builder.AddAttribute(57, "stroke-linejoin", "round");
                builder.AddAttribute(58, "stroke-miterlimit", "2");
                builder.AddAttribute(59, "viewBox", "0 0 24 24");
                builder.AddAttribute(60, "xmlns", "http://www.w3.org/2000/svg");
                builder.AddMarkupContent(61, ToggleIconPath);
                builder.CloseElement();

                builder.OpenElement(63, "span");
                builder.AddAttribute(64, "class", "tw-vertical-lr tw-font-Poppins tw-font-bold tw-text-headertext");
                builder.AddContent(65, Notebook?.Name);
                builder.CloseElement();

                builder.CloseElement();
                return;
            }

            // Expanded layout: an outer column holding the header row, a divider and the
            // scrollable block list.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-auto tw-flex-1 tw-w-full tw-p-4 tw-pr-2 tw-rounded-lg tw-bg-containerwrapper-alternate tw-shadow-inner tw-flex tw-flex-col tw-space-y-3");

            // Header
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", MiniMode ? "tw-flex tw-items-center tw-justify-between tw-w-full" : "tw-flex tw-items-center tw-justify-between tw-w-full tw-p-3");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-flex tw-items-center tw-justify-between tw-w-96 tw-pr-2");

            // The collapse toggle is offered only when Collapsible is set and the notebook is not
            // read-only, so a read-only notebook cannot be collapsed from here.
            if (Collapsible && !ReadOnlyMode)
            {
                builder.OpenElement(6, "svg");
                builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleNotebook));
                builder.AddAttribute(8, "class", "tw-cursor-pointer tw-text-headertext hover:tw-text-headertext-hover tw-w-6 tw-h-6");
                builder.AddAttribute(9, "fill", "currentColor");
                builder.AddAttribute(10, "clip-rule", "evenodd");
                builder.AddAttribute(11, "fill-rule", "evenodd");
                builder.AddAttribute(12, "stroke-linejoin", "round");
                builder.AddAttribute(13, "stroke-miterlimit", "2");
                builder.AddAttribute(14, "viewBox", "0 0 24 24");
                builder.AddAttribute(15, "xmlns", "http://www.w3.org/2000/svg");
                builder.AddMarkupContent(16, ToggleIconPath);
                builder.CloseElement();
            }

            // Editable notebooks get the command bar, and read-only ones get a locked badge
            // instead. Because this branch runs only when ReadOnlyMode is false, the command bar's
            // ReadOnly parameter always receives false here.
            if (!ReadOnlyMode)
            {
                builder.OpenComponent<EnrichmentNotebookCommandBar>(17);
                builder.AddComponentParameter(18, "MiniMode", MiniMode);
                builder.AddComponentParameter(19, "ReadOnly", ReadOnlyMode);
                builder.AddComponentParameter(20, "DisableActivitiesButton", DisableActivitiesButton);
                builder.AddComponentParameter(21, "DisableCleanUpButton", DisableCleanUpButton);
                builder.AddComponentParameter(22, "DisableConformanceButton", DisableConformanceButton);
                builder.AddComponentParameter(23, "DisablePerformanceButton", DisablePerformanceButton);
                builder.AddComponentParameter(24, "DisablePasteButton", DisablePasteButton);
                // Wraps the parent's notebook command callback so each command-bar click is passed
                // straight through with the same command value.
                builder.AddComponentParameter(25, "OnCommandButtonClicked",
                    EventCallback.Factory.Create<EEnrichmentNotebookCommand>(this, async command => await OnNotebookCommandCallback.InvokeAsync(command)));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "tw-flex tw-items-center tw-justify-end tw-flex-1");
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "tw-flex tw-items-center tw-space-x-1 tw-px-3 tw-py-1 tw-rounded tw-bg-purple-100 tw-text-purple-700 tw-font-semibold tw-text-sm tw-border tw-border-purple-300");
                builder.AddMarkupContent(30, LockIconMarkup);
                builder.OpenElement(31, "span");
                // The badge text comes from the shared resources through the injected localizer.
                builder.AddContent(32, L["Enrichment.EngineControlled"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            // Divider
            builder.AddMarkupContent(34, "<div class=\"tw-w-full tw-flex tw-items-center tw-px-3\"><div class=\"tw-w-full tw-h-px tw-border-b-2 \"></div></div>");

            // Block list
            builder.OpenElement(35, "div");
            // This id must match ContainerId, since ReorderService.Create locates the list by that
            // id after render.
            builder.AddAttribute(36, "id", ContainerId);
            builder.AddAttribute(37, "class", "tw-flex-1 tw-flex tw-flex-col tw-space-y-2 tw-pr-2 tw-pt-2 tw-overflow-y-auto");
            // Exposes the notebook id on the list element as a data attribute.
            builder.AddAttribute(38, "data-list-id", Notebook.EnrichmentNotebookId);

            // One cascading wrapper and one panel are rendered per block, in the order of
            // Notebook.Blocks.
            foreach (var block in Notebook.Blocks)
            {
                // Cascading this component lets any descendant of the panel receive the notebook
                // component as a cascading parameter.
                builder.OpenComponent<CascadingValue<ValdetorDatasetNotebookComponent>>(39);
                // Keying both the wrapper and the panel on the block object lets Blazor keep each
                // panel's component instance with its block when the list order changes, instead
                // of reusing instances by position.
                builder.SetKey(block);
                builder.AddComponentParameter(40, "Value", this);
                builder.AddComponentParameter(41, "ChildContent", (RenderFragment)(child =>
                {
                    child.OpenComponent<ValdetorDatasetBlockPanelComponent>(42);
                    child.AddComponentParameter(43, "Block", block);
                    // SetReadOnlyMode is evaluated per block during each render, so a change to
                    // EngineGenerated or ReadOnlyMode reaches every panel on the next render.
                    child.AddComponentParameter(44, "ReadOnlyMode", SetReadOnlyMode());
                    // Forwards the parent's block command callback to each panel, so a command
                    // raised by a panel reaches the parent with its command and block.
                    child.AddComponentParameter(45, "OnCommandCallback", EventCallback.Factory.Create<(EOperatorBlockCommand, EnrichmentBlock)>(this, OnCommandCallback));
                    child.AddComponentParameter(46, "NotebookId", Notebook.EnrichmentNotebookId);
                    child.AddComponentParameter(47, "HideParameters", HideParameters);
                    child.SetKey(block);
                    // The capture callback overwrites PanelContent each time any panel instance is
                    // captured.
                    child.AddComponentReferenceCapture(48, panel => PanelContent = (ValdetorDatasetBlockPanelComponent)panel);
                    child.CloseComponent();
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
