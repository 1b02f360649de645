/*
 * Hosts a left sidebar beside the page body, with its content, collapse state and visibility
 * driven by session bus events rather than parameters. OnInitialized subscribes three handlers and
 * keeps the returned ids, which Dispose hands back to unsubscribe. Each handler changes
 * ChildComponent, Collapsed or Ready and then asks for a render through InvokeAsync, so the
 * request runs on the component's dispatcher. BuildRenderTree passes the inverse of Ready as
 * Hidden and passes Collapsed to ValdetorSidebar, and wraps the stored fragment as its child
 * content.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Studio.Shared.Components;
using valdetor.ComponentBus;
using valdetor.Shared.Events;

namespace valdetor.Studio.Shared.Layout
{
    /// <summary>
    /// LeftSidebarLayout
    /// Features:
    /// - Collapsible sidebar whose content is set through session events
    /// - Consistent with other layouts
    /// </summary>
    [Layout(typeof(ValdetorLayout))]
    public class LeftSidebarLayout : LayoutComponentBase, IDisposable
    {
        [Inject]
        public required ISessionBus SessionBus { get; set; }

        /// <summary>
        /// Ids returned by each Subscribe call; OnInitialized replaces the empty list with the
        /// three ids.
        /// </summary>
        public List<Guid> Subscriptions { get; set; } = new List<Guid>();

        RenderFragment ChildComponent { get; set; }
        public bool Collapsed { get; set; } = false;
        /// <summary>
        /// Becomes true once subscriptions exist, and is false only between the two renders of a
        /// refresh.
        /// </summary>
        private bool Ready { get; set; } = false;

        public void Dispose()
        {
            // Removing the handlers here stops later bus events from reaching a layout that is no
            // longer rendered.
            Subscriptions.ForEach(x => SessionBus.Unsubscribe(x));
        }

        protected override void OnInitialized()
        {
            Subscriptions = new List<Guid>
                {
                    SessionBus.Subscribe<UpdateSidebarEvent>(SetSidebarChildComponent),
                    SessionBus.Subscribe<ToggleLeftSidebarEvent>(ToggleSidebar),
                    SessionBus.Subscribe<RefreshSidebarEvent>(async x => await RefreshSidebar(x))
                };

            Ready = true;
        }

        private async Task RefreshSidebar(RefreshSidebarEvent args)
        {
            // A refresh gives two renders: first with the sidebar hidden, then shown again. This
            // makes ValdetorSidebar receive a Hidden change.
            Ready = false;
            // Each flip is followed by its own awaited render request, so the false and true
            // values reach ValdetorSidebar in separate renders.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            Ready = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private void ToggleSidebar(ToggleLeftSidebarEvent args)
        {
            Collapsed = args.Collapsed;
            Task.Delay(1);
            InvokeAsync(StateHasChanged);
        }

        private void SetSidebarChildComponent(UpdateSidebarEvent updateEvent)
        {
            // The fragment captures updateEvent and builds that component type.
            // ComponentParameters must be a Dictionary<string, object> when it renders, because of
            // the cast.
            ChildComponent = (RenderTreeBuilder builder) =>
            {
                builder.OpenComponent(
                    0, updateEvent.ComponentType);
                builder.AddMultipleAttributes(
                    1, (Dictionary<string, object>)updateEvent.ComponentParameters);
                builder.CloseComponent();
            };

            Ready = true;
            Task.Delay(1);
            InvokeAsync(StateHasChanged);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-overflow-hidden tw-h-full tw-w-full tw-p-3");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex-1 tw-flex tw-space-x-3 tw-min-h-0");

            builder.OpenElement(4, "div");
            builder.OpenComponent<ValdetorSidebar>(5);
            builder.AddComponentParameter(6, "Hidden", !Ready);
            builder.AddComponentParameter(7, "Collapsed", Collapsed);
            // Before any UpdateSidebarEvent, ChildComponent is null, so the sidebar renders with
            // no child content.
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.AddContent(9, ChildComponent);
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddContent(10, Body);

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
