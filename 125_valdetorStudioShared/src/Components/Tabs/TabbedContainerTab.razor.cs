/*
 * Registers itself with the cascaded TabbedContainer after its first render. It draws nothing
 * itself; the container displays its ChildContent.
 */
using Microsoft.AspNetCore.Components;
using System;

namespace valdetor.Studio.Shared.Components.Tabs
{
    public class TabbedContainerTab : ComponentBase
    {
        [CascadingParameter]
        public TabbedContainer? Container { get; set; } = default!;

        [Parameter]
        public string DisplayName { get; set; } = default!;

        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        /// <summary>
        /// Unique per instance, and used by the container to pick the active style.
        /// </summary>
        public Guid TabId { get; private set; } = Guid.NewGuid();

        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                // Without a cascaded container, the tab is never added to any strip.
                Container?.AddTab(this);
            }
        }
    }
}
