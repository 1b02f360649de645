/*
 * Picks the logo URL once, when the component initializes. If the cascaded application state has a
 * current tenant, it asks the server settings helper for that tenant's logo. Otherwise it uses the
 * helper's parameterless default.
 */
using Microsoft.AspNetCore.Components;
using valdetor.Studio.Helpers;

namespace valdetor.Studio.Shared.Components
{
    public partial class RediectLoadingComponent : ComponentBase
    {
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required ServerSettingsHelper ServerSettingsHelper { get; set; }
        public string LogoUrl { get; private set; }

        protected override void OnInitialized()
        {
            if (ApplicationState.ApplicationStateContainer.CurrentTenant != null)
            {

                LogoUrl = ServerSettingsHelper.GetApplicationLogo(ApplicationState.GetCurrentTenantName());
            }
            else
            {
                LogoUrl = ServerSettingsHelper.GetApplicationLogo();
            }
        }
    }
}
