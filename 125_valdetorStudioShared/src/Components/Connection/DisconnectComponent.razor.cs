/*
 * Blazor component that keeps a refresh link for the current route and, on isolated viewer pages,
 * passes a JavaScript reconnect handler a ping URL. OnInitialized makes unique element ids,
 * subscribes UpdateCurrentRoute to navigation events and records whether the page is an isolated
 * viewer page. OnAfterRenderAsync reads that flag once, on first render. Each later navigation
 * rebuilds CurrentLocation from the new location and the current tenant and project ids, then
 * re-renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Helpers.TinyUrl;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components.Connection
{
    public partial class DisconnectComponent : ComponentBase
    {
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Inject]
        public required NavigationManager Navigator { get; set; }

        [Inject]
        public required ILogger<DisconnectComponent> Logger { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required IJSRuntime JSRuntime { get; set; }

        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        public string CurrentLocation { get; set; }

        public string ElementId { get; set; }
        public string VisibleElementId { get; set; }

        public bool IsIsolatedDashboardPage { get; private set; }



        protected override void OnInitialized()
        {
            // A fresh GUID suffix keeps both ids unique when several instances render on one page.
            ElementId = $"navigationCurrentRoute-{Guid.NewGuid()}";
            VisibleElementId = $"disconnectComponent-{Guid.NewGuid()}";
            // Without a navigator the isolated-page flag stays false, so the JavaScript hookup
            // below is skipped.
            if (Navigator != null)
            {
                // Only navigations after initialisation update CurrentLocation, so it stays unset
                // for the route the component first loads on.
                Navigator.LocationChanged += UpdateCurrentRoute;
                IsIsolatedDashboardPage = ApplicationState.CheckIfIsolatedViewerPage();
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // The flag is fixed in OnInitialized and is not rechecked on later navigations.
                if (IsIsolatedDashboardPage)
                {
                    // BaseUri always ends with a slash, so the relative path is appended directly.
                    var newUrl = Navigator.BaseUri + "api/ping/unauthorizedping";
                    // JavaScript interop runs here rather than in OnInitialized because interop
                    // calls need a rendered page.
                    await JSRuntime.InvokeVoidAsync("refreshConnectionHandler", "components-reconnect-modal", newUrl);
                }
            }
        }

        private void UpdateCurrentRoute(object sender, LocationChangedEventArgs e)
        {
            try
            {
                // If either id is missing, the previous CurrentLocation is kept, but the component
                // still re-renders.
                if (ApplicationState.HasTenant() && ApplicationState.HasProject())
                {
                    CurrentLocation = TinyUrlGenerator.GenerateInternalRefreshLink(e.Location, ApplicationState.GetCurrentTenantId(), ApplicationState.GetCurrentProjectId());
                }
                StateHasChanged();
            }
            catch (Exception ex)
            {
                // Catching here keeps a failure in link generation or rendering from escaping the
                // navigation event handler.
                MessageService.LogError(ex.Message, ex);
            }
        }
    }
}
