using Microsoft.AspNetCore.Components;

namespace valdetor.Studio.Website.Components.Account.Shared
{
    /// <summary>
    /// What the router shows a user who fails a page's authorization: sends the browser to the login page (Desktop: its cookie login path),
    /// with the page asked for as its return URL.
    /// </summary>
    public class RedirectToLogin : ComponentBase
    {
        [Inject]
        private NavigationManager NavigationManager { get; set; } = default!;

        protected override void OnInitialized()
        {
            // Desktop signs its one user in at the cookie scheme's login path; the other modes use the Identity page
            if (valdetor.Studio.Types.CyraNexStaticInfo.IsDesktop)
            {
                NavigationManager.NavigateTo($"login?ReturnUrl={Uri.EscapeDataString("/" + NavigationManager.ToBaseRelativePath(NavigationManager.Uri))}", forceLoad: true);
                return;
            }
            NavigationManager.NavigateTo($"Account/Login?returnUrl={Uri.EscapeDataString(NavigationManager.Uri)}", forceLoad: true);
        }
    }
}
