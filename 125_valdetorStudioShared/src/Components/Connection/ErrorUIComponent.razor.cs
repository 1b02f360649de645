/*
 * Blazor component that keeps a refresh link for the current route, without the JavaScript ping
 * hookup. OnInitialized subscribes UpdateCurrentRoute to navigation events, and each navigation
 * rebuilds CurrentLocation from the new location plus the current tenant and project ids.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Helpers.TinyUrl;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components.Connection;

public partial class ErrorUIComponent : ComponentBase
{
    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    [Inject]
    public required NavigationManager Navigator { get; set; }

    [Inject]
    public required ILogger<DisconnectComponent> Logger { get; set; }

    [Inject]
    public required MessageService MessageService { get; set; }

    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    public string CurrentLocation { get; set; }

    public string ElementId { get; set; }

    protected override void OnInitialized()
    {
        // The GUID suffix keeps the id unique across instances on one page.
        ElementId = $"navigationCurrentRoute-{Guid.NewGuid()}";
        if (Navigator != null)
        {
            // CurrentLocation is only set by navigations after this point, not for the initial
            // route.
            Navigator.LocationChanged += UpdateCurrentRoute;
        }
    }

    private void UpdateCurrentRoute(object sender, LocationChangedEventArgs e)
    {
        try
        {
            // Both a tenant and a project are required, otherwise the previous link stays in
            // place.
            if (ApplicationState.HasTenant() && ApplicationState.HasProject())
            {
                CurrentLocation = TinyUrlGenerator.GenerateInternalRefreshLink(e.Location, ApplicationState.GetCurrentTenantId(), ApplicationState.GetCurrentProjectId());

            }
            // The component re-renders even when the link was not regenerated.
            StateHasChanged();
        }
        catch (Exception ex)
        {
            // Errors are logged through MessageService instead of escaping the navigation event.
            MessageService.LogError(ex.Message, ex);
        }
    }
}
