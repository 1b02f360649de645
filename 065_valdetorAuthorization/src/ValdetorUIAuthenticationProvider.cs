/*
 * Supplies Blazor's authentication state. On desktop this is a fixed built-in user. Otherwise it
 * is the current HTTP request's principal, or an unauthenticated empty principal when there is no
 * request context. NotifyAuthenticationStateChanged recomputes that state and pushes it to
 * subscribers.
 */
namespace valdetor.Authorization;

using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Security.Claims;
using Studio.Types;

public class ValdetorUIAuthenticationProvider : AuthenticationStateProvider
{
    private readonly IHttpContextAccessor HttpContext;

    public ValdetorUIAuthenticationProvider(IHttpContextAccessor httpContextAccessor)
    {
        HttpContext = httpContextAccessor;
    }

    public override Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        ClaimsPrincipal result;

        // Reads the same static flag that Policies copies into IsDesktop, so the desktop user and
        // the desktop role lists go together.
        if (CyraNexStaticInfo.IsDesktop)
        {
            result = GetDesktopUser();
        }
        else
        {
            // HttpContext is null when using middleware to set the User
            result = HttpContext.HttpContext?.User ?? new ClaimsPrincipal(new ClaimsIdentity());
        }

        // The state is computed synchronously, so the returned task has already completed.
        return Task.FromResult(new AuthenticationState(result));
    }

    public void NotifyAuthenticationStateChanged()
    {
        NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
    }

    /// <summary>
    /// Builds a new principal on each call. NameIdentifier and ValdetorUserId share one fixed GUID,
    /// so both ClaimsPrincipalExtensions id getters parse it, and its single AdministratorRole
    /// claim decides which policies it passes.
    /// </summary>
    public ClaimsPrincipal GetDesktopUser()
    {
        var desktopUserId = Guid.Parse("9A1ABA5A-FE8C-498F-9ABD-77701FCC670D");
        var claims = new List<Claim>()
                {
                    new Claim(ClaimTypes.Name, "Desktop"),
                    new Claim(ClaimTypes.NameIdentifier, $"{desktopUserId}"),
                    new Claim("ValdetorUserId", $"{desktopUserId}"),
                    new Claim(ClaimTypes.Role, Policies.AdministratorRole),
                    new Claim(ClaimTypes.Email, "desktopuser@vendor.example")
            };

        // Passing an authentication type makes the identity count as authenticated, which
        // RequireAuthenticatedUser needs.
        var identity = new ClaimsIdentity(claims, "Desktop authentication type");
        return new ClaimsPrincipal(identity);
    }
}
