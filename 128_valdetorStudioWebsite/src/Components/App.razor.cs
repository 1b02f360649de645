/*
 * Chooses, per request, how pages render and which version string to append to CSS links. Certain
 * path prefixes render statically and everything else runs interactively on the server. CSS
 * versions change on every request in development and stay fixed otherwise.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;

namespace valdetor.Studio.Website.Components
{
    public partial class App : ComponentBase
    {
        #region private properties

        /// <summary>
        /// Read from the cascaded request context, so it is only usable while the request is being
        /// rendered.
        /// </summary>
        [CascadingParameter]
        private HttpContext HttpContext { get; set; } = default!;

        /// <summary>
        /// Matching is by whole segment and ignores case, so "/account/login" gets null (static
        /// rendering) while "/Accounts" gets interactive server mode without prerendering.
        /// </summary>
        private IComponentRenderMode? RenderModeForPage =>
            HttpContext.Request.Path.StartsWithSegments("/Account", StringComparison.OrdinalIgnoreCase) ||
            HttpContext.Request.Path.StartsWithSegments("/Signout", StringComparison.OrdinalIgnoreCase) ||
            HttpContext.Request.Path.StartsWithSegments("/updater", StringComparison.OrdinalIgnoreCase) ||
            HttpContext.Request.Path.StartsWithSegments("/company", StringComparison.OrdinalIgnoreCase) ||
            HttpContext.Request.Path.StartsWithSegments("/auth", StringComparison.OrdinalIgnoreCase)
                ? null
                : new InteractiveServerRenderMode(prerender: false);

        #endregion private properties

        #region private methods

        private string GetCSSVersion()
        {
            //When debugging we want to refresh the css files each request. 
            var environmentName = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT");
            if (environmentName == "Development" || environmentName == "Localhost")
            {
                // The local time string changes each second, so browsers see a new version and
                // refetch the CSS.
                return DateTime.Now.ToString();
            }
            else
            {
                // Stays the same across requests until the product version changes, so browsers
                // can keep cached CSS.
                return valdetor.Studio.Types.CyraNexStaticInfo.ProductVersion;
            }
        }

        #endregion private methods
    }
}
