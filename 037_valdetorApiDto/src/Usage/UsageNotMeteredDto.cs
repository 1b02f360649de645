namespace valdetor.Api.Dto.Usage;

/// <summary>Body of a 404 from the top-up endpoints when the tenant exists but is not metered.</summary>
public sealed record UsageNotMeteredDto
{
	/// <summary>The exempt tenant.</summary>
	public required Guid TenantId { get; init; }

	/// <summary>Always false; present so the body is self-describing.</summary>
	public bool Metered => false;
}
