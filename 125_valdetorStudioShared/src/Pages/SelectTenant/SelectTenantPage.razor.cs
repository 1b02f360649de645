/*
 * Lets a logged-in user pick which of their tenants to work in, on the /selecttenant route with a
 * blank layout. The tenant list comes from the cascading application state. After the first render
 * the page either redirects to an expiry page, lists every active tenant when there are five or
 * fewer, or waits for a search. Disabled and expired tenants are filtered out of every list it
 * builds. Submitting a tenant loads it into application state, then navigates to desktop setup, a
 * local return URL, the BPMN repository or the projects page, in that order of precedence.
 */
using valdetor.Actions;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Types;
using valdetor.Super.Components.Status;
using valdetor.Blazor.SimpleComponents.Inputs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Services = valdetor.Studio.Shared.Services;
using valdetor.Shared.Components.SearchBar;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.SelectTenant
{
    [Authorize(Policy = "LoggedInPolicy")]
    [Layout(typeof(BlankLayout))]
    [Route("/selecttenant")]
    public partial class SelectTenantPage : ComponentBase
    {
        /// <summary>
        /// Bound from the ReturnUrl query-string value. It is used after a tenant is chosen only if
        /// it resolves to this app's own scheme, host and port.
        /// </summary>
        [SupplyParameterFromQuery]
        public string ReturnUrl { get; set; } = null;

        [Inject]
        public required NavigationManager Navigator { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required ILogger<SelectTenantPage> Log { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ActionLogScopedService ActionLogScoped { get; set; }

        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Holds the last accepted search text; a search of one or two characters leaves it
        /// unchanged.
        /// </summary>
        public string SearchString { get; private set; } = default!;

        private Guid SelectedTenant { get; set; }

        private ValdetorSearchBar SearchBar { get; set; } = default!;

        public bool LoadingTenant { get; private set; }

        public bool LoadingProject { get; private set; }

        /// <summary>
        /// Set during initialization when a project is already current, so the markup can offer a
        /// way back.
        /// </summary>
        public bool ShowGoBackHome { get; private set; } = false;

        /// <summary>
        /// Tenants offered for selection. It starts empty and stays empty for users with more than
        /// five tenants until they search or ask to show all.
        /// </summary>
        private List<TblTenant> FilteredTenants { get; set; } = new List<TblTenant>();

        protected override async Task OnInitializedAsync()
        {
            // Any exception here, including one from loading server colors, is shown as a message
            // instead of failing the page.
            try
            {
                // if user does not have any tenants return him back to login page
                if (ApplicationState.ApplicationStateContainer.UserTenants == null)
                {
                    Navigator.NavigateTo("/", replace: false);
                }
                if (ApplicationState.ApplicationStateContainer.CurrentProject != null)
                {
                    ShowGoBackHome = true;
                }
                await ApplicationState.LoadServerColors();
            }
            catch (Exception e)
            {
                MessageService.ShowError(e);
            }
        }

        protected override void OnAfterRender(bool firstRender)
        {
            // Runs only after the first render. The closing StateHasChanged is needed because the
            // list is changed here, outside the normal render cycle.
            if (firstRender)
            {
                try
                {
                    // A null tenant list throws here and reaches the catch block as an error
                    // message.
                    ArgumentNullException.ThrowIfNull(ApplicationState.ApplicationStateContainer.UserTenants);

                    var activeTenants = ApplicationState.ApplicationStateContainer.UserTenants
                        .Where(t => !t.TenantDisabled && !Services.TenantService.IsTenantExpired(t))
                        .ToList();

                    // Redirects only when the user has tenants, none are usable, and at least one
                    // is expired. If every tenant is merely disabled, the page stays with an empty
                    // list.
                    if (ApplicationState.ApplicationStateContainer.UserTenants.Any() &&
                        !activeTenants.Any())
                    {
                        if (ApplicationState.ApplicationStateContainer.UserTenants.Any(t => Services.TenantService.IsTenantExpired(t)))
                        {
                            Navigator.NavigateTo("/tenant-expired", replace: false);
                            return;
                        }
                    }

                    // Example: with 4 tenants, one of them disabled, the 3 active ones show at
                    // once; with 6 tenants nothing shows until a search.
                    if (ApplicationState.ApplicationStateContainer.UserTenants.Count() <= 5)
                    {
                        HandleOnShowAllTenant();
                    }

                    StateHasChanged();
                }
                catch (Exception e)
                {
                    MessageService.ShowError(e);
                }
            }
        }

        private async Task HandleOnSubmitTenant(TblTenant tenant)
        {
            try
            {
                // Disabled is checked before expiry, so a tenant that is both gets the disabled
                // message.
                if (tenant.TenantDisabled)
                {
                    MessageService.ShowError($"The tenant '{tenant.DisplayName}' has been disabled. Please contact your administrator.");
                    return;
                }

                if (Services.TenantService.IsTenantExpired(tenant))
                {
                    MessageService.ShowError($"The tenant '{tenant.DisplayName}' has expired. Please contact your administrator.");
                    return;
                }

                // The loading flag is raised, and after a fixed 1500 ms pause a re-render is
                // requested through InvokeAsync, so the flag reaches the markup before the tenant
                // loads.
                LoadingProject = true;
                await Task.Delay(1500);
                await InvokeAsync(StateHasChanged);

                // The tenant load completes before any of the navigation below runs.
                await ApplicationState.LoadTenant(tenant.TenantId);

                // Desktop mode with default user always goes to setup
                if (CyraNexStaticInfo.IsDesktop &&
                    string.Equals(ApplicationState.ApplicationStateContainer?.CurrentUser?.Emails, valdetor.DatabaseRepository.DesktopSeedIdentity.UserEmail, StringComparison.OrdinalIgnoreCase))
                {
                    Navigator.NavigateTo("desktop/setup");
                    return;
                }

                // If we have a return URL from a deep link, navigate back to it with tenant parameter
                if (!string.IsNullOrEmpty(ReturnUrl) && IsLocalUrl(ReturnUrl))
                {
                    // Example: "/diagram?id=5" becomes "/diagram?id=5&tenant=acme", while
                    // "/diagram" becomes "/diagram?tenant=acme".
                    var separator = ReturnUrl.Contains('?') ? "&" : "?";
                    // The tenant name is escaped so that spaces or ampersands in it cannot break
                    // the query. forceLoad performs a full page load.
                    Navigator.NavigateTo(ReturnUrl + separator + "tenant=" + Uri.EscapeDataString(tenant.Name), forceLoad: true);
                    return;
                }

                // Navigate based on package mode
                if (ApplicationState.IsBpmnOnly())
                {
                    Navigator.NavigateTo("bpmn/repository", forceLoad: true);
                }
                else
                {
                    Navigator.NavigateTo("projects", replace: false);
                }
            }
            catch (Exception e)
            {
                MessageService.ShowError(e);
            }
        }

        /// <summary>
        /// Resolves url against the base address and compares only scheme, host and port, ignoring
        /// case. A relative path such as /diagram passes, and an absolute URL to another host
        /// fails. A malformed URI returns false.
        /// </summary>
        private bool IsLocalUrl(string url)
        {
            try
            {
                var target = Navigator.ToAbsoluteUri(url);
                var baseUri = new Uri(Navigator.BaseUri);
                return string.Equals(target.GetLeftPart(UriPartial.Authority), baseUri.GetLeftPart(UriPartial.Authority), StringComparison.OrdinalIgnoreCase);
            }
            catch (UriFormatException)
            {
                return false;
            }
        }

        private void HandleOnShowAllTenant()
        {
            try
            {
                // Clears the search text so the search state matches the full list.
                SearchString = "";
                ArgumentNullException.ThrowIfNull(ApplicationState.ApplicationStateContainer.UserTenants);
                FilteredTenants = ApplicationState.ApplicationStateContainer.UserTenants
                    .Where(t => !t.TenantDisabled && !Services.TenantService.IsTenantExpired(t))
                    .ToList();
            }
            catch (Exception e)
            {
                MessageService.ShowError(e);
            }
        }

        private void HandleOnSearchTenant(string tenantName)
        {
            try
            {
                // Empty or whitespace input clears both the list and the search text. One or two
                // characters change nothing. Three or more filter active tenants by display name,
                // ignoring case under the current culture; for example, "acm" matches "Acme Ltd".
                if (!string.IsNullOrWhiteSpace(tenantName))
                {
                    if(tenantName.Length > 2)
                    {
                        SearchString = tenantName;
                        ArgumentNullException.ThrowIfNull(ApplicationState.ApplicationStateContainer.UserTenants);
                        FilteredTenants = ApplicationState.ApplicationStateContainer.UserTenants
                            .Where(t => !t.TenantDisabled && !Services.TenantService.IsTenantExpired(t) && t.DisplayName.Contains(tenantName, StringComparison.CurrentCultureIgnoreCase))
                            .ToList();
                    }
                }
                else
                {
                    SearchString = tenantName;
                    FilteredTenants = new List<TblTenant>();
                }
            }
            catch (Exception e)
            {
                MessageService.ShowError(e);
            }
        }

        /// <summary>
        /// Leaves the choice of destination to the application state.
        /// </summary>
        private async Task NavigateToHome()
        {
            await ApplicationState.NavigateToBestPage();
        }

        private void SignOut()
        {
            string signoutEndpoint = GenerateSignoutEndpoint();

            // An empty endpoint navigates to the app's base address with a full reload.
            Navigator?.NavigateTo(signoutEndpoint ?? string.Empty, forceLoad: true);
        }

        private string GenerateSignoutEndpoint()
        {
            // Only the Identity method has a sign-out path here; Entra ID and any other method
            // yield an empty string.
            return CyraNexStaticInfo.AuthenticationMethod switch
            {
                AuthenticationType.EntraID => string.Empty,
                AuthenticationType.Identity => "Account/Signout",
                _ => string.Empty,
            };
        }
    }
}
