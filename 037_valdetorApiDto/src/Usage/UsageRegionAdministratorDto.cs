namespace valdetor.Api.Dto.Usage;

/// <summary>The administrator invite carried on a region-targeted tenant creation.</summary>
public sealed record UsageRegionAdministratorDto
{
    /// <summary>
    /// Nullable, so an invite may arrive without an address.
    /// </summary>
    public string? Email { get; init; }

    /// <summary>
    /// Optional display name for the invite.
    /// </summary>
    public string? Name { get; init; }
}
