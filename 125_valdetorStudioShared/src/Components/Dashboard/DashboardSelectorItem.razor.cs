/*
 * Shows one dashboard as a toggleable choice. Each click flips Selected and reports the dashboard
 * through exactly one of the two callbacks, selected or deselected.
 */
using valdetor.Engine.Blocks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Studio.Shared.Components.Dashboard
{
    public partial class DashboardSelectorItem : ComponentBase
    {
        [Parameter]
        public ValdetorDashboard Dashboard { get; set; }

        [Parameter]
        public EventCallback<ValdetorDashboard> OnDashboardSelected { get; set; }

        [Parameter]
        public EventCallback<ValdetorDashboard> OnDashboardDeSelected { get; set; }

        public bool Selected { get; set; }

        private async Task SelectItem()
        {
            // Flipping first makes the callback match the new state: the first click selects and
            // the second deselects.
            Selected = !Selected;
            if (Selected)
            {
                await OnDashboardSelected.InvokeAsync(Dashboard);
            }
            else
            {
                await OnDashboardDeSelected.InvokeAsync(Dashboard);
            }
        }
    }
}
