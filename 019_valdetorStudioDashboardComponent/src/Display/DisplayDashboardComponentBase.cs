/*
 * Defines the common shape of a dashboard Blazor component: parameters passed in by the hosting
 * panel, an injected session bus, and abstract hooks through which the host resizes a component
 * and reads back its options and types.
 */
namespace valdetor.Studio.DashboardComponents.Display
{
    using Microsoft.AspNetCore.Components;
    using valdetor.ComponentBus;
    using System;
    using System.Collections.Generic;

    public abstract class DisplayDashboardComponentBase : ComponentBase
    {
        [Parameter]
        public Guid PanelId { get; set; }

        [Parameter]
        public string Description { get; set; }

        [Parameter]
        public object Data { get; set; }

        [Parameter]
        public Dictionary<string, object> ExtraOptions { get; set; }

        [Parameter]
        public EventCallback<Guid> OnLink { get; set; }

        [Parameter]
        public Guid? TenantId { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        /// <summary>
        /// This is not a [Parameter], so it is set directly on the instance rather than passed in
        /// through rendering.
        /// </summary>
        public bool Resizing { get; set; }

        public abstract void UpdateSize();

        public abstract object GetOptions();

        public abstract Type GetComponentType();

        public abstract Type GetComponentOptionsType();
    }
}
