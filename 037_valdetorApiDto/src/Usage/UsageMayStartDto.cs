namespace valdetor.Api.Dto.Usage;

/// <summary>
/// The outcome of an affordability probe for a tenant. Mirrors the valdetor_lic CanContinueResult
/// field names; the licensing service already serialises that type with camelCase property names,
/// so its may-start body is the same shape and passes through verbatim.
/// </summary>
public sealed record UsageMayStartDto
{
	/// <summary>True when the tenant can carry the work on practical headroom.</summary>
	public required bool Allowed { get; init; }

	/// <summary>False when the tenant is exempt (an internal tenant), in which case Allowed is true.</summary>
	public required bool Metered { get; init; }

	/// <summary>A human-readable reason, present only when Allowed is false.</summary>
	public string? Reason { get; init; }

	/// <summary>The UI resource key of the reason to localise, e.g. MVC.UsageReason_InsufficientBalance.</summary>
	public string? ReasonResourceKey { get; init; }

	/// <summary>The tenant's usage figures, present only for a metered tenant.</summary>
	public UsageFiguresDto? Figures { get; init; }
}
