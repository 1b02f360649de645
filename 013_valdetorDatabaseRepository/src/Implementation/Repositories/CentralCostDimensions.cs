namespace valdetor.DatabaseRepository.Implementation.Repositories;

/// <summary>
/// Data-access DTO carrying the attribution dimensions of a CentralCost row.
/// </summary>
/// <param name="Module">CentralCost domain value.</param>
/// <param name="FeatureKind">Metric / operation kind.</param>
/// <param name="RunReference">String ID of the source event row.</param>
/// <param name="JobId">Nullable Job ID.</param>
/// <param name="DrawingId">Nullable Drawing ID.</param>
public sealed record CentralCostDimensions(
	string Module,
	string FeatureKind,
	string RunReference,
	Guid? JobId,
	Guid? DrawingId);
