/*
 * Sets currentUrl to a base-relative path when the sign-out page initializes. It uses the site
 * root when the query has no timeout redirect URL, and otherwise uses that URL.
 */
using Microsoft.AspNetCore.Components;
using valdetor.Studio.Website.Components.Account.Shared;
using valdetor.Studio.Shared.Resources;
using Microsoft.Extensions.Localization;

namespace valdetor.Studio.Website.Components.Account.Pages
{
    [Route("/Account/Signout")]
    public partial class SignOutPage
    {
        private string? currentUrl;

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [SupplyParameterFromQuery]
        public string? Timeoutredirecturl
        {
            get; set;
        }

        /// <summary>
        /// Page Initialization functions
        /// </summary>
        protected override void OnInitialized()
        {
            if (string.IsNullOrWhiteSpace(Timeoutredirecturl))
            {
                // Converting BaseUri itself gives an empty path, which is the root.
                currentUrl = NavigationManager.ToBaseRelativePath(NavigationManager.BaseUri);
            }
            else
            {
                // ToBaseRelativePath throws if the URL does not start with the app's base URI, so
                // a foreign redirect URL fails here.
                currentUrl = NavigationManager.ToBaseRelativePath(Timeoutredirecturl);
            }
        }
    }
}
