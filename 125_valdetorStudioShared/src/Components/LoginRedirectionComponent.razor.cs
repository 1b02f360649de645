/*
 * On initialization, sends the browser to the sign-in endpoint with a full page load. When the
 * application state reports a shared-link URL, the current URL is added as PostUrl.
 */
using Microsoft.AspNetCore.Components;

namespace valdetor.Studio.Shared.Components;

public class LoginRedirectionComponent : ComponentBase
{
    [Inject]
    public NavigationManager? Navigator { get; set; }

    [Parameter]
    public string? RedirectionUrl { get; set; }

    [CascadingParameter]
    public ValdetorApplicationState? ApplicationState { get; set; }
    protected override void OnInitialized()
    {
        if (ApplicationState != null && ApplicationState.CheckIfSharedLinkURL())
        {
            // EscapeDataString encodes the whole current address, so its '?', '&' and '/'
            // characters travel inside a single PostUrl query value.
            Navigator?.NavigateTo(Navigator.BaseUri + "MicrosoftIdentity/Account/SignIn?PostUrl=" + System.Uri.EscapeDataString(Navigator.Uri) , true);
            return;
        }

        Navigator?.NavigateTo(Navigator.BaseUri + "MicrosoftIdentity/Account/SignIn", true);
    }
}
