using System;
using System.Linq;
using System.Security.Claims;
using valdetor.DatabaseRepository;
using valdetor.Studio.Api.Handlers;

namespace valdetor.Studio.Api.Helpers;

public static class AuthenticationHelper
{
    /// <summary>
    /// Gets the current tenant ID from the claims principal.
    /// Supports both API key authentication (ApiKeyTenantId) and MVC session authentication (TenantId).
    /// </summary>
    /// <param name="claimsPrincipal">The claims principal from the authenticated request.</param>
    /// <returns>The tenant ID.</returns>
    /// <exception cref="Exception">Thrown when the tenant ID cannot be found in claims.</exception>
    public static Guid GetCurrentTenantId(ClaimsPrincipal claimsPrincipal)
    {
        // First try ApiKeyTenantId (for global API keys)
        var apiKeyTenantIdClaim = claimsPrincipal.Claims.FirstOrDefault(c => c.Type == CyraNexApiAuthenticationHandler.ApiKeyTenantIdClaimName);
        // API key claims take priority; TenantId is read only when ApiKeyTenantId is absent.
        if (apiKeyTenantIdClaim == null)
        {
            // Fallback to TenantId (for MVC authentication)
            apiKeyTenantIdClaim = claimsPrincipal.Claims.FirstOrDefault(c => c.Type == CyraNexApiAuthenticationHandler.TenantIdClaimName);
        }

        // Throws a plain Exception rather than returning a result, so callers must handle or let
        // it surface.
        if (apiKeyTenantIdClaim == null)
            throw new Exception("Couldn't get a tenant id from claims");

        if (!Guid.TryParse(apiKeyTenantIdClaim.Value, out var apiKeyTenantId))
            throw new Exception($"Couldn't parse a tenant id from claim value '{apiKeyTenantIdClaim.Value}'");

        return apiKeyTenantId;
    }

    /// <summary>
    /// Validates that the authenticated user has access to the requested tenant.
    /// Global API keys can access any tenant, while project-specific keys must match the requested tenant.
    /// </summary>
    /// <param name="claimsPrincipal">The claims principal from the authenticated request</param>
    /// <param name="requestedTenantId">The tenant ID being requested in the API call</param>
    /// <returns>A tuple indicating authorization status and error message if unauthorized</returns>
    public static (bool IsAuthorized, string ErrorMessage) IsAuthorizedToAccessTenant(ClaimsPrincipal claimsPrincipal, Guid requestedTenantId)
    {
        // Compares with "True", the text bool.ToString() produces when the handler adds the claim;
        // any other casing counts as non-global.
        var isGlobalKey = claimsPrincipal.FindFirst("IsGlobalApiKey")?.Value == "True";
        if (isGlobalKey)
        {
            // Global keys skip the tenant comparison entirely.
            return (true, null);
        }

        // For project-specific keys, validate exact tenant match
        var apiKeyTenantIdClaim = claimsPrincipal.FindFirst("ApiKeyTenantId");
        // A missing or unparsable tenant claim is rejected rather than treated as matching.
        if (apiKeyTenantIdClaim == null || !Guid.TryParse(apiKeyTenantIdClaim.Value, out var apiKeyTenantId))
        {
            return (false, "Invalid API key authorization");
        }

        if (requestedTenantId != apiKeyTenantId)
        {
            return (false, $"API key does not have access to tenant '{requestedTenantId}'");
        }

        return (true, null);
    }

    /// <summary>
    /// Validates that the authenticated user has access to the requested tenant/project area.
    /// Global API keys can access any tenant, project-specific keys must match the requested tenant,
    /// and the project must belong to the requested tenant.
    /// </summary>
    /// <param name="dbService">Database service for permission checking</param>
    /// <param name="claimsPrincipal">The claims principal from the authenticated request</param>
    /// <param name="requestedTenantId">The tenant ID being requested in the API call</param>
    /// <param name="projectId">The project ID that must belong to the requested tenant</param>
    /// <returns>A tuple indicating authorization status and error message if unauthorized</returns>
    public static (bool IsAuthorized, string ErrorMessage) IsAuthorizedToAccessTheArea(ValdetorDbService dbService, ClaimsPrincipal claimsPrincipal, Guid requestedTenantId, Guid projectId)
    {
        // First, check if this is a global API key (bypass permission checks)
        var isGlobalKey = claimsPrincipal.FindFirst("IsGlobalApiKey")?.Value == "True";

        // Tenant matching applies only to non-global keys; the project-ownership check below still
        // runs for every key.
        if (!isGlobalKey)
        {
            // For project-specific API keys, validate exact tenant match
            var apiKeyTenantIdClaim = claimsPrincipal.FindFirst("ApiKeyTenantId");
            if (apiKeyTenantIdClaim == null || !Guid.TryParse(apiKeyTenantIdClaim.Value, out var apiKeyTenantId))
            {
                return (false, "Invalid API key authorization");
            }

            if (requestedTenantId != apiKeyTenantId)
            {
                return (false, $"API key does not have access to tenant '{requestedTenantId}'");
            }
        }

        // Validate that the project belongs to the requested tenant
        if (!dbService.Database.Projects.IsProjectInTenant(requestedTenantId, projectId))
        {
            return (false, $"Project '{projectId}' does not belong to tenant '{requestedTenantId}'");
        }

        return (true, null);
    }
}
