/*
 * Backs a dashboard panel container that renders caller-supplied header and body fragments and
 * links itself to a panel object as that panel's container. When given a non-empty panel id, it
 * listens on the session bus for image-export requests, acts only on those aimed at that id, and
 * publishes an export dialog event for it. The refresh methods turn a flag on, re-render, then
 * turn it off and re-render again. Dispose releases the bus subscriptions taken at initialization.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Shared.Events;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Components.Dashboard
{
    public partial class PanelContentComponent
    {

        [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject] public required ISessionBus SessionBus { get; set; }
        [Parameter] public string? CssClass { get; set; }
        /// <summary>
        /// Changed only through SetEditMode, where ForceEditMode being true pins it to true
        /// whatever is passed.
        /// </summary>
        public bool EditMode { get; private set; } = false;
        public bool ForceEditMode { get; set; } = false;
        [Parameter] public RenderFragment? HeaderContent { get; set; }
        [Parameter] public string? TextColor { get; set; }
        [Parameter] public bool DebugMode { get; set; } = false;
        [Parameter] public RenderFragment? BodyContent { get; set; }
        [Parameter] public System.Guid? PanelReferenceId { get; set; }
        [Parameter] public DashboardPanelBase? PanelBaseReference { get; set; }
        [Parameter] public EventCallback OnAfterComponentRendered { get; set; }

        public List<Guid> Subscriptions { get; set; } = new List<Guid>();

        public bool Refresh { get; private set; } = false;
        public bool RefreshAllPanel { get; private set; } = false;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await OnAfterComponentRendered.InvokeAsync(EventCallback.Empty);
            }
        }

        protected override void OnInitialized()
        {
            if (PanelReferenceId != null &&
                PanelReferenceId != Guid.Empty)
            {
                // The returned subscription id is kept so Dispose can unsubscribe it; without a
                // usable panel id the list stays empty.
                Subscriptions = new List<Guid>()
                {
                    SessionBus.Subscribe<TriggerPanelExportImageEvent>(async (x) => await HandleTriggerPanelExportImageEvent(x))
                };
            }
            if (PanelBaseReference != null)
            {
                PanelBaseReference.ContainerReference = this;
            }
        }

        private async Task HandleTriggerPanelExportImageEvent(TriggerPanelExportImageEvent x)
        {
            // Every container receives each export event, so only the one whose id matches acts on
            // it.
            if (x?.PanelReferenceId != null &&
                                   x.PanelReferenceId != Guid.Empty && x.PanelReferenceId == PanelReferenceId)
            {
                await Task.Delay(1);
                // Trigger "Export Image" with relevant dashboard and/or panel
                SessionBus.Publish(new ExportImageDialogEvent { ElementId = $"{PanelReferenceId}", ParentElementId = $"{PanelReferenceId}"});
            }
        }
        protected override void OnAfterRender(bool firstRender)
        {
            if (PanelBaseReference != null &&
                PanelBaseReference.ContainerReference == null)
            {
                // Restores the link if the container reference was cleared after initialization.
                PanelBaseReference.ContainerReference = this;

            }
        }

        public async Task RefreshPanelBody()
        {
            // Each Task.Delay(1) yields before re-rendering, so one render sees the flag as true
            // and the next sees it as false.
            Refresh = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            Refresh = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        public async Task RefreshAll()
        {
            RefreshAllPanel = true;


            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            RefreshAllPanel = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        public void SetEditMode(bool editMode)
        {
            if(ForceEditMode == true)
            {
                EditMode = true;
            } else {
            EditMode = editMode;
            }
        }

        public void Dispose()
        {
            // Unsubscribes every id recorded in OnInitialized; an empty list does nothing.
            Subscriptions?.ForEach(SessionBus.Unsubscribe);
        }
    }


}
