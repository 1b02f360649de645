using System;

namespace valdetor.Api.Dto.Usage;

/// <summary>
/// The region-targeted tenant-creation success response.
/// </summary>
public sealed record UsageRegionTenantDto
{
    /// <summary>The created tenant.</summary>
    public required Guid TenantId { get; init; }

    /// <summary>The partition region the tenant resides in.</summary>
    public required string Region { get; init; }

    /// <summary>"PooledWithMain" or "RequiresOwnedTenant".</summary>
    public required string Outcome { get; init; }
}
