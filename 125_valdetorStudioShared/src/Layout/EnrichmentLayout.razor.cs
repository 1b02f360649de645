/*
 * Layout nested in ValdetorLayout whose left sidebar content and collapsed state are driven by
 * session bus events. OnInitialized subscribes three handlers and keeps their ids in Subscriptions
 * so Dispose can unsubscribe each one. An update event swaps in a new sidebar component and marks
 * it Ready, a toggle event sets Collapsed, and a refresh event clears Ready. Each handler queues
 * StateHasChanged through InvokeAsync so the re-render runs on the component's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.Shared.Components.Dataset;
using valdetor.Super.Components.Status;


namespace valdetor.Studio.Shared.Layout
{
    [Layout(typeof(ValdetorLayout))]
    public partial class EnrichmentLayout : LayoutComponentBase, IDisposable
    {
        public void Dispose()
        {
            // Subscriptions stays null when SessionBus was not injected, so both are null-checked.
            Subscriptions?.ForEach(x => {

                 SessionBus?.Unsubscribe(x);

            });
        }

        [Inject] public ISessionBus SessionBus { get; set; }

        protected override void OnInitialized()
        {

            if (SessionBus != null)
            {
                Subscriptions = new List<Guid>()
                {
                    SessionBus.Subscribe<UpdateSidebarEvent>(x =>
                    {
                        SetSidebarChildComponent(x);
                    }),
                    SessionBus.Subscribe<ToggleLeftSidebarEvent>(x =>
                    {
                        ToggleSidebar(x);
                    }),
                    SessionBus.Subscribe<RefreshSidebarEvent>(RefreshSidebar)
                };
            }
        }

        public List<Guid> Subscriptions { get; set; }

        RenderFragment ChildComponent { get; set; }
        public bool Collapsed { get; set; }

        /// <summary>
        /// Ready to draw the left sidebar
        /// </summary>
        bool Ready { get; set; }

        /// <summary>
        /// Ready starts false, so the sidebar is drawn only on the render that follows the first
        /// one.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                    Ready = true;
                StateHasChanged();
            }

        }

        /// <summary>
        /// Ready is set again only by the next UpdateSidebarEvent, so the sidebar stays hidden
        /// until one arrives.
        /// </summary>
        private void RefreshSidebar(RefreshSidebarEvent args)
        {
            this.Ready = false;
            Task.Delay(1);
            this.InvokeAsync(() => { StateHasChanged(); });
        }

        private void ToggleSidebar(ToggleLeftSidebarEvent args)
        {

           this.Collapsed = args.Collapsed;
            Task.Delay(1);

            this.InvokeAsync(() => { StateHasChanged(); });
        }
        private void SetSidebarChildComponent(UpdateSidebarEvent updateEvent)
        {
     
            ChildComponent = builder =>
            {

                // The fragment captures updateEvent, so every later render rebuilds this component
                // type with these parameters until the next update.
                builder.OpenComponent(0, updateEvent.ComponentType);
                builder.AddMultipleAttributes(1, updateEvent.ComponentParameters);

                builder.CloseComponent();
            };

            Ready = true;

            Task.Delay(1);


            this.InvokeAsync(() => { StateHasChanged(); });
        }
    }
}
