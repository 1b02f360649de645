using Microsoft.AspNetCore.Components;

namespace valdetor.Studio.Website.Components.Account.Shared
{
    /// <summary>
    /// What the router shows a user who fails a page's authorization: sends the browser to the login page,
    /// with the page asked for as its return URL.
    /// </summary>
    public class RedirectToLogin : ComponentBase
    {
        [Inject]
        private NavigationManager NavigationManager { get; set; } = default!;

        protected override void OnInitialized()
        {
            NavigationManager.NavigateTo($"Account/Login?returnUrl={Uri.EscapeDataString(NavigationManager.Uri)}", forceLoad: true);
        }
    }
}
