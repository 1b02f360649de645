/*
 * Reads identity values out of a ClaimsPrincipal so callers need not null-check or parse claims
 * themselves. Each getter returns null for a null principal or a missing claim. The two id getters
 * also reject values that are not GUIDs and log a warning through a Serilog logger scoped to this
 * class. IsCurrentUser builds on GetUserId, so a malformed id never matches a real one.
 */
using System.Security.Claims;
using Serilog;

namespace valdetor.Authorization;

/// <summary>
/// Extension methods for ClaimsPrincipal to safely extract claims without requiring Guid.TryParse
/// </summary>
public static class ClaimsPrincipalExtensions
{
    /// <summary>
    /// Static logger whose events carry this type as their source context.
    /// </summary>
    private static readonly ILogger _logger = Log.ForContext(typeof(ClaimsPrincipalExtensions));

    /// <summary>
    /// Gets the user email from claims
    /// </summary>
    public static string? GetUserEmail(this ClaimsPrincipal principal)
    {
        if (principal == null)
            return null;

        return principal.FindFirst(ClaimTypes.Email)?.Value;
    }

    /// <summary>
    /// Gets the Valdetor User ID from claims, with safe Guid parsing
    /// </summary>
    public static Guid? GetValdetorUserId(this ClaimsPrincipal principal)
    {
        // Null-conditional access makes a null principal or an absent claim return null without
        // logging; only a value that is present but not parsable is logged.
        var idStr = principal?.FindFirst("ValdetorUserId")?.Value;
        if (idStr != null)
        {
            // Guid.TryParse safely handles both proper GUIDs and encrypted values from corrupted claims
            if (Guid.TryParse(idStr, out var parsedId))
            {
                return parsedId;
            }

            // If parsing fails, the claim value is corrupted/encrypted
            _logger.Warning("ValdetorUserId claim contains invalid GUID format: {InvalidGuid}. This may indicate corrupted authentication state.", idStr);
        }
        return null;
    }

    /// <summary>
    /// Gets the user ID (NameIdentifier claim)
    /// IMPORTANT: This method validates against corrupted encrypted claims to prevent Guid parsing errors
    /// </summary>
    public static string? GetUserId(this ClaimsPrincipal principal)
    {
        // Unlike GetValdetorUserId this returns the raw string, not a Guid, so a valid id keeps
        // its original letter case and format.
        var idStr = principal?.FindFirst(ClaimTypes.NameIdentifier)?.Value;

        // Validate that the claim is a proper GUID - if it's encrypted/corrupted, return null to force re-authentication
        if (!string.IsNullOrEmpty(idStr) && !Guid.TryParse(idStr, out _))
        {
            _logger.Warning("NameIdentifier claim contains invalid GUID format: {InvalidGuid}. Returning null to prevent authentication errors.", idStr);
            return null;
        }

        // An empty claim skips the GUID check and comes back as an empty string, not null.
        return idStr;
    }

    /// <summary>
    /// Gets the user name from claims
    /// </summary>
    public static string? GetUserName(this ClaimsPrincipal principal)
    {
        if (principal == null)
            return null;

        return principal.FindFirst(ClaimTypes.Name)?.Value;
    }

    /// <summary>
    /// Checks user roles and returns the first role found
    /// </summary>
    public static string CheckUserRoles(this ClaimsPrincipal principal)
    {
        // Requires a non-null principal. Only the first Role claim counts: roles ANALYST then USER
        // give ANALYST, and no role gives an empty string.
        var roleClaim = principal.FindFirst(ClaimTypes.Role);
        if (roleClaim != null)
        {
            return roleClaim.Value;
        }
        return "";
    }

    /// <summary>
    /// Checks if the current user matches the specified user ID
    /// </summary>
    public static bool IsCurrentUser(this ClaimsPrincipal principal, string id)
    {
        // The comparison ignores case, so upper- and lower-case forms of the same GUID match; a
        // null from GetUserId matches only a null id.
        return String.Equals(principal.GetUserId(), id, StringComparison.OrdinalIgnoreCase);
    }
}
