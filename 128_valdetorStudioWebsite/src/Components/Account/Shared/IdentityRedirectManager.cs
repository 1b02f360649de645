using Microsoft.AspNetCore.Components;

namespace valdetor.Studio.Website.Components.Account
{
    /// <summary>
    /// Redirects from the statically rendered account pages. An absolute address is cut down to a path of
    /// this site, so a return URL taken from the query cannot send the user to another host.
    /// </summary>
    public sealed class IdentityRedirectManager(NavigationManager navigationManager)
    {
        public void RedirectTo(string? uri)
        {
            uri ??= "";
            if (!Uri.IsWellFormedUriString(uri, UriKind.Relative))
            {
                uri = navigationManager.ToBaseRelativePath(uri);
            }

            navigationManager.NavigateTo(uri);
        }

        public void RedirectTo(string uri, Dictionary<string, object?> queryParameters)
        {
            var uriWithoutQuery = navigationManager.ToAbsoluteUri(uri).GetLeftPart(UriPartial.Path);
            RedirectTo(navigationManager.GetUriWithQueryParameters(uriWithoutQuery, queryParameters));
        }
    }
}
