namespace valdetor.DatabaseRepository.Implementation.Repositories;

/// <summary>
/// Outcome of <see cref="UsageRegionRegistryRepository.RegisterOrUpdate"/>. The previous
/// shape returned a flat enum that conflated "another region owns this customer" with
/// "no row exists at all" — the self-heal path needs to distinguish those two: a stale
/// registry pointing at THIS region must NOT block local tblcustomer writes, but a
/// genuine collision with another region must.
/// </summary>
public enum UsageRegionRegistration
{
	/// <summary>New row inserted for this customer at this region.</summary>
	Registered,
	/// <summary>Re-registration, or a region-change of an already-local row.</summary>
	Updated,
	/// <summary>Existing row already points at THIS region — no write needed.</summary>
	Unchanged,
	/// <summary>Existing row is owned by a DIFFERENT region — caller must refuse the write.</summary>
	OtherRegion
}
