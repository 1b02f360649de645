/*
 * Turns a request that is already signed in into a success for its own scheme. It returns no
 * result when Context.User is not authenticated, and otherwise issues a ticket for a new principal
 * named after the scheme.
 */
using System.Security.Principal;
using System.Text.Encodings.Web;

namespace valdetor.Authorization;

using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

public class ValdetorUIAuthenticationHandler : AuthenticationHandler<ValdetorUIAuthenticationOptions>
{
    public const string ValdetorUIAuthenticationSchema = "ValdetorUIAuthentication";

    public ValdetorUIAuthenticationHandler(IOptionsMonitor<ValdetorUIAuthenticationOptions> options, ILoggerFactory logger, UrlEncoder encoder, ISystemClock clock) : base(options, logger, encoder, clock)
    {
    }

    protected override async Task<Microsoft.AspNetCore.Authentication.AuthenticateResult> HandleAuthenticateAsync()
    {
        // Task.Delay(0) finishes at once and only gives the async method something to await.
        await Task.Delay(0);

        // Only a request that the site's own sign-in has authenticated passes.
        if (Context.User.Identity?.IsAuthenticated != true)
        {
            // NoResult does not fail the request; it leaves the decision to other schemes or to
            // authorization.
            return Microsoft.AspNetCore.Authentication.AuthenticateResult.NoResult();
        }

        // The new principal holds only the scheme string as its name, so the signed-in user's own
        // claims are not carried over.
        var analysisUser = new ClaimsPrincipal(new GenericIdentity(ValdetorUIAuthenticationSchema));
        return Microsoft.AspNetCore.Authentication.AuthenticateResult.Success(new Microsoft.AspNetCore.Authentication.AuthenticationTicket(analysisUser, ValdetorUIAuthenticationSchema));
    }
}
