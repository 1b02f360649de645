/*
 * Authenticates requests by taking the bearer token from the Authorization header and looking it
 * up as an API key in the database. On a match, it builds a claims principal carrying the key's
 * tenant, global flag, name and creating user. The constructor prepares the injected db service
 * before HandleAuthenticateAsync reads ApiKeys through it. Claim names are public constants so
 * other code can read the claims back. A missing header, a non-Bearer scheme, an empty key, an
 * unknown key, a key with no creator, or an exception during lookup gives a failed result instead
 * of a ticket.
 */
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Types.Helpers;

namespace valdetor.Studio.Api.Handlers;

public class CyraNexApiAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    /// <summary>
    /// The Authorize attribute on PublicApiControllerBase selects this handler by this name, so the
    /// scheme must be registered under it.
    /// </summary>
    public const string AuthenticationSchema = "CyraNexAPIAuthentication";

    private ValdetorDbService _dbService;

    public CyraNexApiAuthenticationHandler(
        IOptionsMonitor<AuthenticationSchemeOptions> options,
        ILoggerFactory logger,
        UrlEncoder encoder, 
        ValdetorDbService dbService) : base(options, logger, encoder)
    {
        System.ArgumentNullException.ThrowIfNull(dbService, nameof(dbService));

        // This runs before the Database null check, so that check sees the service after
        // initialization.
        dbService.InitFullPermissions(null);

        System.ArgumentNullException.ThrowIfNull(dbService.Database, nameof(dbService.Database));

        _dbService = dbService;
    }

    /// <summary>
    /// These names are shared with readers of the principal, such as tenant lookup, so renaming one
    /// changes what those readers find.
    /// </summary>
    public const string TenantIdClaimName = "TenantId";
    public const string ApiKeyTenantIdClaimName = "ApiKeyTenantId";
    public const string IsGlobalApiKeyClaimName = "IsGlobalApiKey";
    public const string ApiKeyNameClaimName = "ApiKeyName";

    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var apiKey = Request.Headers["Authorization"];
        // An absent header converts from empty StringValues to null here and fails.
        if (string.IsNullOrWhiteSpace(apiKey))
        {
            return AuthenticateResult.Fail("No authorization header");
        }

        // For example, "Bearer abc123" gives Scheme "Bearer" and Parameter "abc123".
        var authHeader = AuthenticationHeaderValue.Parse(apiKey);
        if (!authHeader.Scheme.EqualsIgnoreCase("Bearer"))
            return AuthenticateResult.Fail("only 'Bearer' authentication allowed");

        var key = authHeader.Parameter;
        // A header of just "Bearer" leaves Parameter null.
        if (string.IsNullOrEmpty(key))
            return AuthenticateResult.Fail("api key is not specified");

        try
        {
            var keyInfo = await _dbService.Database.ApiKeys.FindByKeyAsync(key);
            if (keyInfo == null)
            {
                return AuthenticateResult.Fail("unknown API key");
            }

            // The global flag comes from the key's tenant id, not from the key row itself. It is
            // stored below through bool.ToString as "True" or "False".
            var isGlobalKey = _dbService.Database.ApiKeys.IsGlobalKey(keyInfo.TenantId);

            // Require user association for audit trail - no automatic migration
            if (!keyInfo.CreatedBy.HasValue || keyInfo.CreatedBy == System.Guid.Empty)
            {
                return AuthenticateResult.Fail("API key is not linked to a user. Please delete and recreate this key through the UI to ensure proper audit trail.");
            }

            // The tenant id is written under two claim types and the creator under two more, so
            // readers that look for either name get the same value.
            var claims = new List<Claim> {
                new(ApiKeyTenantIdClaimName, keyInfo.TenantId.ToString()),
                new(IsGlobalApiKeyClaimName, isGlobalKey.ToString()),
                new(ApiKeyNameClaimName, keyInfo.Name),
                new(TenantIdClaimName, keyInfo.TenantId.ToString()), // Compatibility with MVC controllers
                new("user_id", keyInfo.CreatedBy.ToString()),
                new("ValdetorUserId", keyInfo.CreatedBy.ToString())
            };

            // Passing Scheme.Name as the identity's authentication type makes the identity count
            // as authenticated.
            return AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(new ClaimsIdentity(claims, Scheme.Name)), Scheme.Name));
        }
        catch
        {
            // Any exception is caught, and its details are not included in the failure message.
            return AuthenticateResult.Fail("An internal error occurred during the authorization");
        }
    }
}
