using System.Collections.Generic;

namespace valdetor.Api.Dto.Usage;

/// <summary>
/// A request to create a tenant in a region of a partitioned system, optionally with the first
/// administrator invite.
/// </summary>
public sealed record UsageRegionTenantRequestDto
{
    /// <summary>
    /// Nullable with no required modifier, so a request body may omit the tenant name; this record
    /// enforces no presence or format, leaving any check to whatever handles the request.
    /// </summary>
    public string? TenantName { get; init; }

    /// <summary>
    /// Whether the tenant's agent runs on its own licensed provider.
    /// </summary>
    public bool? AgentRunsOnOwnProvider { get; init; }

    /// <summary>Per-tenant email language (ISO 639-1 code e.g. "en", "fr"); null when unset.</summary>
    public string? EmailLanguage { get; init; }

    /// <summary>The first administrator invite; null or empty creates the tenant without one.</summary>
    public IReadOnlyList<UsageRegionAdministratorDto>? Administrators { get; init; }
}
