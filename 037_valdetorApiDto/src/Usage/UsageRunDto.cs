namespace valdetor.Api.Dto.Usage;

/// <summary>
/// The outcome of recording a run's usage against the tenant's licence balance. Mirrors the valdetor_lic
/// UsageCommitResult field names; the licensing service already serialises that type with camelCase property
/// names, so its record-run body is the same shape and passes through verbatim.
/// </summary>
public sealed record UsageRunDto
{
	/// <summary>False when the tenant is exempt, in which case the run carried no figures to record.</summary>
	public required bool Metered { get; init; }

	/// <summary>True when this run identity had already been recorded, in which case nothing was charged again.</summary>
	public required bool AlreadyRecorded { get; init; }

	/// <summary>The identity of the usage event, the idempotency key.</summary>
	public required Guid EventId { get; init; }

	/// <summary>The id of the consumption entry posted, absent when nothing was charged.</summary>
	public Guid? ChargeEntryId { get; init; }

	/// <summary>The priced cost deducted from the tenant's balance.</summary>
	public decimal? UsageCharged { get; init; }

	/// <summary>True when the run's charge pushed the balance low and an auto-top-up was placed.</summary>
	public required bool AutoTopUpAdded { get; init; }

	/// <summary>True when auto-top-up was triggered but the charge against the saved payment method was declined.</summary>
	public required bool AutoTopUpDeclined { get; init; }

	/// <summary>The tenant's usage figures after the run was recorded, the same figures a may-start probe returns.</summary>
	public UsageFiguresDto? Figures { get; init; }
}
